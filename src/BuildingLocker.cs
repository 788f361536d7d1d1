/*
 * Shows each town building object only while Locker reports it unlocked. The check runs on enable
 * and again whenever Locker.Set changes a flag. A key with no flag counts as unlocked, so its
 * building is shown.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 解锁建筑
/// </summary>
public class BuildingLocker : MonoBehaviour
{
    private static BuildingLocker _instance;
    public static BuildingLocker Instance
    {
        get
        {
            return _instance;
        }
    }

    public GameObject transmitter;
    public GameObject hall;
    public GameObject tavern;
    public GameObject mine;
    public GameObject alchemy;
    public GameObject warehouse;
    public GameObject hospital;
    public GameObject dailyButton;

    void Awake()
    {
        // A second instance destroys itself, and the first stays the one reached through Instance.
        if (_instance != null && _instance.gameObject != null)
        {
            Debug.LogWarning("出现多个对象\nError@" + typeof(BuildingLocker));
            Destroy(gameObject);
        }
        else
        {
            _instance = GetComponent<BuildingLocker>();
        }
    }

    void OnEnable()
    {
        Check();
    }

    public void Check()
    {
        var locker = Locker.Instance;
        // dailyButton is not toggled here; CityTitle reads that lock itself every frame.
        transmitter.SetActive(!locker.IsLock("transmitter"));
        hall.SetActive(!locker.IsLock("hall"));
        tavern.SetActive(!locker.IsLock("tavern"));
        mine.SetActive(!locker.IsLock("mine"));
        alchemy.SetActive(!locker.IsLock("alchemy"));
        warehouse.SetActive(!locker.IsLock("warehouse"));
        hospital.SetActive(!locker.IsLock("hospital"));
    }

}
