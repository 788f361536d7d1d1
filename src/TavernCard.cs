/*
 * Shows a tavern summary card that opens the tavern building page when clicked. While enabled, it
 * lists heroes who are out exploring, grouped by the number of days left until they return. The
 * list is rebuilt on enable, on each day-pass message and whenever a hero is removed. OnDisable
 * releases all listeners registered in OnEnable at once.
 */
using System;
using System.Collections.Generic;
using LegendWarProConfigCenter;
using UnityEngine;

public class TavernCard : MonoBehaviour
{
    public Transform infPos;
	public GameObject ins;

    public void OnClick()
    {
        BuildingPage.Instance.Open("tavern");
    }

	private void OnEnable()
	{
		RefreshInf(Daily.Instance.Today);
		var messenger = new MessengerBulider(this);
		messenger.AddListener(MSG_Daily.DayPass, (Action<int>) RefreshInf);
		messenger.AddListener("MSG_RemoveHero", (Action<Character>)(c => 
		{
			RefreshInf(0);	
		}));
	}

	private void OnDisable()
	{
		MessengerBulider.DisposeWith(this, MessengerMode.DONT_REQUIRE_LISTENER);
	}

	private void RefreshInf(int a)
	{
		// Old bars are cleared first, so every refresh rebuilds the whole list from the current
		// hero state.
		SuperTool.Clear(infPos);
		var heroesByLeftDay = new Dictionary<int, List<Character>>();
		foreach (var character in StoreManager.Instance.GetAliveHero())
		{
			if (character.storeHero.state == HeroState.OnExplore)
			{
				// Days left is exploreBackPassDate minus the days since exploreDay. For example,
				// with 5, exploreDay 10 and today 12, this gives 5 - (12 - 10) = 3. Heroes with
				// equal values share one bar.
				var leftBackDay = character.storeHero.exploreBackPassDate -
					(Daily.Instance.Today - character.storeHero.exploreDay);
				if (!heroesByLeftDay.ContainsKey(leftBackDay))
				{
					heroesByLeftDay.Add(leftBackDay, new List<Character>());
				}
				heroesByLeftDay[leftBackDay].Add(character);
			}
		}
		foreach (var dayGroup in heroesByLeftDay)
		{
			var copy = Instantiate(ins);
			copy.SetActive(true);
			copy.GetComponent<HeroBackBar>().Init(dayGroup.Key, dayGroup.Value);
			SuperTool.SetParentReset(copy.transform, infPos, 0f, true);
		}
	}
}
