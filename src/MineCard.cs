/*
 * A singleton mine card in the building view opens the "mines" page through BuildingPage when
 * clicked; duplicate copies are destroyed in Awake.
 */
using LegendWarProConfigCenter;
using UnityEngine;

public class MineCard : MonoBehaviour {
    private static MineCard _instance;
    public static MineCard Instance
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
            Debug.LogWarning("出现多个对象\n" + "Error@" + typeof(MineCard));
            Destroy(this.gameObject);
            return;
        }
        _instance = GetComponent<MineCard>();
    }

    public void OnClick()
    {
        BuildingPage.Instance.Open("mines");
    }
}
