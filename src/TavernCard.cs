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
		SuperTool.Clear(infPos);
		var numDatas = new Dictionary<int, List<Character>>();
		foreach (var character in StoreManager.Instance.GetAliveHero())
		{
			if (character.storeHero.state == 2)
			{
				var leftBackDay = character.storeHero.exploreBackPassDate -
					(Daily.Instance.Today - character.storeHero.exploreDay);
				if (!numDatas.ContainsKey(leftBackDay))
				{
					numDatas.Add(leftBackDay, new List<Character>());
				}
				numDatas[leftBackDay].Add(character);
			}
		}
		foreach (var numData in numDatas)
		{
			var copy = (GameObject) Instantiate(ins);
			copy.SetActive(true);
			copy.GetComponent<HeroBackBar>().Init(numData.Key, numData.Value);
			SuperTool.SetParentReset(copy.transform, infPos, 0f, true);
		}
	}
}
