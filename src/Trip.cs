/*
 * Trip setup screen and the step that starts exploring. Trip takes players from mission and hero
 * choice on page 1, through an optional page 2, to OnTrip, which saves the party, clears the
 * mission key and switches to the Explore scene. After the switch, TripData.ExploreDataInit either
 * starts the chosen mission or resumes the saved one, then sets up options and music and shows the
 * explore characters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SuperUI;
public class Trip : MonoBehaviour
{
    public TripPage1 page1;
    public TripPage2 page2;
    public TripList tripList;

    static Trip _instance;
    public LegendWarProConfigCenter.c_Mission selectMission;
    public List<Character> selectHero;

    public static Trip Instance { get { return _instance; } }

    void Awake()
    {
        if (_instance != null && _instance.gameObject != null)
        {
            Debug.LogWarning("出现多个对象" + "\nError@" + typeof(Trip));
            Destroy(this.gameObject);
            return;
        }
        // A duplicate Trip destroys itself in the branch above, so only the first instance is
        // stored.
        _instance = this.GetComponent<Trip>();
    }

    public void Show()
    {
        // Choices from the last trip are cleared each time the screen opens.
        selectMission = null;
        selectHero = null;
        
        page1.Show = true;
        page2.Show = false;
        // The trip list is set up with 4 hero places.
        tripList.Init(4);

        SoundMgr.Instance.TryPlay("event:/UI引导/3");
    }

    public void OnPrepareButton()
    {
        selectHero = tripList.Characters;
        // The mission comes from whichever icon is toggled on in page 1's group.
        selectMission = page1.group.OnTrigger.GetComponent<MissionIcon>().config;

        // not_sale missions skip page 2 and leave at once.
        if (selectMission.not_sale)
        {
            OnTrip();
            return;
        }

        this.page1.Show = false;
        this.page2.Show = true;
    }

    public void OnTrip()
    {
        StoreManager.Instance.SetTripHero(Trip.Instance.selectHero);
        // No mission until ExploreDataInit gives the new one, which ExploreManager waits for.
        StoreManager.Instance.storeExplore.missionKey = null;
        // Data is set up in the callback, after the Explore scene switch.
        GameDispatcher.Instance.Switch("Explore", true, () =>
        {
            TripData.Instance.ExploreDataInit(Trip.Instance.selectMission);
        });
    }
}


/// <summary>
/// Lazily created singleton; the protected constructor throws if an instance already exists.
/// </summary>
public class TripData
{
    static TripData _instance;

    public static TripData Instance
    {
        get
        {
            return _instance ?? (_instance = new TripData());
        }
    }

    protected TripData()
    {
        if (_instance != null)
        {
            throw new System.ArgumentException("单利模式不能使用new，使用Instance访问唯一对象" + "\nError@" + typeof(TripData));
        }
    }

    public void ExploreDataInit(LegendWarProConfigCenter.c_Mission mission = null)
    {
        var stoMgr = StoreManager.Instance;
        // A given mission starts fresh in the save; null resumes the mission stored in missionKey.
        if (mission != null)
        {
            stoMgr.storeExplore.NewMission(mission);
            OptionDataMgr.Instance.Init(mission);
            BGMMgr.Instance.Play(mission.bgm);
        }
        else
        {
            var savedMission = LegendWarProConfigCenter.c_Mission.Get(stoMgr.storeExplore.missionKey);

            OptionDataMgr.Instance.Init(savedMission);
            BGMMgr.Instance.Play(savedMission.bgm);
        }
        ExploreCharacerManager.Instance.Show();
    }
}
