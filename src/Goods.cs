/*
 * A shop entry that sells one configured item for gold into the battle bag, with either limited or
 * unlimited stock. InitItem fills the price, icon and stock; OnClick checks gold, stock and bag
 * space, then charges gold, lowers the stock and puts a new bag item into the bag. Long press on
 * phones and mouse hover elsewhere open the item's info popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class Goods : MonoBehaviour
{
    public LegendWarProConfigCenter.c_Item config;
    public Transform iconPos;

    public Text countTxt;

    public Text price;
    public Bag battleBag;

    public bool infinite;
    /// <summary>
    /// Remaining stock; it is not read for sale checks while infinite is true.
    /// </summary>
    int count;
    public int Count
    {
        get => count;
        // While infinite, the value is dropped and only "∞" is shown, so the Count-- in OnClick
        // takes nothing from unlimited stock.
        set
        {
            if (infinite)
            {
                countTxt.text = "∞";
                return;
            }
            count = value;
            countTxt.text = "×" + count.ToString("F0");
        }
    }

    public void InitItem(LegendWarProConfigCenter.c_Item config, int num)
    {
        this.config = config;
        price.text = string.Format("{0} {1}", LegendWarProConfigCenter.c_Language.Get("Gold"), config.price);
        SuperTool.Clear(iconPos);
        SuperTool.SetParentReset(SuperResource.GetInstance(config.icon).transform, iconPos);
        // A stock of zero or less means unlimited; for example, num 3 shows "×3" and one purchase
        // turns it into "×2".
        if (num <= 0)
        {
            infinite = true;
            countTxt.text = "∞";
        }
        else
        {
            infinite = false;
            Count = num;
        }
    }

    public void OnClick()
    {
        // All three checks run before Cost, so a refused purchase takes no gold.
        if (config.price > MineManager.Instance.GetCurrentMine(LegendWarProConfigCenter.e_Mine.Gold))
        {
            Tip.Instance.Tips("text_insufficient_resources");
            return;
        }

        if (!infinite && Count <= 0)
        {
            Tip.Instance.Tips("text_数量不足");
            return;
        }

        if (battleBag.bagData.EmptyCount <= 0)
        {
            Tip.Instance.Tips("text_eqp_bag_full");
            return;
        }

        MineManager.Instance.Cost(LegendWarProConfigCenter.e_Mine.Gold, config.price);
        // Stock goes down before the item is built; for infinite goods the setter ignores this.
        Count--;
        ItemData data = new ItemData(config);
        Item item = SuperResource.GetInstance("bag_item").GetComponent<Item>();
        item.Init(data);

        battleBag.AddItem(item);
    }

    public void OnLongPress()
    {
        if (GameManager.IsPhoneDevice)
            ShowInform();
    }

    void ShowInform()
    {
        if (config != null)
        {
            SimpleInform.Instance.Show(this);
        }
    }

    public void MouseEnter(Vector2 pos)
    {
        if (config != null)
        {
            SimpleInform.Instance.ShowByMouseOver(this);
        }
    }

    public void MouseExit(Vector2 pos)
    {
        SimpleInform.Instance.CloseByMouseOver();
    }
}
