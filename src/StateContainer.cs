/*
 * Holds every status effect on one character, grouped by state config, and answers combat
 * questions by running each effect in priority order. Reads go through StateList, which sorts
 * configs by descending priority, prunes entries flagged waitRemove and caps each config at its
 * overlay count. Each round tick and owner move arrive as messages, and SuperTimer polls Update to
 * rebuild the summed property bonus. Every pipe method feeds one effect's output into the next,
 * and the yes/no checks ask all visible effects. Dispose must run to unregister the listeners and
 * the timer callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class StateContainer : IEnumerable<State>, IDisposable
{
    private readonly Character owner;
    /// <summary>
    /// Configs that AddState refuses outright; null means nothing is refused.
    /// </summary>
    private List<LegendWarProConfigCenter.c_State> immune;
    public Property IncProperty { get { return incProperty; } }
    /// <summary>
    /// Grid the owner was last seen on, so OnMove fires only when the owner actually changes cells.
    /// </summary>
    private StageGrid last;

    /// <summary>
    /// Rebuilds incProperty from scratch each time it is polled, so a removed state stops counting
    /// at the next poll; returns true without touching incProperty when the owner is missing or dead.
    /// </summary>
    private bool Update()

    {
        if (owner == null || owner.IsDead)
        {
            return true;
        }

        incProperty.Clear();

        foreach (var state in StateList)
        {
            incProperty += state.PropertyInc();
        }
        return false;
    }
    public List<State> StateList
    {
        get
        {
            // Keys are copied first because the loop below can empty lists, and sorting a snapshot
            // leaves the dictionary untouched.
            var keys = stateDictionary.Keys.ToList();
            // Higher priority sorts first, so priority 5 configs come before priority 2 in every
            // pipe.
            keys.Sort(delegate (LegendWarProConfigCenter.c_State l, LegendWarProConfigCenter.c_State r)
            {
                return l.priority > r.priority ? -1 : (l.priority < r.priority ? 1 : 0);
            });
            var list = new List<State>();
            foreach (var item in keys)
            {
                var ls = stateDictionary[item];
                // Reading this property prunes waitRemove entries from the stored lists; i-- keeps
                // the next entry from being skipped after RemoveAt.
                for (int i = 0; i < ls.Count; i++)
                {
                    if (ls[i].waitRemove)
                    {
                        ls.RemoveAt(i--);
                    }
                }
                // Only the first overlay entries of each config are visible; with overlay 2 and
                // three stacked states, the third is held but never ticks or affects combat.
                for (int i = 0; i < item.overlay; i++)
                {
                    if (i >= ls.Count) break;
                    list.Add(ls[i]);
                }
            }
            return list;
        }
    }

    /// <summary>
    /// Subscribes to round and move messages through a MessengerBulider bound to this instance,
    /// which Dispose later tears down.
    /// </summary>
    public StateContainer(Character owner, List<LegendWarProConfigCenter.c_State> immune = null)
    {
        this.owner = owner;
        this.immune = immune;
        var mb = new MessengerBulider(this);

        // On each round, every visible state ticks; non-permanent ones at zero or fewer rounds
        // left get OnRoundRemove here and then OnRemove through Remove.
        mb.AddListener<int>(MSG_Rounder.OnRound, (index) =>
        {
            var removes = new List<State>();
            foreach (var state in StateList)
            {
                state.OnRound(index);
                // Removal is deferred to after the loop; StateList returns a new list, so the
                // stored lists are only changed once iteration ends.
                if (!state.permanent && state.LeftRound <= 0)
                {
                    state.OnRoundRemove();
                    removes.Add(state);
                }
            }
            Remove(removes);
        }, -3);

        mb.AddListener<CharacterUnit>(MSG_Character.Move, (cu) =>
        {
            // last starts null, so the owner's first move on a non-null cell always triggers
            // OnMove.
            if (cu.Cha == owner && last != cu.Blow)
            {
                last = cu.Blow;
                OnMove();
            }
        });

        SuperTimer.TryRegisterUpdate(Update);

    }

    /// <summary>
    /// Per-config stacks; within a stack, index 0 is the entry evicted first when the stack is
    /// full.
    /// </summary>
    readonly Dictionary<LegendWarProConfigCenter.c_State, List<State>> stateDictionary = new Dictionary<LegendWarProConfigCenter.c_State, List<State>>();
    /// <summary>
    /// Summed property bonus of all visible states, exposed as IncProperty and rebuilt by Update.
    /// </summary>
    private Property incProperty = new Property();

    protected virtual void Dispose(bool disposing)
    {
        // The flag makes repeated Dispose calls, or a later finalizer run, unregister only once.
        if (!_isDisposed)
        {
            MessengerBulider.DisposeWith(this, MessengerMode.DONT_REQUIRE_LISTENER);
            SuperTimer.LogoutUpdate(Update);
        }
        _isDisposed = true;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    ~StateContainer()
    {
        Dispose(false);
    }

    private bool _isDisposed = false;
    /// <summary>
    /// Returns the stored state, or null when the config is immune or, for a new config, when its
    /// overlay is zero or less.
    /// </summary>
    public State AddState(State state)
    {

        if (immune != null
       && immune.Contains(state.config))
        {
            return null;
        }

        state.owner = owner;
        // A first state of a config opens a new stack, but only if the config allows at least one
        // layer.
        if (!stateDictionary.ContainsKey(state.config))
        {
            if (state.config.overlay <= 0)
            {
                return null;
            }
            var list = new List<State>() { state };
            state.OnAdd();
            stateDictionary.Add(state.config, list);
        }
        else
        {
            var list = stateDictionary[state.config];
            // Full stack: a non-permanent newcomer evicts list[0] with OnRemove and is appended; a
            // permanent one is appended with no eviction, so the stack can exceed overlay.
            if (list.Count >= state.config.overlay)
            {
                if (!state.permanent)
                {
                    list[0].OnRemove();
                    list.RemoveAt(0);
                }
                state.OnAdd();
                list.Add(state);
            }
            else
            {
                if (!state.permanent)
                {
                    // Keeps the stack sorted by rounds left ascending: LeftRound values [1,3] plus
                    // a new 2 give index 1 and then [1,2,3], so the soonest to expire sits at the
                    // front.
                    var index = list.FindIndex((s) => s.LeftRound >= state.LeftRound);
                    if (index < 0)
                    {
                        list.Add(state);
                    }
                    else
                    {
                        list.Insert(index, state);
                    }
                }
                else
                {
                    // Permanent states go to the back, behind every timed entry.
                    list.Add(state);
                }
                state.OnAdd();
                CheckAndRemove(state.config);
            }
        }

        // A chaos effect landing on the unit that is acting now restarts that unit's AI through
        // SuperTimer so its turn is replayed under the new state.
        if (state.config.state_effect == LegendWarProConfigCenter.e_StateEffect.Chaos && CharacterUnit.CurrentUnit != null
            && owner.Unit == CharacterUnit.CurrentUnit)
        {
            SuperTimer.CoroutineStart(owner.Unit.ai?.Execute(), owner.Unit);
        }

        return state;
    }
    /// <summary>
    /// 状态层级超出时移除状态
    /// </summary>
    private void CheckAndRemove(LegendWarProConfigCenter.c_State stateConfig)
    {
        // Drops a config whose stack has become empty, so an empty list never stays in the
        // dictionary.
        if (!stateDictionary.ContainsKey(stateConfig))
        {
            return;
        }
        var list = stateDictionary[stateConfig];
        if (list.Count <= 0)
        {
            stateDictionary.Remove(stateConfig);
            return;
        }
        //——移除和叠加——//
        if (list.Count > stateConfig.overlay)
        {
            // Eviction starts from the front and stops at the first permanent entry, so permanent
            // states are never evicted here.
            for (int i = 0, countToRemove = stateConfig.overlay - list.Count; i < countToRemove; i++)
            {
                if (list[0].permanent)
                {
                    break;
                }
                var rstate = list[0];
                list.RemoveAt(0);
                rstate.OnRemove();
                rstate.Dispose();
            }
            // After trimming, OnAdd is run again on each entry that is still within the overlay
            // limit.
            for (int i = 0; i < stateConfig.overlay; i++)
            {
                list[i].OnAdd();
            }
        }
    }
    /// <summary>
    /// Returns only states that were actually found and removed; a state already gone, or of an
    /// unknown config, is skipped silently.
    /// </summary>
    public List<State> Remove(List<State> removeList)
    {
        var returnList = new List<State>();
        foreach (var state in removeList)
        {
            if (stateDictionary.ContainsKey(state.config))
            {
                var list = stateDictionary[state.config];
                if (list.Contains(state))
                {
                    list.Remove(state);
                    state.OnRemove();
                    returnList.Add(state);
                    // An emptied stack loses its key so that StateList and Disperse never see
                    // empty configs.
                    if (list.Count <= 0)
                    {
                        stateDictionary.Remove(state.config);
                    }
                    // Once nothing is left, the remaining requests cannot match, so the loop ends
                    // early.
                    if (stateDictionary.Count <= 0)
                    {
                        break;
                    }
                }
            }
        }
        return returnList;
    }
    public List<State> Remove(State remove)
    {
        var ls = new List<State>();
        ls.Add(remove);
        return Remove(ls);
    }

    /// <summary>
    /// Tries up to num random dispels among effects of the requested kind and returns those removed
    /// from the stacks.
    /// </summary>
    public List<State> Disperse(bool buff, int num)
    {
        List<State> returnList = new List<State>();
        var keys = stateDictionary.Keys.ToList();
        var canDiff = new List<LegendWarProConfigCenter.c_State>();
        foreach (var key in keys)
        {
            // CanNotDiff configs never qualify; otherwise buff true matches configs flagged Buff,
            // and false matches configs without it.
            if (key.state_flag.HasFlag(LegendWarProConfigCenter.e_StateFlag.CanNotDiff))
            {
                continue;
            }
            if (buff && key.state_flag.HasFlag(LegendWarProConfigCenter.e_StateFlag.Buff)
                || !buff && !key.state_flag.HasFlag(LegendWarProConfigCenter.e_StateFlag.Buff))
            {
                canDiff.Add(key);
            }
        }

        // No qualifying config means nothing is dispelled, whatever num is.
        if (canDiff.Count <= 0)
        {
            return returnList;
        }

        var diffList = new List<State>(StateList.Where(s => canDiff.Contains(s.config)));

        // Permanent states are taken out of the candidate pool before any draw.
        for (int i = 0; i < diffList.Count; i++)
        {
            if (diffList[i].permanent)
            {
                diffList.RemoveAt(i--);
            }
        }

        var removeList = new List<State>();
        for (int i = 0; i < num; i++)
        {
            if (diffList.Count <= 0)
            {
                break;
            }
            // Each draw pops its state from the pool, so the same state is never drawn twice; a
            // state whose Disperse returns false stays in place but still uses up one of the num
            // draws.
            var state = SuperTool.RandomPopElement(diffList);
            if (state.Disperse())
            {
                removeList.Add(state);
            }
        }
        foreach (var item in removeList)
        {
            stateDictionary[item.config].Remove(item);
            returnList.Add(item);
            if (stateDictionary[item.config].Count <= 0)
            {
                stateDictionary.Remove(item.config);
            }
        }
        return returnList;
    }


    /// <summary>
    /// Empties the stacks directly, without running OnRemove on any state.
    /// </summary>
    public void Clear()
    {
        stateDictionary.Clear();
    }

    public void OnMove()
    {
        StateList.ForEach(s => s.OnMove());
    }

    public void OnChaDie()
    {
        StateList.ForEach(s => s.OnCharDie());
    }

    /// <summary>
    /// Every pipe threads the value through the visible states in priority order, each state's
    /// output becoming the next one's input.
    /// </summary>
    public Damage UnderAttackDamagePipe(Damage dmg)
    {
        StateList.ForEach(s => dmg = s.UnderAttackDamagePipe(dmg));
        return dmg;
    }

    public Damage ForecastUnderAttackDamagePipe(Damage dmg)
    {
        StateList.ForEach(s => dmg = s.ForecastUnderAttackDamagePipe(dmg));
        return dmg;
    }

    public void OnHit(Character tar, ActiveSkill skill)
    {
        StateList.ForEach(s => s.OnHit(tar, skill));
    }

    public Damage AttackDamagePipe(Damage dmg)
    {
        StateList.ForEach(s => dmg = s.AttackDamagePipe(dmg));
        return dmg;
    }
    public Damage ForecastAttackDamagePipe(Damage dmg)
    {
        StateList.ForEach(s => dmg = s.ForecastAttackDamagePipe(dmg));
        return dmg;
    }
    public int NpPipe(int npIncr)
    {
        StateList.ForEach(s => npIncr = s.NpIncreasePipe(npIncr));
        return npIncr;
    }
    /// <summary>
    /// Multiplies every state's factor onto 1: factors 1.5 and 0.5 give 0.75, and no states give 1.
    /// </summary>
    public float HateMul()
    {
        float res = 1;
        StateList.ForEach(s => res *= s.HateMul());
        return res;
    }

    /// <summary>
    /// Besides threading hate, gathers each state's extra characters and hate values into two lists
    /// kept index-aligned.
    /// </summary>
    public int HatePipe(int hate, out List<Character> outCharacters, out List<int> outHates)
    {
        outCharacters = new List<Character>();
        outHates = new List<int>();
        foreach (var state in StateList)
        {
            hate = state.HatePipe(hate, out var chas, out var hts);
            outCharacters.AddRange(chas);
            outHates.AddRange(hts);
        }
        return hate;
    }

    public Treat TreatPipe(Treat treat)
    {
        StateList.ForEach(s => treat = s.TreatPipe(treat));
        // After the receiver's states reshape the heal, the healer's own states get TreatAttach on
        // the final value.
        treat.source.stateContainer.TreatAttach(treat);
        return treat;
    }

    public void TreatAttach(Treat treat)
    {
        StateList.ForEach(s => s.TreatAttach(treat));
    }

    /// <summary>
    /// Each of these yes/no checks is true when any visible state says so, and false when there are
    /// none.
    /// </summary>
    public bool RoundOff()
    {
        return StateList.Exists(s => s.RoundOff());
    }

    public bool Chaos()
    {
        return StateList.Exists(s => s.Chaos());
    }

    public bool Forget()
    {
        return StateList.Exists(s => s.Forget());
    }

    public bool Induced()
    {
        return StateList.Exists(s => s.Induced());
    }

    public bool Shudder()
    {
        return StateList.Exists(s => s.Shudder());
    }

    /// <summary>
    /// Stops at the first state that reports a taunt target.
    /// </summary>
    public bool Sneer(out Character tar)
    {
        tar = null;
        foreach (var state in StateList)
        {
            if (state.Sneer(out tar))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the first combo skill offered, in priority order.
    /// </summary>
    public bool Combo(out LegendWarProConfigCenter.c_ActiveSkill skill)
    {
        skill = null;
        foreach (var state in StateList)
        {
            if (state.Combo(out var comboSkill))
            {
                skill = comboSkill;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// States may change dmg by reference up to the first one that reports a dodge; later states
    /// are not consulted.
    /// </summary>
    public bool IsDodge(ref Damage dmg)
    {
        foreach (var state in StateList)
        {
            if (state.IsDodge(ref dmg))
            {
                return true;
            }
        }
        return false;
    }

    public void OnChaActive()
    {
        StateList.ForEach(s => s.OnChaActive());
    }
    public void OnCharEnd()
    {
        StateList.ForEach(s => s.OnChaEnd());
    }
    public void OnUseSkill(bool ingnore = false)
    {
        StateList.ForEach(s => s.OnUseSkill(ingnore));
    }

    public bool ForbidGcd()
    {
        foreach (var state in StateList)
        {
            if (state.ForbidGcd())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True only when every visible state allows the death; with no states it is true.
    /// </summary>
    public bool DeathCheck()
    {
        foreach (var state in StateList)
        {
            if (!state.DeathCheck())
            {
                return false;
            }
        }
        return true;
    }

    public bool PriorityBack()
    {
        foreach (var state in StateList)
        {
            if (state.PriorityBack())
            {
                return true;
            }
        }
        return false;
    }

    public bool Sleep()
    {
        foreach (var state in StateList)
        {
            if (state.Sleep())
            {
                return true;
            }
        }
        return false;
    }

    public void OnKill(Character tar)
    {
        StateList.ForEach(s => s.OnKill(tar));
    }

    /// <summary>
    /// Forecast variants run the states' forecast hooks, while the plain cost pipes further down
    /// run the actual ones.
    /// </summary>
    public int ForecastMpCostPipe(int cost)
    {
        StateList.ForEach(s => cost = s.ForecastMpCostPipe(cost));
        return cost;
    }

    public int ForecastApCostPipe(int cost)
    {
        StateList.ForEach(s => cost = s.ForecastApCostPipe(cost));
        return cost;
    }

    public int ForecastPpCostPipe(int cost)
    {
        StateList.ForEach(s => cost = s.ForecastPpCostPipe(cost));
        return cost;
    }

    public int ForecastHpCostPipe(int cost)
    {
        StateList.ForEach(s => cost = s.ForecastHpCostPipe(cost));
        return cost;
    }

    public int MpCostPipe(int cost)
    {
        StateList.ForEach(s => cost = s.MpCostPipe(cost));
        return cost;
    }

    public int ApCostPipe(int cost)
    {
        StateList.ForEach(s => cost = s.ApCostPipe(cost));
        return cost;
    }

    public int HpCostPipe(int cost)
    {
        StateList.ForEach(s => cost = s.HpCostPipe(cost));
        return cost;
    }

    public int PpCostPipe(int cost)
    {
        StateList.ForEach(s => cost = s.PpCostPipe(cost));
        return cost;
    }

    /// <summary>
    /// Adds each state's carry bonus to carry[1] in place and returns the same array; index 0 is
    /// never touched, so the array needs at least two entries.
    /// </summary>
    public int[] CarryPipe(int[] carry)
    {
        StateList.ForEach(s => carry[1] += s.CarryAdd());
        return carry;
    }

    /// <summary>
    /// Enumerates the StateList snapshot, so the same pruning and per-config limits apply.
    /// </summary>
    public IEnumerator<State> GetEnumerator()
    {
        return StateList.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }

}
