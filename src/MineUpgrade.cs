/*
 * Singleton panel for upgrading one mine: it shows the current and next-level daily increase and
 * the cost against current reserves, and carries out the upgrade. Awake keeps the first instance,
 * destroys duplicates and starts hidden. Show remembers the mine that OnUpgrade acts on.
 */
using UnityEngine;
using UnityEngine.UI;

public class MineUpgrade : MonoBehaviour
{
    LegendWarProConfigCenter.e_Mine mine;

    public GameObject content;
    public Text mineName;
    public Text before;
    public Text after;
    public Text cost;

    private static MineUpgrade _instance;
    public static MineUpgrade Instance
    {
        get { return _instance; }
    }
    void Awake()
    {
        if (_instance != null && _instance.gameObject != null)
        {
            Debug.LogWarning("出现多个对象\nError@" + typeof(MineUpgrade));
            Destroy(gameObject);
            return;
        }
        _instance = GetComponent<MineUpgrade>();
        Hide();
    }

    public void Show(LegendWarProConfigCenter.e_Mine  mine)
    {
        this.mine = mine;
        content.SetActive(true);
        mineName.text = LegendWarProConfigCenter.c_Language._(mine.ToString());
        // CheckUpgrade sets the display: −1 shows "--" for the next value and the cost, 0 shows
        // the cost in red, 1 shows it plain, each with reserves in parentheses.
        int canUpgrade = MineManager.Instance.CheckUpgrade(mine);
        before.text = MineManager.Instance.GetIncrease(mine).ToString("F1");
        after.text = canUpgrade == -1 ? "--" : MineManager.Instance.GetNextIncrease(mine).ToString("F1");
        if (canUpgrade == -1)
        {
            cost.text = "--";
        }
        else
        {
            if (canUpgrade == 0)
                cost.text = string.Format("<color=red>{0}</color> ({1})", MineManager.Instance.UpgradeCost(mine), MineManager.Instance.GetReservesMine(mine));
            else
                cost.text = string.Format("{0} ({1})", MineManager.Instance.UpgradeCost(mine), MineManager.Instance.GetReservesMine(mine));
        }
    }

    public void Hide()
    {
        content.SetActive(false);
    }

    public void OnUpgrade()
    {
        // Checks again before upgrading, because reserves can change between Show and the button
        // press.
        int canUpgrade = MineManager.Instance.CheckUpgrade(mine);
        if (canUpgrade < 0)
        {
            Tip.Instance.Tips("text_无法再升级");
            return;
        }
        if (canUpgrade == 0)
        {
            Tip.Instance.Tips("text_资源存量不足");
            return;
        }
        MineManager.Instance.Upgrade(mine);
        // Redraws for the new level and posts MSG_MineUpgrade so this mine's ResourceItem row
        // refreshes.
        Show(mine);
        MessengerBulider.Post("MSG_MineUpgrade", mine);
    }

}
