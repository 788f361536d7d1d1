/*
 * One row in the resource list for a single mine, showing stock, net production, reserves, daily
 * increase, death-rate band and worker count from MineManager. Redraws are deferred: Init,
 * matching MSG_MineUpgrade messages, worker changes and death-level upgrades only set markRefresh,
 * and Update redraws once on the next frame. Buttons forward worker changes, upgrades and the
 * production-info popup to other components.
 */
using LegendWarProConfigCenter;
using UnityEngine;
using UnityEngine.UI;

public class ResourceItem : MonoBehaviour
{
    public Text mineName;
    public Text current;
    public Text production;
    public Text reserves;
    public Text increase;
    public Text deathRate;
    public Text exploit;
    public SuperUI.SuperButton productionInfBtn;

    LegendWarProConfigCenter.e_Mine mine;

    //标记是否需要刷新
    bool markRefresh;
    private void Awake()
    {
        var mbulider = new MessengerBulider(this);
        mbulider.AddListener<LegendWarProConfigCenter.e_Mine>("MSG_MineUpgrade", (LegendWarProConfigCenter.e_Mine m) =>
        {
            // Only messages for this row's mine mark it for refresh.
            if (m == mine)
            {
                markRefresh = true;
            }
        });
    }
    private void OnDestroy()
    {
        // Unregisters listeners so messages stop reaching a destroyed row.
        MessengerBulider.DisposeWith(this);
    }
    public void Init(LegendWarProConfigCenter.e_Mine  mine)
    {
        this.mine = mine;

        var m = SuperConfig.ConfigDataBase<LegendWarProConfigCenter.c_Mine>.Find(p => p.mine == mine);
        // The production-info button is shown only for mines that use input resources.
        productionInfBtn.gameObject.SetActive(m.need_mines == null ? false : true);

        markRefresh = true;
    }

    void Update()
    {
        if (markRefresh)
        {
            markRefresh = false;
            Refresh();
        }
    }

    void Refresh()
    {
        mineName.text = LegendWarProConfigCenter.c_Language._(mine.ToString());
        current.text = MineManager.Instance.GetCurrentMine(mine).ToString();
        float inc, dec;
        float net = MineManager.Instance.GetProduction(mine, out inc, out dec);
        // When net almost equals gross, there is no demand and only the net figure is shown;
        // otherwise gross appears in parentheses, and the net figure is red when negative, e.g.
        // −20 (30).
        if (System.Math.Abs(net - inc) < 0.001f)
        {
            production.text = net.ToString();
        }
        else
        {
            production.text = net < 0 ? string.Format("<color=red>{0}</color> ({1})", net, inc) : string.Format("{0} ({1})", net, inc);
        }
        reserves.text = MineManager.Instance.GetReservesMine(mine).ToString();
        increase.text = MineManager.Instance.GetIncrease(mine).ToString();
        float[] death = MineManager.Instance.GetDeathRate(mine);
        // Converts the fractional band to percentages with two decimals.
        deathRate.text = string.Format("{0:f2}~{1:f2}%", death[0] * 100, death[1] * 100);
        exploit.text = MineManager.Instance.GetWorkers(mine).ToString();
    }

    public void AddWorks(int num)
    {
        // toggleIndex scales the step: 0 keeps num, 1 multiplies by 10, 2 by 100, and any other
        // value leaves it unchanged.
        switch (MineManager.Instance.StoreUnitMine.toggleIndex)
        {
            case 0:
                {
                    num *= 1;
                }
                break;
            case 1:
                {
                    num *= 10;
                }
                break;
            case 2:
                {
                    num *= 100;
                }
                break;
            default:
                break;
        }
        if (MineManager.Instance.AddWorkers(mine, num))
        {
            // The cached production tables depend on worker counts, so they are rebuilt before the
            // row redraws.
            MineManager.Instance.RefreshProduction();
            markRefresh = true;
        }
        else
        {
            Tip.Instance.Tips("text_无法调整工人数量");
        }
    }

    public void OnUpgrade()
    {
        MineUpgrade.Instance.Show(mine);
    }

    public void ProductionInf()
    {
        SimpleInform.Instance.Show(mine, productionInfBtn.transform);
    }

    public void DeathRateUpgrade()
    {
        if (MineManager.Instance.DeathRateUpgrade(mine))
        {
            Tip.Instance.Tips("成功");
            markRefresh = true;
        }
        else
        {
            Tip.Instance.Tips("失败");
        }


    }

}
