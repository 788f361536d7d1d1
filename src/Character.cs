/*
 * Models one battle participant, either a stored player hero or a config-built enemy or summon,
 * and is the single place its numbers are read and written. Stats are split into layers:
 * initProperty (config plus direct writes), upgradeProperty (saved eqpPro), eqpProperty (equipped
 * items) and moduleProperty (soul modules). GetProperty adds the state container's bonuses when it
 * reads them, while hp, mp, ap, pp and np live in currentProperty. When a StoreHero is attached,
 * hp, mp, level and death are mirrored into it and its Change flag is raised. The expected order
 * is construction, then CreateUnit (which resets values and applies opening states), then Action
 * and End on each turn, with UnderAttack and Treat in between; death runs through OnDead into
 * Clear.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using SuperConfig;
using LegendWarProConfigCenter;
using static LegendWarProConfigCenter.ConfigExtend;

public class Character : IRounder, IDisposable
{

    #region 数值

    /// <summary>
    /// Base stats from config, created for level 1 with Level then overwritten; SetProperty on
    /// non-current properties also writes here, so those changes become part of BaseProperty.
    /// </summary>
    Property initProperty = new Property();
    /// <summary>
    /// Holds the values Property.IsCurrentPro marks as current; the reference never changes, only
    /// its entries.
    /// </summary>
    readonly Property currentProperty = new Property();

    /// <summary>
    /// Uses the stored hero's flag when one is attached, so the death state persists with the saved
    /// record; otherwise it uses the private field.
    /// </summary>
    public bool IsDead
    {
        get
        {
            if (storeHero != null)
                return storeHero.isDead;
            else
                return isDead;
        }
        private set
        {
            if (storeHero != null)
            {
                storeHero.isDead = value;
                storeHero.Change = true;
            }
            else
                isDead = value;
        }
    }

    /// <summary>
    /// Rebuilt in RefreshPro from storeHero.eqpPro.
    /// </summary>
    readonly Property upgradeProperty = new Property();
    /// <summary>
    /// Sum of the basePro of every equipped item, rebuilt in RefreshPro.
    /// </summary>
    Property eqpProperty = new Property();
    /// <summary>
    /// Soul module bonuses, added on top of BaseProperty in GetProperty.
    /// </summary>
    Property moduleProperty = new Property();

    /// <summary>
    /// Stored as a float in currentProperty and truncated on read; the setter overwrites through
    /// SetProperty, so it does nothing once the character is dead.
    /// </summary>
    public int Np
    {
        get
        {
            return (int)GetProperty(e_GameProperty.CurrentNp);
        }
        set
        {
            SetProperty(e_GameProperty.CurrentNp, value, false);
        }
    }

    public int Speed
    {
        get
        {
            return (int)GetProperty(e_GameProperty.Speed);
        }
    }

    #endregion

    /// <summary>
    /// Start of a turn: AP is refilled to the world-wide MaxAp from Property.worldPropertys rather
    /// than the character's own MaxAp, and the states get their activation hook.
    /// </summary>
    public void Action()
    {
        ActionCount++;
        SetProperty(e_GameProperty.CurrentAp, Property.worldPropertys[e_GameProperty.MaxAp], false);
        Unit.Active = true;
        stateContainer.OnChaActive();
    }

    public int ActionCount { get; set; }

    public void End()
    {
        // Leftover AP becomes NP at one third, truncated: 8 AP left gives (int)(8/3f) = 2 NP. AP
        // itself is not cleared here; the next Action overwrites it.
        Np += (int)(GetProperty(e_GameProperty.CurrentAp) / 3f);
        Unit.Active = false;
        // Only a living character posts the end-of-turn message, but states always get OnCharEnd.
        if (!IsDead)
        {
            MessengerBulider.Post(MSG_Rounder.End, this);
        }
        stateContainer.OnCharEnd();
    }

    #region 垃圾清理

    private bool _isDisposed = false;

    /// <summary>
    /// Releases the state container and every skill once. For a character that died in play,
    /// OnDead already ran Clear, which emptied the skill lists, and the container ignores a second
    /// Dispose. The body does not branch on disposing, so the finalizer does the same work.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_isDisposed)
        {
            stateContainer?.Dispose();
            NomalSkill?.Dispose();
            foreach (var item in ActiveSkills)
            {
                item.Dispose();
            }
            foreach (var item in passiveSkills)
            {
                item.Dispose();
            }
            foreach (var item in modulePassiveSkills)
            {
                item.Value.ForEach(t => t.Dispose());
            }
            activeSkills.Clear();
            passiveSkills.Clear();
            modulePassiveSkills.Clear();

        }
        _isDisposed = true;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    ~Character()
    {
        Dispose(false);
    }

    #endregion

    public StateContainer stateContainer;
    public HabitContainer habitContainer;
    public CharacterConfigFuse config;
    bool isDead;

    /// <summary>
    /// A controllable unit always counts as Player, whatever the config camp. This reads Unit, so
    /// it needs CreateUnit to have assigned one first.
    /// </summary>
    public CharacterCamp CharacterCamp
    {
        get
        {
            if (Unit.CanControl)
                return CharacterCamp.Player;
            else
                return config.Camp;
        }
    }

    public CharacterUnit Unit { get; set; }

    public Property CurrentProperty
    {
        get
        {
            return currentProperty;
        }
    }

    /// <summary>
    /// Combined on every read, so a change to any of the three layers shows up immediately. Module
    /// and state bonuses are added separately in GetProperty.
    /// </summary>
    public Property BaseProperty
    {
        get
        {
            return initProperty + upgradeProperty + eqpProperty;
        }
    }

    /// <summary>
    /// Used by Counter for counterattacks; for enemies it is built from the first configured active
    /// skill.
    /// </summary>
    public ActiveSkill NomalSkill;
    readonly List<ActiveSkill> activeSkills = new List<ActiveSkill>();
    readonly List<PassiveSkill> passiveSkills = new List<PassiveSkill>();
    /// <summary>
    /// Keyed by module so RefreshPro can tell which modules were added or removed. SoulModules
    /// builds new instances on every read, so matching depends on SoulModule's equality.
    /// </summary>
    Dictionary<SoulModule, List<PassiveSkill>> modulePassiveSkills = new Dictionary<SoulModule, List<PassiveSkill>>();
    public bool Summon { get; private set; }

    public StoreHero storeHero;

    /// <summary>
    /// Returns a copy, so callers that add or remove entries do not change the character's skill
    /// list; the skill objects themselves are shared.
    /// </summary>
    public List<ActiveSkill> ActiveSkills
    {
        get
        {
            var active = new List<ActiveSkill>();
            active.AddRange(activeSkills);
            return active;
        }
    }
    /// <summary>
    /// Own passives first, then every module's passives, all in one new list.
    /// </summary>
    public List<PassiveSkill> PassiveSkills
    {
        get
        {
            var passive = new List<PassiveSkill>();
            passive.AddRange(passiveSkills);
            foreach (var item in modulePassiveSkills)
            {
                passive.AddRange(item.Value);
            }
            return passive;
        }
    }

    /// <summary>
    /// Exactly two slots; SetStandby, GetStandby and DeleteStandby reject any index other than 0 or
    /// 1.
    /// </summary>
    readonly SoulModule[] standby = new SoulModule[2];

    public string Name
    {
        get
        {
            return config.Name;
        }
    }

    /// <summary>
    /// Builds fresh SoulModule objects from the keys of storeHero.storeBlocker.sbDic on each read,
    /// and returns an empty list when no stored hero is attached.
    /// </summary>
    public List<SoulModule> SoulModules
    {
        get
        {
            var sm = new List<SoulModule>();
            if (storeHero == null)
                return sm;
            foreach (var item in storeHero.storeBlocker.sbDic.Keys.ToList())
            {
                sm.Add(new SoulModule(StoreManager.Instance.Get<StoreItem>(item)));
            }
            return sm;
        }
    }

    public Property ModuleProperty
    {
        get
        {
            return moduleProperty;
        }
    }

    public int Level
    {
        get
        {
            return (int)initProperty[e_GameProperty.Level];
        }
    }


    /// <summary>
    /// Builds a throwaway level-1 StoreHero without assigning it to storeHero, so hp, mp and death
    /// stay local, and RefreshPro and RefreshSkill are not run.
    /// </summary>
    public Character(string key)
    {
        var hero = new StoreHero();
        hero.configKey = key;
        hero.heroName = "临时英雄";
        hero.level = 1;
        InitPlayerCharacter(hero);
    }

    /// <summary>
    /// storeHero is assigned first because InitPlayerCharacter, RefreshPro and RefreshSkill all
    /// read the saved record.
    /// </summary>
    public Character(StoreHero hero)
    {
        storeHero = hero;
        InitPlayerCharacter(hero);
        RefreshPro();
        RefreshSkill();
    }

    void InitPlayerCharacter(StoreHero hero)
    {
        stateContainer = new StateContainer(this);
        config = new CharacterConfigFuse(hero);

        // Stats are always created for level 1; only the Level entry takes the hero's real level.
        initProperty = config.CreateProperty(1);
        initProperty[e_GameProperty.Level] = hero.level;
        habitContainer = new HabitContainer(this);

      
        // Empty keys leave that slot null. standby has two slots, so the saved array must not be
        // longer than two.
        for (int i = 0; i < hero.standbySoulModel.Length; i++)
        {
            var key = hero.standbySoulModel[i];
            if (!string.IsNullOrEmpty(key))
            {
                standby[i] = new SoulModule(StoreManager.Instance.Get<StoreItem>(key));
            }
        }
    }

    /// <summary>
    /// Enemy and summon constructor: the state container gets the config's immunities and stats are
    /// built for the given level.
    /// </summary>
    public Character(c_EnemyUnit config, CharacterCamp camp, int lv, bool summon)
    {
        this.stateContainer = new StateContainer(this, config.Immune);
        this.config = new CharacterConfigFuse(config, camp);
        initProperty = this.config.CreateProperty(lv);
        initProperty[e_GameProperty.Level] = lv;
        Summon = summon;
        
        if (config.active_skills != null)
        {
            // NomalSkill is a separate instance from the copy of the same config added to
            // activeSkills; a non-null list must have at least one entry.
            NomalSkill = new ActiveSkill(config.active_skills[0], this);
            foreach (var item in config.active_skills)
            {
                activeSkills.Add(new ActiveSkill(item, this));
            }
        }
        if (config.passive_skills != null)
        {
            foreach (var item in config.passive_skills)
            {
                passiveSkills.Add(new PassiveSkill(item, this));
            }
        }
    }

    /// <summary>
    /// ActiveSkills is a copy of the list, but it holds the same skill objects, so the flags change
    /// on the real skills.
    /// </summary>
    public void GcdReset()
    {
        foreach (var item in ActiveSkills)
        {
            item.Gcd = false;
        }
    }

    /// <summary>
    /// Spawns the view and picks the border: 0 for a controllable player-camp unit, 2 for an
    /// uncontrolled one and 1 for any other camp. It then resets values, zeroes Np and ActionCount,
    /// applies any battle-formation states and finally applies the enemy's init_states.
    /// </summary>
    public CharacterUnit CreateUnit(bool control)
    {
        Unit = SuperResource.GetInstance("CharacterUnit").GetComponent<CharacterUnit>();
        Unit.SetFace(this.config.Face);
        if (config.Camp == CharacterCamp.Player)
            Unit.SetBorad(control ? 0 : 2);
        else
            Unit.SetBorad(1);
        // Must be set before the states below, because CharacterCamp reads CanControl when the
        // options are filtered.
        Unit.CanControl = control;
        Unit.Init(this);
        // Runs after Unit.Init and overwrites any values held from before.
        PropertyInit();
        Np = 0;
        ActionCount = 0;
        if (StoreManager.Instance.storeGame.battleFormOption)
        {
            var options = OptionDataMgr.Instance.GetOptions();
            foreach (var item in options)
            {
                // A Halo option applies when its target_select2 matches this camp and its unit
                // filter is absent or its RPN passes against config.unitFlag.
                if (item.explore_stationed == e_ExploreStationed.Halo)
                {
                    if ((CharacterCamp == CharacterCamp.Player && item.target_select2.HasFlag(e_TargetSelect.Help))
                    || (CharacterCamp == CharacterCamp.Enemy && item.target_select2.HasFlag(e_TargetSelect.Enemy)))
                    {
                        if (item.arg_unit_filter2 == null || item.arg_unit_filter2.ToArray().RpnCalculate(config.unitFlag))
                        {
                            if (item.arg_state2 != null)
                            {
                                foreach (var s in item.arg_state2)
                                {
                                    stateContainer.AddState(new State(s, this));
                                }
                            }
                        }
                    }
                }
            }


            // Approach effects come from the option picked at Option.LastClickIndex; besides
            // adding states they can run RPN scripts against this character.
            var approachKeys = StoreManager.Instance.storeExplore.approachEffectOptionKey[Option.LastClickIndex];
            foreach (var key in approachKeys)
            {
                var option = ConfigDataBase<c_ExploreOption>.Get(key);
                if (option.explore_stationed == e_ExploreStationed.Approach)
                {
                    if ((CharacterCamp == CharacterCamp.Player && option.target_select2.HasFlag(e_TargetSelect.Help))
                    || (CharacterCamp == CharacterCamp.Enemy && option.target_select2.HasFlag(e_TargetSelect.Enemy)))
                    {

                        if (option.arg_unit_filter2 == null || option.arg_unit_filter2.ToArray().RpnCalculate(config.unitFlag))
                        {
                            if (option.arg_state2 != null)
                            {
                                foreach (var s in option.arg_state2)
                                {
                                    stateContainer.AddState(new State(s, this));
                                }
                            }
                            if (option.arg_rpn2 != null)
                            {
                                foreach (var item in option.arg_rpn2)
                                {
                                    new RPN(item.ToArray()).Execute(this);
                                }
                            }
                        }
                    }
                }
            }

            // Stored heroes take their saved battle states; characters without a saved record take
            // the explore-wide enemy states only when in the Enemy camp.
            if (storeHero != null)
            {
                foreach (var key in storeHero.battleState)
                {
                    stateContainer.AddState(new State(ConfigDataBase<c_State>.Get(key), this));
                }
            }
            else if (CharacterCamp == CharacterCamp.Enemy)
            {
                foreach (var key in StoreManager.Instance.storeExplore.battleStateToEnemy)
                {
                    stateContainer.AddState(new State(ConfigDataBase<c_State>.Get(key), this));
                }
            }
        }
        // Null-conditional, so player characters, which have no enemy config, skip this.
        config.GetEnemy()?.init_states?.ForEach((s) =>
        {
            stateContainer.AddState(new State(s, this));
        });
        return Unit;
    }

    /// <summary>
    /// The state pipe may change the amount first, then healing is capped to the missing hp: with
    /// MaxHp 100 and CurrentHp 70, a heal of 50 becomes 30.
    /// </summary>
    public void Treat(Treat treat)
    {
        treat = stateContainer.TreatPipe(treat);
        float diff = GetProperty(e_GameProperty.MaxHp) - GetProperty(e_GameProperty.CurrentHp);
        if (treat.value > diff)
            treat.value = diff;
        SetProperty(e_GameProperty.CurrentHp, treat.value, true);

        // The message carries the adjusted amount.
        MessengerBulider.Post(MSG_Character.OnTreat, treat);
    }

    /// <summary>
    /// Pays at most what is available and returns the amount actually paid: with 5 mp and a cost of
    /// 8, 5 is returned and mp becomes 0. It writes currentProperty directly, so proChange is not
    /// raised.
    /// </summary>
    public float MpCost(float value)
    {
        float mp = CurrentProperty[e_GameProperty.CurrentMp];
        float cost = mp < value ? mp : value;
        CurrentProperty[e_GameProperty.CurrentMp] -= cost;
        if (storeHero != null)
        {
            storeHero.currentMp = (int)CurrentProperty[e_GameProperty.CurrentMp];
            storeHero.Change = true;
        }
        return cost;
    }

    /// <summary>
    /// Same capping as MpCost. Because it bypasses SetProperty, reaching 0 hp here does not call
    /// OnDead.
    /// </summary>
    public float HpCost(float value)
    {
        float hp = CurrentProperty[e_GameProperty.CurrentHp];
        float cost = hp < value ? hp : value;
        CurrentProperty[e_GameProperty.CurrentHp] -= cost;
        if (storeHero != null)
        {
            storeHero.currentHp = (int)CurrentProperty[e_GameProperty.CurrentHp];
            storeHero.Change = true;
        }
        return cost;
    }

    /// <summary>
    /// Capped to the current AP. For ppUser characters the AP spent is added to CurrentPp, which
    /// SetProperty caps at MaxPp.
    /// </summary>
    public float ApCost(float value)
    {
        var ap = CurrentProperty[e_GameProperty.CurrentAp];
        var cost = ap < value ? ap : value;
        if (config.ppUser)
        {
            SetProperty(e_GameProperty.CurrentPp, cost);
        }
        CurrentProperty[e_GameProperty.CurrentAp] -= cost;
        return cost;
    }

    /// <summary>
    /// Capped to the current PP; the return value is the amount actually removed.
    /// </summary>
    public float PpCost(float value)
    {
        var pp = CurrentProperty[e_GameProperty.CurrentPp];
        var cost = pp < value ? pp : value;
        CurrentProperty[e_GameProperty.CurrentPp] -= cost;
        return cost;
    }

    /// <summary>
    /// Enum.TryParse is case-sensitive here; an unknown name throws ArgumentException instead of
    /// being ignored.
    /// </summary>
    public void SetProperty(string pro, float value, bool add = true)
    {
        if (Enum.TryParse(pro, out e_GameProperty property))
        {
            SetProperty(property, value, add);
        }
        else
            throw new ArgumentException(pro + "无法转换成属性枚举");
    }

    /// <summary>
    /// Central writer for all properties. Writes to a dead character are ignored, and add mode adds
    /// instead of replacing. After the write, hp, mp and pp are clamped and mirrored into
    /// storeHero, and proChange fires.
    /// </summary>
    public void SetProperty(e_GameProperty pro, float value, bool add = true)
    {
        if (IsDead) return;
        if (Property.IsCurrentPro(pro))
        {
            if (add)
                currentProperty[pro] += value;
            else
                currentProperty[pro] = value;
        }
        else
        {
            // Non-current properties land in initProperty, so they persist as part of
            // BaseProperty.
            if (add)
                initProperty[pro] += value;
            else
                initProperty[pro] = value;
        }

        if (pro == e_GameProperty.Level)
        {
            if (storeHero != null)
            {
                // Mirrors the combined BaseProperty level (init plus upgrade plus equipment), not
                // just initProperty.
                storeHero.level = (int)BaseProperty[pro];
                storeHero.Change = true;
            }
        }
        else if (pro == e_GameProperty.CurrentHp)
        {
            var limitHp = GetProperty(e_GameProperty.MaxHp);
            // Anything below 1 counts as death, so 0.6 hp becomes 0. OnDead can still be refused
            // by DeathCheck, which leaves the character at 0 hp but alive.
            if (CurrentProperty[pro] < 1)
            {
                CurrentProperty[pro] = 0;
                OnDead();
            }
            else if (CurrentProperty[pro] > limitHp)
            {
                CurrentProperty[pro] = limitHp;
            }
            if (storeHero != null)
            {
                storeHero.currentHp = (int)CurrentProperty[pro];
                storeHero.Change = true;
            }
        }
        else if (pro == e_GameProperty.CurrentMp)
        {
            var limitMp = GetProperty(e_GameProperty.MaxMp);
            if (CurrentProperty[pro] > limitMp)
            {
                CurrentProperty[pro] = limitMp;
            }
            if (storeHero != null)
            {
                storeHero.currentMp = (int)CurrentProperty[pro];
                storeHero.Change = true;
            }
        }
        else if (pro == e_GameProperty.CurrentPp)
        {
            var limitPp = GetProperty(e_GameProperty.MaxPp);
            if (CurrentProperty[pro] > limitPp)
            {
                CurrentProperty[pro] = limitPp;
            }
        }
        else if (pro == e_GameProperty.MaxHp || pro == e_GameProperty.MaxMp || pro == e_GameProperty.MaxPp)
        {
            // Reading a max value runs the matching Check method, which trims the current value to
            // the new maximum.
            GetProperty(pro);
        }
        // Raised only for writes that were accepted, since dead characters return early.
        proChange?.Invoke();
    }

    /// <summary>
    /// For stored heroes, current hp and mp are reloaded from the saved record first, so the record
    /// takes priority over local values. inc false leaves out the state container's bonuses. The
    /// result is clamped by ValueLimit.
    /// </summary>
    public float GetProperty(e_GameProperty pro, bool inc = true)
    {
        if (storeHero != null)
        {
            if (pro == e_GameProperty.CurrentHp)
            {
                CurrentProperty[pro] = storeHero.currentHp;
            }
            else if (pro == e_GameProperty.CurrentMp)
            {
                CurrentProperty[pro] = storeHero.currentMp;
            }
        }
        float value;
        if (inc)
        {
            // Current values are returned as stored; all others are base plus state bonuses plus
            // module bonuses.
            if (Property.IsCurrentPro(pro))
                value = CurrentProperty[pro];
            else
                value = BaseProperty[pro] + stateContainer.IncProperty[pro] + ModuleProperty[pro];
        }
        else
        {
            if (Property.IsCurrentPro(pro))
                value = CurrentProperty[pro];
            else
                value = BaseProperty[pro] + ModuleProperty[pro];
        }


        // The current value is clamped against the maximum before ValueLimit is applied.
        if (pro == e_GameProperty.MaxHp)
        {
            CheckHp(value);
        }
        else if (pro == e_GameProperty.MaxMp)
        {
            CheckMp(value);
        }
        else if (pro == e_GameProperty.MaxPp)
        {
            CheckPp(value);
        }
        value = ValueLimit(pro, value);
        return value;
    }

    /// <summary>
    /// pro_limit lists the limited properties, and the same index in pro_limit_value holds [min,
    /// max]: with [0, 100], 120 returns 100 and -5 returns 0. Unlisted properties pass through
    /// unchanged.
    /// </summary>
    public float ValueLimit(e_GameProperty pro, float value)
    {
        var prolimit = ConfigDataBase<c_Parameters>.First.pro_limit;
        if (!prolimit.Contains(pro))
        {
            return value;
        }
        else
        {
            int index = prolimit.IndexOf(pro);
            var min = ConfigDataBase<c_Parameters>.First.pro_limit_value[index][0];
            var max = ConfigDataBase<c_Parameters>.First.pro_limit_value[index][1];
            if (value < min)
            {
                return min;
            }
            if (value > max)
            {
                return max;
            }
            return value;
        }
    }

    /// <summary>
    /// Same parsing rule as the string SetProperty: unknown names throw.
    /// </summary>
    public float GetProperty(string pro, bool inc = true)
    {
        if (Enum.TryParse(pro, out e_GameProperty property))
        {
            return GetProperty(property, inc);
        }
        else
            throw new ArgumentException(pro + "无法转换成属性枚举");
    }

    /// <summary>
    /// Only lowers the value; a current value below the maximum is left alone.
    /// </summary>
    void CheckHp(float maxHp)
    {
        if (CurrentProperty[e_GameProperty.CurrentHp] > maxHp)
        {
            CurrentProperty[e_GameProperty.CurrentHp] = maxHp;
        }
    }

    void CheckMp(float maxMp)
    {
        if (CurrentProperty[e_GameProperty.CurrentMp] > maxMp)
        {
            CurrentProperty[e_GameProperty.CurrentMp] = maxMp;
        }
    }

    void CheckPp(float maxPp)
    {
        if (CurrentProperty[e_GameProperty.CurrentPp] > maxPp)
        {
            CurrentProperty[e_GameProperty.CurrentPp] = maxPp;
        }
    }

    /// <summary>
    /// Overwrites through SetProperty, so a stored hero's record is filled to max hp and mp as
    /// well.
    /// </summary>
    public void NewHero()
    {
        var maxHp = (int)GetProperty(e_GameProperty.MaxHp);
        SetProperty(e_GameProperty.CurrentHp, maxHp, false);

        var maxMp = (int)GetProperty(e_GameProperty.MaxMp);
        SetProperty(e_GameProperty.CurrentMp, maxMp, false);
    }

    /// <summary>
    /// Copies every base entry into the current values, then takes hp and mp from the saved record
    /// or from the full maximums. AP and PP always start at 0.
    /// </summary>
    public void PropertyInit()
    {
        foreach (var pro in BaseProperty)
        {
            currentProperty[pro.Key] = pro.Value;
        }

        if (storeHero != null)
        {
            currentProperty[e_GameProperty.CurrentHp] = storeHero.currentHp;
            currentProperty[e_GameProperty.CurrentMp] = storeHero.currentMp;
        }
        else
        {
            // GetProperty adds state and module bonuses, so the starting hp can exceed the base
            // MaxHp.
            currentProperty[e_GameProperty.CurrentHp] = GetProperty(e_GameProperty.MaxHp);
            currentProperty[e_GameProperty.CurrentMp] = GetProperty(e_GameProperty.MaxMp);
        }
        SetProperty(e_GameProperty.CurrentAp, 0, false);
        SetProperty(e_GameProperty.CurrentPp, 0, false);
    }

    /// <summary>
    /// Unless the damage is Chaos or Penetrate, it is scaled by the attacker's Physical/Defense or
    /// Magic/Resistance, clamped to damage_mul. With Physical 120, Defense 80 and limits [0.5, 2],
    /// the rate is 1.5 and 40 damage becomes 60. A flag without either type still has its rate of 1
    /// clamped.
    /// </summary>
    public Damage UnderAttack(Damage dmg, float mul = 1)
    {
        if (IsDead)
            return new Damage();
        if ((dmg.flag & (e_DamageFlag.Chaos | e_DamageFlag.Penetrate)) == 0)
        {
            float rate = 1;
            if (dmg.flag.HasFlag(e_DamageFlag.Physial))
            {
                rate = dmg.source.GetProperty(e_GameProperty.Physical)
                / GetProperty(e_GameProperty.Defense);
            }
            else if (dmg.flag.HasFlag(e_DamageFlag.Magic))
            {
                rate = dmg.source.GetProperty(e_GameProperty.Magic)
                / GetProperty(e_GameProperty.Resistance);
            }
            var mul_limit = ConfigDataBase<c_Parameters>.First.damage_mul;
            if (rate < mul_limit[0])
            {
                rate = mul_limit[0];
            }
            else if (rate > mul_limit[1])
            {
                rate = mul_limit[1];
            }
            dmg.damage *= rate;
        }
        // Negative damage is zeroed before mul and the state pipe run.
        if (dmg.damage < 0)
            dmg.damage = 0;
        dmg.damage *= mul;
        dmg = stateContainer.UnderAttackDamagePipe(dmg);
        // Goes through SetProperty in add mode, so hp below 1 triggers OnDead.
        SetProperty(e_GameProperty.CurrentHp, -dmg.damage);

        MessengerBulider.Post(MSG_Character.OnDamage, this, dmg);
        Unit?.ai?.OnDamage(dmg);
        return dmg;
    }

    /// <summary>
    /// Uses the same formula as UnderAttack but skips mul, runs the forecast pipe, and changes no
    /// hp and posts nothing; the two must be kept in step.
    /// </summary>
    public Damage ForecastUnderAttack(Damage dmg)
    {
        if (IsDead)
            return new Damage();
        if ((dmg.flag & (e_DamageFlag.Chaos | e_DamageFlag.Penetrate)) == 0)
        {
            float rate = 1;
            if (dmg.flag.HasFlag(e_DamageFlag.Physial))
            {
                rate = dmg.source.GetProperty(e_GameProperty.Physical)
                / GetProperty(e_GameProperty.Defense);
            }
            else if (dmg.flag.HasFlag(e_DamageFlag.Magic))
            {
                rate = dmg.source.GetProperty(e_GameProperty.Magic)
                / GetProperty(e_GameProperty.Resistance);
            }
            var mul_limit = ConfigDataBase<c_Parameters>.First.damage_mul;
            if (rate < mul_limit[0])
            {
                rate = mul_limit[0];
            }
            else if (rate > mul_limit[1])
            {
                rate = mul_limit[1];
            }
            dmg.damage *= rate;
        }
        if (dmg.damage < 0)
            dmg.damage = 0;
        dmg = stateContainer.ForecastUnderAttackDamagePipe(dmg);
        return dmg;
    }

    /// <summary>
    /// A Forget state cancels the counter and posts a message; an Induced target cancels it without
    /// one. Otherwise NomalSkill is aimed at the target unit's Blow.
    /// </summary>
    public IEnumerator Counter(Character tar)
    {
        if (stateContainer.Forget())
        {
            MessengerBulider.Post(MSG_StateEffetc.Forget, this);
            yield break;
        }
        else if (tar.stateContainer.Induced())
            yield break;

        yield return NomalSkill.ExecuteAndCheck(tar.Unit.Blow, true);
    }

    /// <summary>
    /// Returns without effect when already dead or when DeathCheck refuses. Otherwise it marks the
    /// character dead, notifies states, records an enemy's kill, posts Die, plays the effect only in
    /// the Battle scene, then releases everything through Clear.
    /// </summary>
    public void OnDead()
    {
        if (IsDead || (stateContainer != null && !stateContainer.DeathCheck()))
            return;
        IsDead = true;
        stateContainer?.OnChaDie();
        // 记录击杀(敌人, 等级模板)，供结算和战利品读取；在Die之前，胜利时已计入
        if (config.Camp == CharacterCamp.Enemy)
            StoreManager.Instance.storeBattle.killMonster.Add(new IntVec(config.GetEnemy().id, ConfigDataBase<c_EnemyPropertyTemplate>.Find(t => t.lv == Level).id));

        MessengerBulider.Post(MSG_Character.Die, this);
        if (GameDispatcher.Instance.Current.Name == "Battle")
        {
            SuperTimer.CoroutineStart(DeathEffect());
        }
        Clear();
    }

    /// <summary>
    /// Input is locked while the effect spawns under Blow; the unit is hidden after 0.1 s, input is
    /// unlocked, and the object is destroyed one second later if it still exists.
    /// </summary>
    IEnumerator DeathEffect()
    {
        ClickLimit.AddLock(this, 1);
        var go = SuperResource.GetInstance("DeathEffect");
        SuperTool.SetParentReset(go.transform, this.Unit.Blow.transform);
        yield return SuperTimer.WaitTime(0.1f);
        this.Unit.gameObject.SetActive(false);
        ClickLimit.UnLock(this, false);
        yield return SuperTimer.WaitTime(1);
        if (Unit != null && Unit.gameObject != null)
            UnityEngine.Object.Destroy(Unit.gameObject);
    }

    /// <summary>
    /// In the Battle scene the unit leaves the shared CharacterUnit.units list and is cancelled; in
    /// every scene the states and all skills are disposed and the lists emptied.
    /// </summary>
    public void Clear()
    {
        if (GameDispatcher.Instance.Current.Name == "Battle")
        {
            if (CharacterUnit.units.Contains(Unit))
                CharacterUnit.units.Remove(Unit);
            Unit.Blow = null;
            Unit.Cancel();
        }

        stateContainer?.Dispose();
        NomalSkill?.Dispose();
        foreach (var item in ActiveSkills)
        {
            item.Dispose();
        }
        foreach (var item in passiveSkills)
        {
            item.Dispose();
        }
        foreach (var item in modulePassiveSkills)
        {
            item.Value.ForEach(t => t.Dispose());
        }
        activeSkills.Clear();
        passiveSkills.Clear();
        modulePassiveSkills.Clear();
    }

    /// <summary>
    /// Takes the unit out of battle like Clear but disposes only the states, keeping the skills.
    /// </summary>
    public void Outro()
    {
        if (GameDispatcher.Instance.Current.Name == "Battle")
        {
            if (CharacterUnit.units.Contains(Unit))
                CharacterUnit.units.Remove(Unit);
            Unit.Blow = null;
            Unit.Cancel();
        }
        stateContainer?.Dispose();
        // A hero who leaves the battle fights on later in the trip, with a container that listens.
        if (storeHero != null) stateContainer = new StateContainer(this);
    }
    #region 统一方法

    /// <summary>
    /// True for an opposite-camp target with the Enemy flag, a same-camp target with the Help flag,
    /// or any target when the center character is under Chaos.
    /// </summary>
    public static bool CheckCamp(e_TargetSelect targetSelect, Character center, Character tar)
    {
        if (center.CharacterCamp != tar.CharacterCamp && targetSelect.HasFlag(e_TargetSelect.Enemy))
        {
            return true;
        }
        else if (center.CharacterCamp == tar.CharacterCamp && targetSelect.HasFlag(e_TargetSelect.Help))
        {
            return true;
        }
        else if (center.stateContainer.Chaos())
        {
            return true;
        }
        return false;
    }

    #endregion


    #region 任务事件

    /// <summary>
    /// Invoked at the end of every accepted SetProperty.
    /// </summary>
    public Action proChange;

    #endregion

    #region Tostring

    public override string ToString()
    {
        return config.Name ?? "";
    }
    #endregion

    #region 模块
    /// <summary>
    /// A null module is handed to DeleteStandby. The previous module is returned and the saved key
    /// updated, so a stored hero is required.
    /// </summary>
    public SoulModule SetStandby(SoulModule sm, int index)
    {
        if (index > standby.Length - 1 || index < 0)
            throw new ArgumentException("只能设置0和1两个位置的魂块");
        if (sm == null)
            return DeleteStandby(index);
        var last = standby[index];

        standby[index] = sm;
        storeHero.standbySoulModel[index] = sm.Store.Key;
        storeHero.Change = true;
        return last;
    }

    public SoulModule GetStandby(int index)
    {
        if (index > standby.Length - 1 || index < 0)
            throw new ArgumentException("只能获取0和1两个位置的魂块");
        return standby[index];
    }

    /// <summary>
    /// Returns the removed module, which may be null, and clears the saved key.
    /// </summary>
    public SoulModule DeleteStandby(int index)
    {
        if (index > standby.Length - 1 || index < 0)
            throw new ArgumentException("只能删除0和1两个位置的魂块");
        var last = standby[index];
        standby[index] = null;
        storeHero.standbySoulModel[index] = null;
        storeHero.Change = true;
        return last;
    }

    /// <summary>
    /// Rebuilds the module, upgrade and equipment layers from the stored hero, then syncs module
    /// passives. Modules no longer present have their passives disposed and removed; new modules
    /// get fresh passives.
    /// </summary>
    public void RefreshPro()
    {
        moduleProperty.Clear();
        List<SoulModule> unLoadModule = modulePassiveSkills.Keys.ToList();
        List<SoulModule> newModule = new List<SoulModule>();
        foreach (var item in SoulModules)
        {
            moduleProperty += item.baseProperty;
            moduleProperty += item.inherentProperty;
            if (unLoadModule.Contains(item))
                unLoadModule.Remove(item);
            else
                newModule.Add(item);
        }

        // Copies every saved eqpPro entry into this layer, replacing its previous contents.
        upgradeProperty.Clear();
        foreach (var item in storeHero.eqpPro)
        {
            upgradeProperty[item.Key] = (float)item.Value;
        }

        eqpProperty.Clear();
        foreach (var key in storeHero.eqp)
        {
            if (!string.IsNullOrEmpty(key))
            {
                var it = new ItemData(StoreManager.Instance.Get<StoreItem>(key));
                eqpProperty += it.eqp.basePro;
            }
        }

        foreach (var item in newModule)
        {
            var passiveList = new List<PassiveSkill>();
            foreach (var sk in item.passiveAffixs)
            {
                passiveList.Add(new PassiveSkill(sk, this));
            }
            modulePassiveSkills.Add(item, passiveList);
        }
        foreach (var item in unLoadModule)
        {
            foreach (var ps in modulePassiveSkills[item])
            {
                ps.Dispose();
            }
            modulePassiveSkills.Remove(item);
        }
        // Runs after equipment is loaded because it reads BaseProperty. Keys passing IsPercent are
        // added as they are; other keys add BaseProperty times the value: Base 200 and 0.1 gives
        // 20.
        foreach (var item in this.SoulModules)
        {
            foreach (var pro in item.extraProperty)
            {
                if (c_Parameters.IsPercent(pro.Key))
                {
                    moduleProperty[pro.Key] += pro.Value;
                }
                else
                {
                    moduleProperty[pro.Key] += BaseProperty[pro.Key] * pro.Value;
                }
            }
        }
    }

    /// <summary>
    /// Disposes and rebuilds the hero's own active and passive skills, and throws for non-player
    /// configs; module passives are left alone. Active talent i maps to tree.skills[i] at level 1
    /// plus module bonuses: modules giving +1 and +2 make level 4. Skills whose config is already
    /// present are skipped.
    /// </summary>
    public void RefreshSkill()
    {
        activeSkills.ForEach(skill => skill.Dispose());
        activeSkills.Clear();
        passiveSkills.ForEach(skill => skill.Dispose());
        passiveSkills.Clear();
        var playerUnit = config.GetPlayer();
        if (playerUnit == null)
            throw new ArgumentException("只有玩家角色可以刷新主动技能");
        var tree = playerUnit.skill_tree;
        if (playerUnit.nomal_skill != null)
        {
            NomalSkill = new ActiveSkill(playerUnit.nomal_skill, this);
            activeSkills.Add(NomalSkill);
        }

        var talent = new Dictionary<c_SkillContainer, int>();
        foreach (var item in SoulModules)
        {
            foreach (var sk in item.lvDic)
            {
                var skill = sk.Key;
                var lv = sk.Value;
                if (talent.ContainsKey(skill))
                    talent[skill] += lv;
                else
                    talent.Add(skill, lv);
            }
        }
        for (int i = 0; i < storeHero.activeTalent.Count; i++)
        {
            if (storeHero.activeTalent[i])
            {
                var container = tree.skills[i];
                var lv = 1;
                if (talent.ContainsKey(container))
                {
                    lv += talent[container];
                }
                container.GetSkill(out c_ActiveSkill aSkill, out c_PassiveSkill pSkill, lv);
                if (aSkill != null && !activeSkills.Exists(s => s.config == aSkill))
                    activeSkills.Add(new ActiveSkill(aSkill, this));
                if (pSkill != null && !passiveSkills.Exists(s => s.config == pSkill))
                    passiveSkills.Add(new PassiveSkill(pSkill, this));
            }
        }
    }

    /// <summary>
    /// Only clears the saved talent flags; the current skills remain until RefreshSkill runs.
    /// </summary>
    public void ForgetModel()
    {
        for (int i = 0; i < storeHero.activeTalent.Count; i++)
        {
            storeHero.activeTalent[i] = false;
        }
        storeHero.Change = true;
    }

    #endregion

    #region 以太之怒

    /// <summary>
    /// Folds each equipped item's base and extra properties into the saved eqpPro under string
    /// keys, deletes the items from the store, empties the slots and raises the level by 1.
    /// eqpProperty keeps the old items until RefreshPro runs.
    /// </summary>
    public void Upgrage()
    {
        foreach (var key in storeHero.eqp)
        {
            var it = new ItemData(StoreManager.Instance.Get<StoreItem>(key));
            foreach (var pro in it.eqp.basePro)
            {
                if (storeHero.eqpPro.ContainsKey(pro.Key.ToString()))
                    storeHero.eqpPro[pro.Key.ToString()] += pro.Value;
                else
                    storeHero.eqpPro.Add(pro.Key.ToString(), pro.Value);
            }
            foreach (var pro in it.eqp.extraPro)
            {
                if (storeHero.eqpPro.ContainsKey(pro.Key.ToString()))
                    storeHero.eqpPro[pro.Key.ToString()] += pro.Value;
                else
                    storeHero.eqpPro.Add(pro.Key.ToString(), pro.Value);
            }
        }
        for (int i = 0; i < storeHero.eqp.Length; i++)
        {
            StoreManager.Instance.Delete(storeHero.eqp[i]);
            storeHero.eqp[i] = null;
        }
        // Add mode raises the level by one, and SetProperty mirrors the new level into storeHero.
        SetProperty(e_GameProperty.Level, 1);
        storeHero.Change = true;
    }
    #endregion
}
