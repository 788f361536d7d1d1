/*
 * Holds the stock, reserves, workers, levels and death-rate levels of every e_Mine in
 * StoreManager's StoreUnitMine, and advances them once per DayPass message. Each day, mine by mine
 * in enum order, reserves grow by the level's daily increase, workers turn reserves into usable
 * stock while using up input resources, and some workers die. The cached increase and decrease
 * tables are then rebuilt. Init must run first: it seeds the dictionaries that the getters index
 * directly by mine.ToString(), and it loads the flu factor used for death rates. Each change sets
 * Change on the store unit.
 */
using System;
using LegendWarProConfigCenter;
/*库存单元：资源*/
public class StoreUnitMine : StoreUnit<StoreUnitMine>
{
    /// <summary>
    /// Pool of workers not assigned to any mine, kept within 0..MaxWorker by ChangeWorkers;
    /// toggleIndex picks the worker step of 1, 10 or 100 in ResourceItem.AddWorks.
    /// </summary>
    public int currentWorker;
    public int toggleIndex;

    /// <summary>
    /// Every table is keyed by e_Mine.ToString(): mineCurrent is usable stock and mineReserves is
    /// material still to be mined, both capped by GetMaxLimit.
    /// </summary>
    public System.Collections.Generic.Dictionary<string, double> mineCurrent = new System.Collections.Generic.Dictionary<string, double>();
    public System.Collections.Generic.Dictionary<string, double> mineReserves = new System.Collections.Generic.Dictionary<string, double>();
    public System.Collections.Generic.Dictionary<string, int> workerDic = new System.Collections.Generic.Dictionary<string, int>();
    public System.Collections.Generic.Dictionary<string, int> mineLevel = new System.Collections.Generic.Dictionary<string, int>();
    public System.Collections.Generic.Dictionary<string, int> mineDeathLevel = new System.Collections.Generic.Dictionary<string, int>();
}
/// <summary>
/// 矿山管理器
/// </summary>
public class MineManager
{
    /// <summary>
    /// Created lazily on first Instance access; the constructor throws if an instance already
    /// exists.
    /// </summary>
    private static MineManager _instance;
    public static MineManager Instance
    {
        get { return _instance ?? (_instance = new MineManager()); }
    }
    private bool _isDisposed;
    public System.Collections.Generic.Dictionary<LegendWarProConfigCenter.e_Mine, int> maxDic = new System.Collections.Generic.Dictionary<LegendWarProConfigCenter.e_Mine, int>();
    /// <summary>
    /// Per-mine gross daily output from workers (daily_capacity × workers), rebuilt by
    /// RefreshProduction.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<LegendWarProConfigCenter.e_Mine, float>
        increase = new System.Collections.Generic.Dictionary<LegendWarProConfigCenter.e_Mine, float>();

    /// <summary>
    /// Per-mine daily amount that other mines need as input, summed over all consumers.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<LegendWarProConfigCenter.e_Mine, float>
        decrease = new System.Collections.Generic.Dictionary<LegendWarProConfigCenter.e_Mine, float>();
    protected MineManager()
    {
        if (_instance != null)
        {
            throw new ArgumentException("单利模式不能使用new，使用Instance访问唯一对象\nError@" +
                                        typeof(MineManager));
        }

        var mbulider = new MessengerBulider(this);
        // The order inside the loop matters: reserves are topped up before Mining draws on them,
        // and WorkerDead runs after Mining, so the day's output uses the count before deaths. A
        // mine earlier in enum order may supply stock that a later mine uses up the same day.
        mbulider.AddListener<int>(MSG_Daily.DayPass, d =>
        {
            foreach (LegendWarProConfigCenter.e_Mine mine in Enum.GetValues(typeof(LegendWarProConfigCenter.e_Mine)))
            {
                AddMine(mine, GetIncrease(mine));
                Mining(mine);
                WorkerDead(mine);
            }
            // Worker counts may have dropped, so the cached production figures are rebuilt.
            RefreshProduction();
        });
    }
    protected virtual void Dispose(bool disposing)
		{
			// Listeners are released only on the first call; later calls only keep the flag set.
			if (!_isDisposed)
			{
				MessengerBulider.DisposeWith(this);
			}
			_isDisposed = true;
		}

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    ~MineManager()
    {
        Dispose(false);
    }
    public StoreUnitMine StoreUnitMine
    {
        get { return StoreManager.Instance.storeUnitMine; }
    }


    #region 人员管理
    public int MaxWorker
    {
        get
        {
            return 1000;
        }
    }
    #endregion 人员管理

    #region 资源管理
    /// <summary>
    /// 初始化储备
    /// </summary>
    public void Init()
    {
        // A table is seeded with zeros only when it is empty, so values loaded from a save are
        // kept.
        if (StoreUnitMine.mineCurrent.Count <= 0)
        {
            foreach (LegendWarProConfigCenter.e_Mine mine in Enum.GetValues(typeof(LegendWarProConfigCenter.e_Mine)))
            {
                StoreUnitMine.mineCurrent.Add(mine.ToString(), 0);
            }
        }
        if (StoreUnitMine.mineReserves.Count <= 0)
        {
            foreach (LegendWarProConfigCenter.e_Mine mine in Enum.GetValues(typeof(LegendWarProConfigCenter.e_Mine)))
            {
                StoreUnitMine.mineReserves.Add(mine.ToString(), 0);
            }
        }
        if (StoreUnitMine.workerDic.Count <= 0)
        {
            foreach (LegendWarProConfigCenter.e_Mine mine in Enum.GetValues(typeof(LegendWarProConfigCenter.e_Mine)))
            {
                StoreUnitMine.workerDic.Add(mine.ToString(), 0);
            }
        }
        if (StoreUnitMine.mineLevel.Count <= 0)
        {
            foreach (LegendWarProConfigCenter.e_Mine mine in Enum.GetValues(typeof(LegendWarProConfigCenter.e_Mine)))
            {
                StoreUnitMine.mineLevel.Add(mine.ToString(), 0);
            }
        }
        if (StoreUnitMine.mineDeathLevel.Count <= 0)
        {
            foreach (LegendWarProConfigCenter.e_Mine mine in Enum.GetValues(typeof(LegendWarProConfigCenter.e_Mine)))
            {
                StoreUnitMine.mineDeathLevel.Add(mine.ToString(), 0);
            }
        }

        StoreUnitMine.Change = true;
        RefreshProduction();
        // deathFlu is read from the first c_Parameters row and sets how wide the band in
        // GetDeathRate is.
        deathFlu = SuperConfig.ConfigDataBase<c_Parameters>.First.death_rate_flu;
    }

    public int GetMaxLimit(LegendWarProConfigCenter.e_Mine mine)
    {
        // The same fixed cap of 10000 applies to every mine, for both reserves and current stock.
        return 10000;
    }

    private float deathFlu;

    public void RefreshProduction()
    {
        increase.Clear();
        decrease.Clear();
        foreach (LegendWarProConfigCenter.e_Mine mine in Enum.GetValues(typeof(LegendWarProConfigCenter.e_Mine)))
        {
            // Every mine is pre-filled with 0 so that CountProduction can add into any input's
            // entry with +=.
            decrease.Add(mine, 0);
        }
        CountProduction();
    }

    private void CountProduction()
    {
        foreach (LegendWarProConfigCenter.e_Mine mine in Enum.GetValues(typeof(LegendWarProConfigCenter.e_Mine)))
        {
            //生产基数
            var c = SuperConfig.ConfigDataBase<c_Mine>.Find(p => p.mine == mine);
            float production = 0;
            //工人基础生产
            int workersNum = GetWorkers(mine);
            if (workersNum > 0)
            {
                // With no workers, production stays 0, e.g. capacity 2.5 × 40 workers = 100 per
                // day.
                production = c.daily_capacity * workersNum;
            }
            //生产增量
            increase.Add(mine, production);

            //需求
            if (c.need_mines != null)
            {
                for (int i = 0; i < c.need_mines.Count; i++)
                {
                    // need_num is matched to need_mines by index; e.g. need_num 0.5 and production
                    // 100 add 50 to that input's daily demand. Each input mine is then told
                    // through MSG_MineUpgrade so its display refreshes.
                    decrease[c.need_mines[i]] += c.need_num[i] * production;
                    MessengerBulider.Post("MSG_MineUpgrade", c.need_mines[i]);
                }
            }


        }
    }

    public int GetCurrentMine(LegendWarProConfigCenter.e_Mine mine)
    {
        // The double stock is truncated to int for display and checks.
        return (int)StoreUnitMine.mineCurrent[mine.ToString()];
    }

    public int GetReservesMine(LegendWarProConfigCenter.e_Mine mine)
    {
        return (int)StoreUnitMine.mineReserves[mine.ToString()];
    }
    /// <summary>
    /// 计算资源净值
    /// </summary>
    /// <param name="mine">资源名</param>
    /// <param name="inc">生产分量</param>
    /// <param name="dec">需求分量</param>
    /// <returns>Prod-Demands="净值"</returns>
    public float GetProduction(LegendWarProConfigCenter.e_Mine mine, out float inc, out float dec)
    {
        inc = increase[mine];
        dec = decrease[mine];
        // Net = production − demand, e.g. 100 − 30 = 70. These figures come from the last
        // RefreshProduction, not from live stock.
        return inc - dec;
    }


    /// <summary>
    /// 获取矿山死亡率
    /// </summary>
    public float[] GetDeathRate(LegendWarProConfigCenter.e_Mine mine)
    {
        var m = SuperConfig.ConfigDataBase<c_Mine>.Find(p => p.mine == mine);
        int workers = GetWorkers(mine);

        // The mine's death_rate token list is evaluated by RPN with workerNum bound to the current
        // worker count.
        RPN rpn = new RPN(m.death_rate.ToArray());

        // The stage is the first threshold at or above the worker count; e.g. stage [10,50,100]
        // with 60 workers gives 2, and more than 100 falls back to the last index.
        int currentStage = m.stage.FindIndex(e => workers <= e);
        if (currentStage < 0)
        {
            currentStage = m.stage.Count - 1;
        }
        rpn.BandValue("workerNum", () => workers);

        float death = rpn.ExecuteForecast();

        int memoryStage = StoreUnitMine.mineDeathLevel[mine.ToString()];
        // When the stage is above the stored death level, the rate is raised to synergia^(workers
        // − stage[memoryStage]); e.g. level 0, stage[0]=10, 60 workers gives synergia^50.
        if (currentStage > StoreUnitMine.mineDeathLevel[mine.ToString()])
        {
            death *= UnityEngine.Mathf.Pow(m.synergia, (workers - m.stage[memoryStage]));
        }

        // A band of ±deathFlu around the rate; e.g. 0.02 with flu 0.25 gives 0.015..0.025. Each
        // bound is capped at 1.
        float death_l = death * (1 - deathFlu);
        float death_h = death * (1 + deathFlu);

        if (death_l > 1) death_l = 1;
        if (death_h > 1) death_h = 1;

        return new float[2] { death_l, death_h };
    }
    /// <summary>
    /// 获取矿山当前的日产值
    /// </summary>
    /// <param name="mine">矿山类型</param>
    /// <param name="lv">-1表示当前lv  非-1指定lv</param>
    /// <returns></returns>
    public float GetIncrease(LegendWarProConfigCenter.e_Mine mine, int lv = -1)
    {
        var m = SuperConfig.ConfigDataBase<c_Mine>.Find(p => p.mine == mine);
        if (m.daliy_Increase == null)
        {
            // Mines with no increase table never grow their reserves.
            return 0;
        }
        if (lv < 0)
        {
            // With lv below 0, the stored level is used, so the default call gives today's
            // increase.
            lv = StoreUnitMine.mineLevel[mine.ToString()];
        }
        return m.daliy_Increase[lv];
    }
    /// <summary>
    /// 获取矿山下一级的日产值提升
    /// </summary>
    /// <param name="mine">矿山类型</param>
    /// <returns></returns>
    public float GetNextIncrease(LegendWarProConfigCenter.e_Mine mine)
    {
        var m = SuperConfig.ConfigDataBase<c_Mine>.Find(p => p.mine == mine);
        if (m.daliy_Increase == null)
        {
            return 0;
        }
        int lv = StoreUnitMine.mineLevel[mine.ToString()];
        if (lv < m.daliy_Increase.Count - 1)
        {
            // Returns the next level's value, −1 at the top level, and 0 when there is no table.
            return m.daliy_Increase[lv+1];
        }
        return -1;
    }
    /// <summary>
    /// 矿山升级检测
    /// </summary>
    /// <returns>-1:已达到顶级 0：资源不足 1：可以升级</returns>
    public int CheckUpgrade(LegendWarProConfigCenter.e_Mine mine)
    {
        var m = SuperConfig.ConfigDataBase<c_Mine>.Find(p => p.mine == mine);
        if (m.upgrade_cost == null)
        {
            return -1;
        }
        int lv = StoreUnitMine.mineLevel[mine.ToString()];
        // At or past the end of upgrade_cost, the mine is treated as max level.
        if (lv >= m.upgrade_cost.Count)
        {
            return -1;
        }
        // Affordability is checked against reserves, not current stock; e.g. reserves 480 against
        // cost 500 gives 0.
        if (StoreUnitMine.mineReserves[mine.ToString()] >= m.upgrade_cost[lv])
        {
            return 1;
        }
        return 0;
    }
    public void Upgrade(LegendWarProConfigCenter.e_Mine mine)
    {
        var m = SuperConfig.ConfigDataBase<c_Mine>.Find(p => p.mine == mine);
        if (m.upgrade_cost == null)
        {
            throw new ArgumentException();
        }
        int lv = StoreUnitMine.mineLevel[mine.ToString()];
        // The cost comes out of reserves at the current level before the level is raised; callers
        // such as MineUpgrade.OnUpgrade check CheckUpgrade first.
        StoreUnitMine.mineReserves[mine.ToString()] -= m.upgrade_cost[lv];
        StoreUnitMine.mineLevel[mine.ToString()]++;
        StoreUnitMine.Change = true;
        return;
    }
    /// <summary>
    /// 矿山升级花销
    /// </summary>
    /// <param name="mine"></param>
    /// <returns></returns>
    public int UpgradeCost(LegendWarProConfigCenter.e_Mine mine)
    {
        var m = SuperConfig.ConfigDataBase<c_Mine>.Find(p => p.mine == mine);
        int lv = StoreUnitMine.mineLevel[mine.ToString()];
        // Indexes the cost at the current level, so it is only meaningful while CheckUpgrade is
        // not −1, which is how MineUpgrade.Show uses it.
        return m.upgrade_cost[lv];
    }
    /// <summary>
    /// 向矿山添加数量
    /// </summary>
    /// <param name="mine"></param>
    /// <param name="num"></param>
    public void AddMine(LegendWarProConfigCenter.e_Mine mine, float num)
    {
        // num may be negative; the result is clamped to 0..GetMaxLimit.
        StoreUnitMine.mineReserves[mine.ToString()] += num;
        int maxLimit = GetMaxLimit(mine);
        if (StoreUnitMine.mineReserves[mine.ToString()] > maxLimit)
        {
            StoreUnitMine.mineReserves[mine.ToString()] = maxLimit;
        }
        else if (StoreUnitMine.mineReserves[mine.ToString()] < 0)
        {
            StoreUnitMine.mineReserves[mine.ToString()] = 0;
        }
        StoreUnitMine.Change = true;
    }


    /// <summary>
    /// 单个矿山产出，导出真实产出值
    /// </summary>
    /// <param name="mine"></param>
    /// <returns></returns>
    public double Mining(LegendWarProConfigCenter.e_Mine mine)
    {
        int workers = GetWorkers(mine);
        if (workers <= 0)
        {
            // A mine with no workers neither mines nor uses inputs.
            return 0;
        }
        //配置数据
        var m = SuperConfig.ConfigDataBase<c_Mine>.Find(p => p.mine == mine);
        //日生产数
        float production = workers * m.daily_capacity;
        //产出值
        double result = 0;


        float rate = 1;//生产速度
        //需求计算
        if (m.need_mines != null)
        {
            //速度判断
            for (int i = 0; i < m.need_mines.Count; i++)
            {
                LegendWarProConfigCenter.e_Mine res = (m.need_mines[i]);
                // rate is the lowest ratio of available input to required input, capped at 1; e.g.
                // 20 available against 50 needed gives 0.4, so production 100 becomes 40.
                float rate_temp = (float)StoreUnitMine.mineCurrent[res.ToString()] / (m.need_num[i] * production);
                if (rate_temp < rate)
                {
                    rate = rate_temp;
                }
            }
            //扣除
            for (int i = 0; i < m.need_mines.Count; i++)
            {
                LegendWarProConfigCenter.e_Mine res = (m.need_mines[i]);
                // Inputs are used up in proportion to the reduced rate, so a shortage cuts both
                // input use and output.
                StoreUnitMine.mineCurrent[res.ToString()] -= m.need_num[i] * production * rate;
            }
        }
        //需求产生效果
        production *= rate;

        // Output cannot exceed remaining reserves; any shortfall takes whatever reserves are left
        // and empties them.
        if (StoreUnitMine.mineReserves[mine.ToString()] >= production)
        {
            StoreUnitMine.mineReserves[mine.ToString()] -= production;
            result = production;
        }
        else
        {
            result = StoreUnitMine.mineReserves[mine.ToString()];
            StoreUnitMine.mineReserves[mine.ToString()] = 0;
        }

        var previous = StoreUnitMine.mineCurrent[mine.ToString()];
        StoreUnitMine.mineCurrent[mine.ToString()] += result;
        int limit = GetMaxLimit(mine);
        if (StoreUnitMine.mineCurrent[mine.ToString()] > limit)
        {
            // When stock would pass the cap, result shrinks to what was actually added; e.g.
            // previous 9990 plus 40 gives 10.
            result = limit - previous;
            StoreUnitMine.mineCurrent[mine.ToString()] = limit;
        }
        StoreUnitMine.Change = true;
        return result;
    }

    /// <summary>
    /// 计算工人死亡
    /// </summary>
    /// <param name="mine"></param>
    private void WorkerDead(LegendWarProConfigCenter.e_Mine mine)
    {
        if (StoreUnitMine.workerDic[mine.ToString()] <= 0)
        {
            return;
        }
        float[] deathRate = GetDeathRate(mine);
        // A random fraction between the two bounds, times the worker count, truncated; e.g.
        // 0.015..0.025 × 200 gives 3 to 5 deaths. Dead workers are not returned to currentWorker.
        int deadNum = (int)(UnityEngine.Random.Range(deathRate[0], deathRate[1]) * StoreUnitMine.workerDic[mine.ToString()]);
        int num = StoreUnitMine.workerDic[mine.ToString()] - deadNum;
        if (num < 0)
        {
            num = 0;
        }
        StoreUnitMine.workerDic[mine.ToString()] = num;
        StoreUnitMine.Change = true;
    }

    /// <summary>
    /// 花费
    /// </summary>
    /// <returns>
    /// true：可以花费
    /// false：资源不足
    /// </returns>
    public bool CheckCost(LegendWarProConfigCenter.e_Mine mine, int num)
    {
        // Checks usable stock, not reserves.
        return StoreUnitMine.mineCurrent[mine.ToString()] >= num;
    }
    /// <summary>
    /// 向矿山添加特殊资源数量
    /// </summary>
    /// <param name="mine"></param>
    /// <param name="num"></param>
    public int AddCurrentMine(LegendWarProConfigCenter.e_Mine mine, int num)
    {
        var previous = StoreUnitMine.mineCurrent[mine.ToString()];
        StoreUnitMine.mineCurrent[mine.ToString()] += num;
        int limit = GetMaxLimit(mine);
        int real = num;
        if (StoreUnitMine.mineCurrent[mine.ToString()] > limit)
        {
            // Returns the amount actually added, reduced when the cap is hit; only the upper bound
            // is clamped.
            real = (int)(limit - previous);
            StoreUnitMine.mineCurrent[mine.ToString()] = limit;
        }
        StoreUnitMine.Change = true;
        return real;
    }
    /// <summary>
    /// 支出特殊资源
    /// </summary>
    /// <param name="mine"></param>
    /// <returns></returns>
    public bool Cost(LegendWarProConfigCenter.e_Mine mine, int num)
    {
        // Stock is deducted only after CheckCost passes, so a failed call changes nothing.
        if (!CheckCost(mine, num))
        {
            return false;
        }
        StoreUnitMine.mineCurrent[mine.ToString()] -= num;
        StoreUnitMine.Change = true;
        return true;
    }
    #endregion

    #region 人员管理
    public int GetWorkers(LegendWarProConfigCenter.e_Mine mine)
    {
        return StoreUnitMine.workerDic[mine.ToString()];
    }
    public int GetLeftWorks()
    {
        // Returns the pool of workers not assigned to any mine.
        return StoreUnitMine.currentWorker;
    }
    /// <summary>
    /// 分配工人数
    /// </summary>
    /// <param name="num"></param>
    /// <returns>实际改变数</returns>
    public int ChangeWorkers(int num)
    {
        int previous = StoreUnitMine.currentWorker;
        StoreUnitMine.currentWorker += num;
        if (StoreUnitMine.currentWorker > MaxWorker)
        {
            StoreUnitMine.currentWorker = MaxWorker;
        }
        else if (StoreUnitMine.currentWorker < 0)
        {
            StoreUnitMine.currentWorker = 0;
        }
        StoreUnitMine.Change = true;
        // Returns previous − new, the negative of the applied change; e.g. pool 5 and num −8 leave
        // 0 and return 5.
        return previous - StoreUnitMine.currentWorker;
    }
    public bool AddWorkers(LegendWarProConfigCenter.e_Mine mine, int num)
    {
        // Removal is limited so the mine cannot go below zero workers.
        if (StoreUnitMine.workerDic[mine.ToString()] + num < 0)
        {
            num = -StoreUnitMine.workerDic[mine.ToString()];
        }
        // Workers move between the pool and the mine; e.g. assigning 8 with 5 free gives
        // ChangeWorkers(−8) returning 5, so the mine gains 5. Returning workers gives a negative
        // real. A zero move reports failure.
        int real = ChangeWorkers(-num);
        if (real == 0)
        {
            return false;
        }
        StoreUnitMine.workerDic[mine.ToString()] += real;
        return true;
    }
    /// <summary>
    /// 死亡率提升
    /// </summary>
    /// <param name="mine"></param>
    /// <returns></returns>
    public bool DeathRateUpgrade(LegendWarProConfigCenter.e_Mine mine)
    {
        var m = SuperConfig.ConfigDataBase<c_Mine>.Find(p => p.mine == mine);
        // Raises the stored death level by one, up to death_rate.Count − 1, and reports whether it
        // changed.
        if (StoreUnitMine.mineDeathLevel[mine.ToString()] < m.death_rate.Count - 1)
        {
            StoreUnitMine.mineDeathLevel[mine.ToString()]++;
            StoreUnitMine.Change = true;
            return true;
        }
        return false;
    }
    #endregion
}
