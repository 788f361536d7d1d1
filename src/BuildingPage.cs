/*
 * Shows one building page at a time over a shared mask. Open shows the mask and the named page and
 * calls that page's own open routine. OnClose hides them all, recovers the battle and inventory
 * bags' temporary state, records and commits statistics, and refreshes hero skill marks. Awake
 * runs OnClose once, so every page starts hidden and that cleanup also runs at startup.
 */
using UnityEngine;

public class BuildingPage : MonoBehaviour
{
    private static BuildingPage _instance;
    public static BuildingPage Instance
    {
        get
        {
            return _instance;
        }
    }

    public GameObject mask;
    public GameObject hall;
    public GameObject tavern;
    public GameObject mines;
    public GameObject alchemy;
    public GameObject trip;
    public GameObject warehouse;
    public GameObject hospital;

    public Transform dragPos;

    void Awake()
    {
        if (_instance != null && _instance.gameObject != null)
        {
            Debug.LogWarning("出现多个对象\nError@" + typeof(BuildingPage));
            Destroy(gameObject);
        }
        else
        {
            _instance = GetComponent<BuildingPage>();
            // Tells Item where dragged items are parented while this page exists.
            Item.dragTrans = dragPos;
            OnClose();
        }
    }

    public void OnClose()
    {
        mask.SetActive(false);
        hall.SetActive(false);
        tavern.SetActive(false);
        mines.SetActive(false);
        alchemy.SetActive(false);
        trip.SetActive(false);
        warehouse.SetActive(false);
        hospital.SetActive(false);

        //恢复背包
        BagManager.Instance.GetBag("battle").TemporaryRecovery();
        BagManager.Instance.GetBag("inventory").TemporaryRecovery();

        // Every close appends a timestamped entry to the statistics history and commits it.
        DataStatistics.Instance.recorder.AddHistory(System.DateTime.Now);
        DataStatistics.Instance.Commit(false);

        HeroBoxBottom.All.ForEach(h => h.RefreshSkillMark());
    }

    public void Open(string pageName)
    {
        mask.SetActive(true);
        // An unknown name shows only the mask. Note that the mine page key is "mines", while
        // Locker uses "mine".
        switch (pageName)
        {
            case "hall":
                hall.SetActive(true);
                Hall.Instance.Open();
                break;
            case "tavern":
                tavern.SetActive(true);
                TavernaPage.Instance.Open();
                break;
            case "mines":
                mines.SetActive(true);
                break;
            case "alchemy":
                alchemy.SetActive(true);
                break;
            case "trip":
                trip.SetActive(true);
                Trip.Instance.Show();
                break;
            case "warehouse":
                warehouse.SetActive(true);
                Warehouse.Instance.OnOpen();
                break;
            case "hospital":
                hospital.SetActive(true);
                HospitalPage.Instance.Open();
                break;
        }
    }
}
