/*
 * Handles the hospital building in the town view. Clicking it opens the "hospital" page through
 * BuildingPage, and a row of portraits shows each living, non-dead hero in therapy. The portraits
 * are rebuilt on enable, on each day pass, on hero removal, and through the public FreshIcon that
 * HospitalPage calls when it closes. Hospitalized gives other code the same set of in-therapy
 * heroes.
 */
using LegendWarProConfigCenter;
using SuperUI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Hospital : MonoBehaviour
{
    private static Hospital _instance;
    public static Hospital Instance
    {
        get
        {
            return _instance;
        }
    }
    void Awake()
    {
        if (_instance != null && _instance.gameObject != null)
        {
            Debug.LogWarning("出现多个对象\n" + "Error@" + typeof(Hospital));
            Destroy(this.gameObject);
            return;
        }
        _instance = GetComponent<Hospital>();
    }

    public Transform headIconPos;
    public GameObject headIcon;

    public void OnClick()
    {
        BuildingPage.Instance.Open("hospital");
    }

    /// <summary>
    /// 治疗中的英雄
    /// </summary>
    /// <returns></returns>
    public static List<Character> Hospitalized()
    {
        // FindAll returns a new list, so callers such as HospitalPage can remove entries without
        // touching the store's list.
        return StoreManager.Instance.GetAliveHero().FindAll(c => c.storeHero.state == HeroState.InTherapy);
    }



    private void OnEnable()
    {
        FreshIcon(Daily.Instance.Today);
        var msgBuilder = new MessengerBulider(this);
        // Listeners are added after the first draw, so the row is correct even before any message
        // arrives.
        msgBuilder.AddListener<int>(MSG_Daily.DayPass, FreshIcon);
        msgBuilder.AddListener<Character>("MSG_RemoveHero", (c) =>
        {
            FreshIcon(0);
        });
    }

    private void OnDisable()
    {
        MessengerBulider.DisposeWith(this);
    }
	
	/// <summary>
	/// Public parameterless entry point; the day argument is not used by the redraw.
	/// </summary>
	public void FreshIcon()
	{
		FreshIcon(0);
	}
	
    /// <summary>
    /// Clears the container and clones the hidden headIcon template once per in-therapy hero. The
    /// template's first child must carry the Image that receives the face sprite.
    /// </summary>
    void FreshIcon(int day)
    {
        SuperTool.Clear(headIconPos);
        foreach (Character item in StoreManager.Instance.GetAliveHero())
        {
            if (!item.IsDead && item.storeHero.state == HeroState.InTherapy)
            {

                GameObject instHeadIcon = Instantiate(headIcon);
                instHeadIcon.SetActive(true);
                Image icon = instHeadIcon.transform.GetChild(0).GetComponent<Image>();
                icon.sprite = SuperResource.GetObject<GameObject>(item.config.Face).GetComponent<SpriteRenderer>().sprite;
                SuperTool.SetParentLocal(instHeadIcon.transform, headIconPos);
            }
        }
    }
}
