/*
 * Steps the stored hero sort type through four values with a button, saves it, updates the label
 * from c_Language._ with a "text_hero_sort_" key, and refreshes HeroBoxBottomManager.
 */
using UnityEngine;
using UnityEngine.UI;

public class SortSwitch : MonoBehaviour
{
    public Text text;
    private static SortSwitch _instance;
    public static SortSwitch Instance
    {
        get { return _instance; }
    }
    void Awake()
    {
        if (_instance != null && _instance.gameObject != null)
        {
            Debug.LogWarning("出现多个对象\nError@" + typeof(SortSwitch));
            Destroy(gameObject);
            return;
        }
        _instance = GetComponent<SortSwitch>();
        Init();
    }
    void Init()
    {
        text.text = LegendWarProConfigCenter.c_Language._("text_hero_sort_" + StoreManager.Instance.storeGame.sortType);
    }

    public void OnSwitch(int add)
    {
        int sort = StoreManager.Instance.storeGame.sortType;
        // Adding 4 first keeps the sum non-negative for add = −1; e.g. 0+4−1=3, 3%4=3, and
        // 3+4+1=8, 8%4=0.
        sort += 4 + add;
        sort %= 4;
        StoreManager.Instance.storeGame.sortType = sort;
        StoreManager.Instance.storeGame.Change = true;
        text.text = LegendWarProConfigCenter.c_Language._("text_hero_sort_" + sort);
        HeroBoxBottomManager.Instance.Refresh();
    }


}
