/*
 * Shows head icons of the heroes waiting to be recruited on the hall card, and opens the hall page
 * when clicked. Update sums the hash codes of notRecruitedKey every frame and rebuilds the icons
 * through FreshIcon whenever that sum changes.
 */
using LegendWarProConfigCenter;
using UnityEngine;
using UnityEngine.UI;

public class HallCard : MonoBehaviour
{

    /// <summary>
    /// “大厅”外框的Awake执行的_instance赋值方法
    /// </summary>
    private static HallCard _instance;

    /// <summary>
    /// 头像父节点
    /// </summary>
    public Transform headIconPos;

    /// <summary>
    /// 头像Prefab
    /// </summary>
    public GameObject headIcon;

    /// <summary>
    /// 游戏开始时执行的Awake方法，目的是对应用到_instance的属性赋值
    /// </summary>
    void Awake()
    {
        // A second live instance destroys its own GameObject and leaves the registered one in
        // place.
        if (_instance != null && _instance.gameObject != null)
        {
            Debug.LogWarning("出现多个对象\nError@" + typeof(HallCard));
            GameObject.Destroy(this.gameObject);
            return;
        }

        _instance = GetComponent<HallCard>();
    }

    /// <summary>
    /// 有关_instance的属性
    /// </summary>
    /// <value></value>
    public static HallCard Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// 该方法开启“建筑UI管理器”并让其打开Hall页面
    /// </summary>
    public void OnClick()
    {
        BuildingPage.Instance.Open("hall");
    }

    /// <summary>
    /// 上次记录的待招募英雄键值哈希之和
    /// </summary>
    private long last = 0;

    /// <summary>
    /// 每帧都会执行的方法，目的是获得待招募队列字符哈希相加的和，并与last比较，当被招募后last值不同的时候执行刷新头像的方法
    /// </summary>
    void Update()
    {
        long current = 0;
        foreach (var item in StoreManager.Instance.storeGame.notRecruitedKey)
        {
            // Adds each key's string hash into a long.
            current += item.GetHashCode();
        }

        if (current != last)
        {
            last = current;
            FreshIcon();
        }
    }

    /// <summary>
    /// 刷新头像的方法
    /// </summary>
    public void FreshIcon()
    {
        SuperTool.Clear(headIconPos);
        foreach (var item in StoreManager.Instance.storeGame.notRecruitedKey)
        {
            // Each icon is a clone of the headIcon template, switched active.
            GameObject icon = Instantiate(headIcon);
            icon.SetActive(true);

            var store = StoreManager.Instance.Get<StoreHero>(item);

            // The sprite comes from the SpriteRenderer on the face prefab named in the hero's
            // config unit.
            icon.transform
            .GetChild(0)
            .GetComponent<Image>()
            .sprite = SuperResource.GetObject<GameObject>(SuperConfig.ConfigDataBase<c_PlayerUnit>.Get(store.configKey).face)
            .GetComponent<SpriteRenderer>().sprite;

            SuperTool.SetParentLocal(icon.transform, headIconPos);
        }
    }
}
