/*
 * Implements one status effect applied to a character in battle. The config's state_effect decides
 * which hook method acts; every other hook returns its input unchanged or a neutral value (false,
 * 0, 1). The owner's stateContainer calls these hooks at fixed moments: add, round start, move,
 * hit, damage dealt or taken, healing, hate, cost payment, death and removal. The pipe methods
 * pass a Damage, Treat or cost value through each state in turn. Most hooks first run
 * ConditionCheck, then build RPN expressions from config, bind them through RpnBand to this
 * instance's counters, and execute them with caster and owner as context.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using LegendWarProConfigCenter;
using ICSharpCode.SharpZipLib.Core;

/// <summary>
/// Neither constructor sets owner, so owner must be assigned before any hook runs. Almost every
/// hook reads owner.IsDead, owner.Unit or owner.stateContainer.
/// </summary>
public class State : IDisposable
{

    /// <summary>
    /// Follows the usual dispose pattern. The class holds nothing to release, so the method only
    /// sets _isDisposed, and it sets the flag on every call, including repeated calls and the
    /// finalizer path.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_isDisposed)
        {
            // 要处理的非托管资源
        }

        // 标记已经处理完毕
        _isDisposed = true;
    }

    public void Dispose()
    {
        Dispose(true);
        // After an explicit Dispose the finalizer has nothing left to do, so it is suppressed.
        System.GC.SuppressFinalize(this);
    }

    ~State()
    {
        // Passes false because other managed objects may already be finalized when the finalizer
        // runs.
        Dispose(false);
    }

    /// <summary>
    /// Shared configuration: effect type, round count, flags, condition RPNs, argument lists
    /// (arg_rpn, arg_num, arg_state, arg_active_skill, arg_damage_flag, arg_target,
    /// arg_unit_filter), marker and visual effect keys. No method here modifies it.
    /// </summary>
    public c_State config;
    /// <summary>
    /// Per-instance property bag that RPNs reach under the "state" prefix. A parent state presets
    /// the Damage entry on the sub-states it spawns (DamageAdd, DamageTransfer, DamageWithState),
    /// so the sub-state's RPNs can read the amount that triggered it.
    /// </summary>
    public Property property = new Property();
    /// <summary>
    /// Set by the first OnAdd that gets past the dead-owner check, so a repeated OnAdd never
    /// attaches a second marker.
    /// </summary>
    private bool added;
    /// <summary>
    /// The character that applied the state. It may be null: DamageShare, Sneer and
    /// TryPlayActiveEffect test it before use, and it is always the first context argument to RPN
    /// execution.
    /// </summary>
    public Character caster;
    public Character owner;
    /// <summary>
    /// When true, OnRound does not decrement LeftRound and Disperse refuses to remove the marker.
    /// </summary>
    public bool permanent;
    
    /// <summary>
    /// 等待删除状态
    /// * 等待删除状态指状态在下一次扫描时被删除
    /// *（因为状态需要在扫描时删除，有的情况下删除状态不方便立刻访问此属性，则使用此属性）
    /// </summary>
    public bool waitRemove;
    
    /// <summary>
    /// 状态剩余回合
    /// </summary>
    public int LeftRound { get; set; }
    /// <summary>
    /// Lets OnUseSkill skip exactly one call made with ignoreFirst set; after that, every call can
    /// remove the state.
    /// </summary>
    private bool firstUseSkill = true;
    /// <summary>
    /// Target of the most recent hit that passed the conditions in AttackDamagePipe for
    /// DamageGainWithSameTarget. The forecast pipe reads it but never updates it.
    /// </summary>
    private Character lastTarget = null;
    private bool _isDisposed;
    /// <summary>
    /// Only one of markSp and markGo is ever set by OnAdd: markSp when mark is "[auto]", markGo
    /// otherwise. CheckAndRemoveMark removes whichever one exists.
    /// </summary>
    private Sprite markSp;
    private GameObject markGo;
    /// <summary>
    /// 死亡属性执行次数
    /// </summary>
    private int onDeadPropertyExecuteCount;

    /// <summary>
    /// 角色不移动
    /// </summary>
    private bool notMove;
    /// <summary>
    /// 原地不动次数
    /// </summary>
    private int stayCount;
    /// <summary>
    /// 角色移动次数
    /// </summary>
    private int moveCount;
    /// <summary>
    ///随机数(0-1)，每回合开始时生成
    /// </summary>
    private float randomNum;
    /// <summary>
    /// 吸收战力
    /// </summary>
    private float absorb;
    /// <summary>
    /// 回避增益累计
    /// </summary>
    private float dodgeCumulative;
    /// <summary>
    /// 治疗地力
    /// </summary>
    private float therap;
    /// <summary>
    /// 状态消耗执行次数
    /// </summary>
    private int costChangeExecuteCount;

    /// <summary>
    /// 状态构造函数
    /// </summary>
    /// <param name="config">状态配置</param>
    /// <param name="user">施加此状态的角色</param>
    public State(c_State config, Character user, bool permanent)
    {
        // Uses the caller's permanent flag as given, yet LeftRound still starts from config.round,
        // so a permanent state keeps its configured count.
        this.config = config;
        this.caster = user;
        this.permanent = permanent;
        this.LeftRound = config.round;
    }

    /// <summary>
    /// 状态构造函数
    /// </summary>
    /// <param name="config">状态配置</param>
    /// <param name="user">施加此状态的角色</param>
    public State(c_State config, Character user)
    {
        this.config = config;
        this.caster = user;
        // A round value of zero or less means the state never expires by countdown. For example,
        // round 3 gives a state that ticks down 3, 2, 1 through OnRound, while round 0 makes it
        // permanent.
        permanent = config.round <= 0;
        this.LeftRound = config.round;
    }

    /// <summary>
    /// 状态描述，解析有关字段
    /// </summary>
    public string Desc
    {
        // Builds the display text in three passes over config.desc: indexed RPN placeholders, then
        // indexed numeric placeholders, then inline <expr> tags. Every value comes from forecast
        // evaluation with the current caster and owner.
        get
        {
            var des = config.desc.ToString();
            if (config.arg_rpn != null)
            {
                for (int i = 0; i < config.arg_rpn.Count; i++)
                {
                    // Null entries are skipped, so their placeholder text stays in the string
                    // unchanged.
                    if (config.arg_rpn[i] != null)
                    {
                        var rpn = new RPN(config.arg_rpn[i].ToArray());
                        RpnBand(rpn);
                        // For example, if arg_rpn 0 forecasts to 0.25, every "arg_rpn_0" in the
                        // text becomes "0.2500".
                        des = des.Replace(string.Format("arg_rpn_{0}", i), rpn.ExecuteForecast(caster, owner).ToString("F4"));
                    }
                }
            }
            if (config.arg_num != null)
            {
                for (int i = 0; i < config.arg_num.Count; i++)
                {
                    des = des.Replace(string.Format("arg_num_{0}", i), config.arg_num[i].ToString("F4"));
                }
            }
            // The lazy "+?" makes each tag end at the first ">", so two tags on one line are
            // replaced separately instead of merging into one match.
            var regex = new System.Text.RegularExpressions.Regex("<.+?>");
            des = regex.Replace(des, (match) =>
            {
                var str = match + "";
                // Strips the angle brackets. The body is comma-separated RPN tokens, optionally
                // followed by "|P" for percent display.
                str = str.Substring(1, str.Length - 2);
                var parts = str.Split('|');
                var rpn = new RPN(parts[0].Split(','));
                RpnBand(rpn);
                var d = rpn.ExecuteForecast(caster, owner);
                // With "|P" the result is scaled to a whole percent, so 0.25 becomes "25%".
                // Otherwise it is rounded, so 12.6 becomes "13".
                if (parts.Length > 1 && parts[1].Equals("P"))
                {
                    return (d * 100).ToString("F0") + "%";
                }
                else
                    return Math.Round((double)d).ToString("F0");
            });

            return des;
        }
    }

    /// <summary>
    /// 当状态被删除时执行
    /// </summary>
    public void OnRemove()
    {
        // Nothing is done for a dead owner, so the marker is left as it is once the owner has
        // died.
        if (owner.IsDead)
        {
            return;
        }

        CheckAndRemoveMark();
    }

    /// <summary>
    /// Runs when the state ends by round expiry. Only PropertyOnStateOff acts: if the conditions
    /// pass, it executes every arg_rpn for its side effects and then applies arg_state to the owner
    /// as a follow-up state.
    /// </summary>
    public void OnRoundRemove()
    {
        if (owner.IsDead)
        {
            return;
        }

        var effect = config.state_effect;

        if (effect == e_StateEffect.PropertyOnStateOff)
        {
            if (!ConditionCheck())
            {
                return;
            }
            if (config.arg_rpn != null)
            {
                for (int i = 0; i < config.arg_rpn.Count; i++)
                {
                    // This loop does not skip null entries, unlike Desc, so every arg_rpn entry
                    // must be present for this effect.
                    var rpn = new RPN(config.arg_rpn[i].ToArray());
                    RpnBand(rpn);
                    rpn.Execute(caster, owner);
                }
            }
            if (config.arg_state != null)
            {
                // The follow-up state is created with the owner as caster, so its RPNs see the
                // owner in the caster slot.
                var state = new State(config.arg_state, owner);
                owner.stateContainer.AddState(state);
            }
        }

        
    }

    /// <summary>
    /// 驱散状态
    /// </summary>
    /// <returns>是否成功</returns>
    public bool Disperse()
    {
        // Returns false for permanent states and states flagged CanNotDiff. On success it only
        // takes the marker off the unit; the state itself is not removed from any container here.
        if (permanent || config.state_flag.HasFlag(e_StateFlag.CanNotDiff))
        {
            return false;
        }

        CheckAndRemoveMark();
        return true;
    }

    private void CheckAndRemoveMark()
    {
        // Both guards mirror those in OnAdd, so removal only happens when a marker could have been
        // attached.
        if (owner.Unit != null && !string.IsNullOrEmpty(config.mark))
        {
            if (this.markSp != null)
            {
                owner.Unit.mark.Remove(this.markSp);
            }
            else if (this.markGo != null)
            {
                owner.Unit.mark.Remove(this.markGo);
            }
        }
    }

    /// <summary>
    /// 状态添加时执行
    /// </summary>
    public void OnAdd()
    {
        // The added flag is set only after the dead check passes, so a state added to a dead owner
        // attaches no marker and runs none of its add effects.
        if (added || owner.IsDead)
        {
            return;
        }
        added = true;
        if (owner.Unit != null && !string.IsNullOrEmpty(config.mark))
        {
            // "[auto]" means no dedicated marker prefab exists. The sprite of the last Image in
            // the icon prefab's hierarchy is used as the marker.
            if (config.mark == "[auto]")
            {
                var icon = SuperResource.GetObject<GameObject>(config.icon);
                this.markSp = icon.transform.GetComponentsInChildren<UnityEngine.UI.Image>().Last().sprite;
                owner.Unit.mark.Add(this.markSp);
            }
            else
            {
                this.markGo = SuperResource.GetObject<GameObject>(config.mark);
                owner.Unit.mark.Add(this.markGo);
            }
        }
        var effect = config.state_effect;

        // Sleep applied to the character that is acting right now ends its turn at once. Applied
        // to anyone else, it simply waits for the next turn, where Sleep, RoundOff and Forget
        // report it.
        if (effect == e_StateEffect.Sleep)
        {
            if (!ConditionCheck())
            {
                return;
            }

            if (CharacterUnit.CurrentUnit != null && CharacterUnit.CurrentUnit.Cha == owner)
            {
                owner.Unit?.Cha.End();
            }
        }
        else if (effect == e_StateEffect.DamageAbsorption)
        {
            if (!ConditionCheck())
            {
                return;
            }

            // The shield amount is computed once, on add, from arg_rpn 0. Later hits use it up in
            // UnderAttackDamagePipe.
            var rpn = new RPN(config.arg_rpn[0].ToArray());
            RpnBand(rpn);
            absorb = rpn.Execute(caster, owner);
        }
        
    }

    /// <summary>
    /// 死亡检点
    /// </summary>
    public bool DeathCheck()
    {
        var effect = config.state_effect;

        if (effect == e_StateEffect.OnDeadProperty)
        {
            if (!ConditionCheck())
            {
                return true;
            }

            // arg_num 0 caps how many times this state can intervene. With a cap of 1, the first
            // lethal event runs the RPNs (for example a heal) and returns false if HP is now
            // positive; every later check falls through and returns true.
            if(onDeadPropertyExecuteCount < config.arg_num[0])
            {
                onDeadPropertyExecuteCount++;
                for (int i = 0; i < config.arg_rpn.Count; i++)
                {
                    var rpn = new RPN(config.arg_rpn[i].ToArray());
                    RpnBand(rpn);
                    rpn.Execute(caster, owner);
                }
                TryPlayActiveEffect();
                // The HP check comes after the RPNs have run, so their healing decides the result.
                return owner.GetProperty(e_GameProperty.CurrentHp, true) <= 0;
            }
        }

        return true;
    }

    /// <summary>
    /// 角色死亡的时候执行
    /// </summary>
    public void OnCharDie()
    {
        if (!ConditionCheck())
        {
            return;
        }
    }

    /// <summary>
    /// 属性提高
    /// </summary>
    /// <returns>属性增加数量</returns>
    public Property PropertyInc()
    {
        // A fresh Property is bound under the "inc" prefix, so PropertyInc RPNs write their
        // bonuses into this returned object instead of into the owner. Any other effect, or a
        // failed condition, returns an empty Property.
        var property = new Property();
        var effect = config.state_effect;

        if (effect == e_StateEffect.PropertyInc)
        {
            if (!ConditionCheck())
            {
                return property;
            }

            for (int i = 0; i < config.arg_rpn.Count; i++)
            {
                var rpn = new RPN(config.arg_rpn[i].ToArray());
                RpnBand(rpn);
                rpn.BandPrefix("inc", property);
                rpn.Execute(caster, owner);
            }
        }

        return property;
    }

    /// <summary>
    /// 当角色移动时
    /// </summary>
    public void OnMove()
    {
        // Moving clears the stand-still tracking used by the stayCount RPN value and counts the
        // move for moveCount. This runs before any removal, so the counters change even when the
        // state then removes itself.
        notMove = false;
        stayCount = 0;
        moveCount++;

        if (config.state_flag.HasFlag(e_StateFlag.RemoveOnMove))
        {
            // The state is removed before its effect can run, so a RemoveOnMove state never
            // reaches the DamageOnMove branch.
            owner.stateContainer.Remove(this);
            return;
        }

        var effect = config.state_effect;

        if (effect == e_StateEffect.DamageOnMove)
        {
            if (!ConditionCheck())
            {
                return;
            }

            var rpn = new RPN(config.arg_rpn[0].ToArray());
            RpnBand(rpn);
            // Damage on move is dealt by the caster to the owner with the configured damage flags,
            // so each move costs the owner one evaluation of arg_rpn 0.
            var dmg = new Damage(rpn.Execute(caster, owner), caster, owner, config.arg_damage_flag);
            owner.UnderAttack(dmg);
            TryPlayActiveEffect();
        }
    }

    /// <summary>
    /// 状态回合开始
    /// </summary>
    /// <param name="round">回合数</param>
    public void OnRound(int round)
    {
        // Decrements LeftRound on every round start for non-permanent states. This method never
        // removes the state itself.
        if (!permanent)
        {
            LeftRound--;
        }

        // The roll made here is what the "random" RPN value returns until the next round start.
        // All expressions in one round therefore share the same roll.
        randomNum = UnityEngine.Random.Range(0.0f, 1.0f);
        // notMove is set true at each round start and cleared by OnMove. A second round start with
        // no move in between increments stayCount: no move after round 1, then round 2 gives
        // stayCount 1, and round 3 gives 2.
        if (notMove)
        {
            stayCount++;
        }
        notMove = true;

        var effect = config.state_effect;

        switch (effect)
        {
            case e_StateEffect.Dot:
                if (!ConditionCheck())
                {
                    return;
                }
                var rpn = new RPN(config.arg_rpn[0].ToArray());
                RpnBand(rpn);
                // Damage over time: arg_rpn 0 gives the amount, dealt from caster to owner with
                // the configured flags.
                var dmg = new Damage(rpn.Execute(caster, owner), caster, owner, config.arg_damage_flag);
                
                owner.UnderAttack(dmg);
                TryPlayActiveEffect();
                break;
            case e_StateEffect.Hot:
                if (!ConditionCheck())
                {
                    return;
                }
                var rpn1 = new RPN(config.arg_rpn[0].ToArray());
                RpnBand(rpn1);
                // Healing over time: the result is cut to an int before healing. A formula that
                // yields 12.9 heals 12.
                owner.Treat(new Treat((int)rpn1.Execute(caster, owner),caster,owner));
                TryPlayActiveEffect();
                break;
            case e_StateEffect.MpChange:
                if (!ConditionCheck())
                {
                    return;
                }
                var rpn2 = new RPN(config.arg_rpn[0].ToArray());
                RpnBand(rpn2);
                var mp = (int)rpn2.Execute(caster, owner);
                // The MP value is truncated to int and passed with the true flag to SetProperty.
                owner.SetProperty(e_GameProperty.CurrentMp, mp, true);
                TryPlayActiveEffect();
                break;
        }
    }

    /// <summary>
    /// Decides whether a hit is avoided. dmg is passed by ref so the dodge result is also written
    /// to dmg.dodge. Hits that fail the damage-flag check return false and leave dmg.dodge
    /// untouched.
    /// </summary>
    public bool IsDodge(ref Damage dmg)
    {
        switch (config.state_effect)
        {
            case e_StateEffect.Dodge:
                if (!ConditionCheck(dmg))
                {
                    return false;
                }
                if (dmg.CheckFlag(config.arg_damage_flag))
                {
                    var rpn = new RPN(config.arg_rpn[0].ToArray());
                    RpnBand(rpn, dmg);
                    // Dodge rolls against a chance formula. A formula result of 0.3 dodges when
                    // the roll is below 0.3, about 30% of hits.
                    var dodged = UnityEngine.Random.Range(0.0f, 1.0f) < rpn.ExecuteForecast(caster, owner);
                    dmg.dodge = dodged;
                    return dodged;
                }
                break;
            case e_StateEffect.DodgeAddByDamage:
                if (!ConditionCheck(dmg))
                {
                    return false;
                }
                if (dmg.CheckFlag(config.arg_damage_flag))
                {
                    // DodgeAddByDamage rolls against the chance built up by UnderAttackDamagePipe.
                    // A successful dodge resets it to zero, so the next hits must build it up
                    // again.
                    var dodged = UnityEngine.Random.Range(0.0f, 1.0f) < dodgeCumulative;
                    dmg.dodge = dodged;
                    if (dodged)
                    {
                        dodgeCumulative = 0;
                    }
                    return dodged;
                }
                break;
        }

        return false;
    }

    /// <summary>
    /// Predicts the damage the owner will take, without side effects. It applies the same scaling
    /// as UnderAttackDamagePipe but spawns no states, damages no caster, uses up no shield and
    /// plays no visual effect.
    /// </summary>
    public Damage ForecastUnderAttackDamagePipe(Damage dmg)
    {
        switch (config.state_effect)
        {
            case e_StateEffect.DamageAdd:
                if (!ConditionCheck(dmg))
                {
                    return dmg;
                }

                if (dmg.CheckFlag(config.arg_damage_flag))
                {
                    if (config.arg_rpn[0] != null)
                    {
                        var rpn = new RPN(config.arg_rpn[0].ToArray());
                        RpnBand(rpn, dmg);
                        dmg.damage *= rpn.Execute(caster, owner);
                    }
                    if (config.arg_rpn.Count > 1 && config.arg_rpn[1] != null)
                    {
                        var rpn = new RPN(config.arg_rpn[1].ToArray());
                        RpnBand(rpn, dmg);
                        dmg.damage += rpn.Execute(caster, owner);
                    }
                }

                break;
            case e_StateEffect.DamageShare:
                if (!ConditionCheck(dmg))
                {
                    return dmg;
                }

                if (caster != null && !caster.IsDead && (caster != owner) && dmg.CheckFlag(config.arg_damage_flag))
                {
                    // DamageShare with arg_num 0 of 0.3 shows 100 incoming damage as 70. The share
                    // only applies while a living caster other than the owner exists.
                    dmg.damage *= 1 - config.arg_num[0];
                }
                break;
            case e_StateEffect.DamageAbsorption:
                if (!ConditionCheck(dmg))
                {
                    return dmg;
                }

                if (dmg.CheckFlag(this.config.arg_damage_flag))
                {
                    var ab = this.absorb;
                    // Shows the shield's reduction without using it up. A 50 shield turns 30
                    // damage into 0 and 80 damage into 30.
                    if (ab > dmg.damage)
                    {
                        dmg.damage = 0;
                    }
                    else
                    {
                        dmg.damage -= ab;
                    }
                }
                break;
        }

        return dmg;
    }

    /// <summary>
    /// 受到伤害之前的插管，用来改变伤害值
    /// </summary>
    /// <param name="dmg">伤害值</param>
    /// <returns>伤害值</returns>
    public Damage UnderAttackDamagePipe(Damage dmg)
    {
        var effect = config.state_effect;

        switch (effect)
        {
            case e_StateEffect.DamageAdd:
                if (!ConditionCheck(dmg))
                {
                    return dmg;
                }

                if (dmg.CheckFlag(config.arg_damage_flag))
                {
                    // d collects how much the hit changed: the part removed by a multiplier below
                    // 1, plus the flat addition. For example, damage 100 with multiplier 0.6 gives
                    // damage 60 and d 40; adding 10 gives damage 70 and d 50. The spawned
                    // sub-state receives d as its Damage property.
                    var d = 0f;
                    if (config.arg_rpn[0] != null)
                    {
                        var rpn = new RPN(config.arg_rpn[0].ToArray());
                        RpnBand(rpn, dmg);
                        var multiplier = rpn.Execute(caster, owner);
                        // A multiplier of 1 or more adds nothing to d, so only reductions are
                        // recorded from the multiplicative step.
                        if (multiplier < 1)
                        {
                            d = (1 - multiplier) * dmg.damage;
                        }
                        dmg.damage *= multiplier;
                        
                    }
                    if (config.arg_rpn.Count > 1 && config.arg_rpn[1] != null)
                    {
                        var rpn = new RPN(config.arg_rpn[1].ToArray());
                        RpnBand(rpn, dmg);
                        var add = rpn.Execute(caster, owner);
                        dmg.damage += add;
                        d += add;
                    }
                    if (config.arg_state != null)
                    {
                        var state = new State(config.arg_state, owner)
                        {
                            property = { [e_GameProperty.Damage] = d }
                        };
                        owner.stateContainer.AddState(state);
                    }
                    TryPlayActiveEffect();

                }

                break;
            case e_StateEffect.SkillOnDamage:
                if (!ConditionCheck(dmg))
                {
                    return dmg;
                }

                if (dmg.CheckFlag(config.arg_damage_flag))
                {
                    // The roll uses <=, unlike most chance checks here, so a chance of 1 always
                    // fires.
                    if (UnityEngine.Random.Range(0.0f, 1.0f) <= config.arg_num[0])
                    {
                        var skill = new ActiveSkill(config.arg_active_skill[0], owner);
                        // The counter skill belongs to the owner and is aimed at the grid of the
                        // character who dealt the damage. It runs as a coroutine, so it finishes
                        // after this pipe has returned.
                        SuperTimer.CoroutineStart(skill.ExecuteAndCheck(dmg.source.Unit.Blow, true));
                        TryPlayActiveEffect();
                    }
                }

                break;
            case e_StateEffect.OnDamageProperty:
                if (!ConditionCheck(dmg))
                {
                    return dmg;
                }

                if (dmg.CheckFlag(config.arg_damage_flag))
                {
                    // OnDamageProperty runs every arg_rpn only for its side effects. With the
                    // damage bound, the expressions can read ds/dt and distance.
                    foreach (var v in config.arg_rpn)
                    {
                        var rpn = new RPN(v.ToArray());
                        RpnBand(rpn, dmg);
                        rpn.Execute(caster, owner);
                    }
                    TryPlayActiveEffect();
                }

                break;
            case e_StateEffect.DamageShare:
                if (!ConditionCheck(dmg))
                {
                    return dmg;
                }

                if (caster != null && !caster.IsDead && (caster != owner) && dmg.CheckFlag(config.arg_damage_flag))
                {
                    // Moves arg_num 0 of the hit to the caster as a new Penetrate hit that keeps
                    // the original source and flags. With 0.3 and 100 damage, the caster takes 30
                    // and the owner 70. Owner == caster is excluded, so a self-applied share
                    // cannot feed back into itself.
                    var d = new Damage(dmg.damage * config.arg_num[0], dmg.source, caster, dmg.flag);
                    d.flag |= e_DamageFlag.Penetrate;
                    dmg.damage *= 1 - config.arg_num[0];
                    caster.UnderAttack(d);
                    TryPlayActiveEffect();
                }
                break;
            case e_StateEffect.DodgeAddByDamage:
                if (!ConditionCheck(dmg))
                {
                    return dmg;
                }

                // Every hit that passes the conditions adds to the stored dodge chance, whatever
                // its damage flags. The total is capped at arg_num 0. With gains of 0.2 and a cap
                // of 0.5, three hits give 0.2, 0.4, then 0.5.
                var rpn1 = new RPN(config.arg_rpn[0].ToArray());
                RpnBand(rpn1, dmg);
                var gain = rpn1.ExecuteForecast(caster, owner);
                dodgeCumulative += gain;
                if (dodgeCumulative > config.arg_num[0])
                {
                    dodgeCumulative = config.arg_num[0];
                }

                break;
            case e_StateEffect.DamageAbsorption:
                if (!ConditionCheck(dmg))
                {
                    return dmg;
                }

                if (dmg.CheckFlag(this.config.arg_damage_flag))
                {
                    var ab = this.absorb;
                    // Uses up the shield. A 50 shield against 30 damage leaves a 20 shield and 0
                    // damage. Against 80 damage it passes 30 through, drops to 0 and removes this
                    // state.
                    if (ab > dmg.damage)
                    {
                        this.absorb = ab - dmg.damage;
                        dmg.damage = 0;
                    }
                    else
                    {
                        dmg.damage -= ab;
                        this.absorb = 0;
                        owner.stateContainer.Remove(this);
                    }
                }
                break;
            case e_StateEffect.DamageTransfer:
                if (!ConditionCheck(dmg))
                {
                    return dmg;
                }

                if (dmg.CheckFlag(config.arg_damage_flag))
                {
                    // Gathers grids at distance 1 to arg_num 0 around the owner. Characters there
                    // from the camps chosen by arg_target each receive an equal share of arg_num 1
                    // of the damage as a sub-state.
                    var grids = owner.Unit.Blow.GetDistance(1, (int)config.arg_num[0]);
                    var targets = new List<Character>();
                    foreach (var sg in grids)
                    {
                        if (sg.Character != null && CheckUnitFilter(dmg))
                        {
                            if (config.arg_target.HasFlag(e_TargetSelect.Help) && owner.CharacterCamp == sg.Character.CharacterCamp ||
                                config.arg_target.HasFlag(e_TargetSelect.Enemy) && owner.CharacterCamp != sg.Character.CharacterCamp)
                            {
                                targets.Add(sg.Character);
                            }
                        }
                    }
                    // For example, 100 damage with arg_num 1 of 0.5 and two targets gives each
                    // target's sub-state a Damage of 25. The hit on the owner is not reduced in
                    // this branch.
                    var d = dmg.damage * config.arg_num[1] / targets.Count;
                    targets.ForEach(c =>
                    {
                        var state = new State(config.arg_state, owner);
                        state.property[e_GameProperty.Damage] = d;
                        c.stateContainer.AddState(state);
                    });
                }

                break;
            case e_StateEffect.DamageBounce:
                if (!ConditionCheck(dmg))
                {
                    return dmg;
                }

                // Reflects arg_num 0 of the hit back to the source as a Chaos-flagged hit from the
                // owner. Hits whose bounce field is set are not reflected again.
                if (dmg.CheckFlag(config.arg_damage_flag) && dmg.source != null && !dmg.bounce)
                {
                    var d = new Damage(dmg.damage * config.arg_num[0], owner, dmg.source, e_DamageFlag.Chaos);
                    dmg.source.UnderAttack(d);
                }
                break;
        }

        // This check runs after the switch for every effect type, even when the branch above
        // returned nothing new. A LiftedOnDirect state drops as soon as a Direct hit reaches it,
        // though the current hit is still processed.
        if (config.state_flag.HasFlag(e_StateFlag.LiftedOnDirect) && dmg.flag.HasFlag(e_DamageFlag.Direct))
        {
            owner.stateContainer.Remove(this);
        }

        return dmg;
    }

    /// <summary>
    /// Runs when the owner's skill hits tar. Hits with no skill are ignored. A null
    /// arg_active_skill means any skill triggers the effect; otherwise the skill's config must be
    /// in the list.
    /// </summary>
    public void OnHit(Character tar, ActiveSkill skill)
    {
        if (skill == null)
        {
            return;
        }

        var effect = config.state_effect;

        switch (effect)
        {
            case e_StateEffect.Dispel:
                if (!ConditionCheck())
                {
                    return;
                }
                if (tar != null  && (config.arg_active_skill == null || config.arg_active_skill.Contains(skill.config)))
                {
                    TryPlayActiveEffect();
                    // arg_num 0, truncated, is passed as the count. An arg_num 1 value below 0.5
                    // sets the flag argument to true.
                    tar.stateContainer.Disperse(config.arg_num[1] < 0.5f, (int)config.arg_num[0]);
                }

                break;

            case e_StateEffect.StateOnSkill:
                if (!ConditionCheck())
                {
                    return;
                }

                if (tar != null)
                {
                    if (config.arg_active_skill == null || config.arg_active_skill.Contains(skill.config))
                    {
                        TryPlayActiveEffect();
                        // The state given to the target records the owner as its caster.
                        var state = new State(config.arg_state, owner);
                        tar.stateContainer.AddState(state);
                    }
                }

                break;
        }
    }

    /// <summary>
    /// 提前预知攻击伤害
    /// </summary>
    public Damage ForecastAttackDamagePipe(Damage dmg)
    {
        var effect = config.state_effect;

        switch (effect)
        {
            case e_StateEffect.DamageGain:
                if (!ConditionCheck(dmg))
                {
                    return dmg;
                }

                if ((dmg.CheckFlag(config.arg_damage_flag) && CheckUnitFilter(dmg)))
                {
                    var rpn = new RPN(config.arg_rpn[0].ToArray());
                    RpnBand(rpn, dmg);
                    dmg.damage *= rpn.Execute(caster, owner);
                }

                break;
            case e_StateEffect.DamageGainWithSameTarget:
                if (!ConditionCheck(dmg))
                {
                    return dmg;
                }

                if (lastTarget != null && (dmg.CheckFlag(config.arg_damage_flag) && CheckUnitFilter(dmg)) && lastTarget == dmg.target)
                {
                    var rpn = new RPN(config.arg_rpn[0].ToArray());
                    RpnBand(rpn, dmg);
                    dmg.damage *= rpn.Execute(caster, owner);
                }
                break;
            case e_StateEffect.DamageGainWithNoHelp:
                if (!ConditionCheck(dmg))
                {
                    return dmg;
                }

                if ((dmg.CheckFlag(config.arg_damage_flag) && CheckUnitFilter(dmg)))
                {
                    var grids = owner.Unit.Blow.GetDistance(1, (int)config.arg_num[0]);
                    for (int i = 0; i < grids.Count; i++)
                    {
                        // Keeps only grids holding a character of the owner's camp. Decrementing i
                        // after RemoveAt keeps the next element from being skipped.
                        if (grids[i].Character == null || grids[i].Character.CharacterCamp != owner.CharacterCamp)
                        {
                            grids.RemoveAt(i--);
                        }
                    }
                    // The bonus applies only when no ally is within range. For example, with
                    // arg_num 0 of 2, any same-camp character 1 or 2 grids away cancels it.
                    if (grids.Count <= 0)
                    {
                        var rpn = new RPN(config.arg_rpn[0].ToArray());
                        RpnBand(rpn, dmg);
                        dmg.damage *= rpn.ExecuteForecast(caster, owner);
                    }
                }
                break;
        }
        return dmg;
    }

    /// <summary>
    /// 攻击伤害插管，用来改变伤害值
    /// </summary>
    /// <param name="dmg">伤害值</param>
    /// <returns>伤害值</returns>
    public Damage AttackDamagePipe(Damage dmg)
    {
        var effect = config.state_effect;

        switch (effect)
        {
            case e_StateEffect.DamageGain:
                if (!ConditionCheck(dmg))
                {
                    return dmg;
                }

                if ((dmg.CheckFlag(config.arg_damage_flag) && CheckUnitFilter(dmg)))
                {
                    var rpn = new RPN(config.arg_rpn[0].ToArray());
                    RpnBand(rpn, dmg);
                    dmg.damage *= rpn.Execute(caster, owner);
                }

                break;
            case e_StateEffect.Suck:
                if (!ConditionCheck(dmg))
                {
                    return dmg;
                }

                if ((dmg.CheckFlag(config.arg_damage_flag) && CheckUnitFilter(dmg)))
                {
                    // Lifesteal: the owner heals arg_num 0 of the damage as it is at this point in
                    // the pipe. For example, 0.2 of 150 damage heals 30.
                    owner.Treat(new Treat(dmg.damage * config.arg_num[0],caster,owner));
                    TryPlayActiveEffect();
                }

                break;
            case e_StateEffect.SuckMana:
                if (!ConditionCheck(dmg))
                {
                    return dmg;
                }

                if ((dmg.CheckFlag(config.arg_damage_flag) && CheckUnitFilter(dmg)))
                {
                    // MP gain uses the damage at this point in the pipe, times arg_num 0.
                    owner.SetProperty(e_GameProperty.CurrentMp, dmg.damage * config.arg_num[0], true);
                    TryPlayActiveEffect();
                }

                break;
            case e_StateEffect.SuckOnBack:
                if (!ConditionCheck(dmg))
                {
                    return dmg;
                }

                // SuckOnBack and DamgeMulOnBack only apply to hits marked beatBack. DamgeMulOnBack
                // does not check damage flags or the unit filter.
                if (dmg.beatBack && (dmg.CheckFlag(config.arg_damage_flag) && CheckUnitFilter(dmg)))
                {
                    owner.Treat(new Treat(dmg.damage * config.arg_num[0], caster, owner));
                    TryPlayActiveEffect();
                }

                break;
            case e_StateEffect.DamgeMulOnBack:
                if (!ConditionCheck(dmg))
                {
                    return dmg;
                }

                if (dmg.beatBack)
                {
                    var rpn = new RPN(config.arg_rpn[0].ToArray());
                    RpnBand(rpn, dmg);
                    dmg.damage *= rpn.Execute(caster, owner);
                }

                break;
            case e_StateEffect.DamageGainWithSameTarget:
                if (!ConditionCheck(dmg))
                {
                    return dmg;
                }

                // A bonus needs the same target as the previous qualifying hit. Hitting A gives no
                // bonus and records A; hitting A again is multiplied; hitting B gives no bonus and
                // records B.
                if (lastTarget != null && (dmg.CheckFlag(config.arg_damage_flag) && CheckUnitFilter(dmg)) &&  lastTarget == dmg.target)
                {
                    var rpn = new RPN(config.arg_rpn[0].ToArray());
                    RpnBand(rpn, dmg);
                    dmg.damage *= rpn.Execute(caster, owner);
                }
                // lastTarget is updated after every hit that passes the conditions, even when the
                // flag or filter check failed.
                lastTarget = dmg.target;
                break;
            case e_StateEffect.DamageGainWithNoHelp:
                if (!ConditionCheck(dmg))
                {
                    return dmg;
                }

                if ((dmg.CheckFlag(config.arg_damage_flag) && CheckUnitFilter(dmg)))
                {
                    var grids = owner.Unit.Blow.GetDistance(1, (int)config.arg_num[0]);
                    for (int i = 0; i < grids.Count; i++)
                    {
                        if (grids[i].Character == null || grids[i].Character.CharacterCamp != owner.CharacterCamp)
                        {
                            grids.RemoveAt(i--);
                        }
                    }
                    if (grids.Count <= 0)
                    {
                        var rpn = new RPN(config.arg_rpn[0].ToArray());
                        RpnBand(rpn, dmg);
                        dmg.damage *= rpn.Execute(caster, owner);
                    }
                }
                break;
            case e_StateEffect.DamageWithState:
                if (!ConditionCheck(dmg))
                {
                    return dmg;
                }

                if (dmg.CheckFlag(config.arg_damage_flag) && dmg.activeSkill != null)
                {
                    if (config.arg_active_skill == null || config.arg_active_skill.Exists(s => s == dmg.activeSkill.config))
                    {
                        if (UnityEngine.Random.Range(0.0f, 1.0f) < config.arg_num[0])
                        {
                            TryPlayActiveEffect();
                            // The state placed on the target carries the hit's damage at this
                            // point as its Damage property, so the state's RPNs can scale from it.
                            var state = new State(config.arg_state, owner)
                            {
                                property = { [e_GameProperty.Damage] = dmg.damage }
                            };
                            dmg.target.stateContainer.AddState(state);
                        }
                    }
                }

                break;
        }

        return dmg;
    }

    /// <summary>
    /// Sleep blocks the gain completely by returning 0. Every other effect returns the value as it
    /// was given.
    /// </summary>
    public int NpIncreasePipe(int addValue)
    {
        var effect = config.state_effect;

        if (effect == e_StateEffect.Sleep)
        {
            if (!ConditionCheck())
            {
                return addValue;
            }

            addValue = 0;
        }

        return addValue;
    }

    /// <summary>
    /// 回合减缓，角色行动速度减慢
    /// </summary>
    public bool RoundOff()
    {
        var effect = config.state_effect;

        if (effect == e_StateEffect.Sleep)
        {
            if (!ConditionCheck())
            {
                return false;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// 仇恨乘算
    /// </summary>
    /// <returns>仇恨的倍数</returns>
    public float HateMul()
    {
        // Returns arg_num 0 as a hate multiplier for HateMul and 1 for every other effect, so
        // multiplying across states leaves unaffected characters unchanged.
        var hateMul = 1f;
        var effect = config.state_effect;
        if (effect == e_StateEffect.HateMul)
        {
            if (!ConditionCheck())
            {
                return hateMul;
            }

            hateMul = config.arg_num[0];
        }

        return hateMul;
    }

    /// <summary>
    /// 仇恨插管
    /// </summary>
    /// <param name="hate">当前仇恨值</param>
    /// <param name="chars">改变仇恨的角色</param>
    /// <param name="hates">改变的仇恨</param>
    public int HatePipe(int hate, out List<Character> chars, out List<int> hates)
    {
        chars = new List<Character>();
        hates = new List<int>();
        var effect = config.state_effect;

        if (effect == e_StateEffect.HateMulAdd)
        {
            if (!ConditionCheck())
            {
                return hate;
            }

            // The result is truncated, so 10 hate with multiplier 1.25 becomes 12.
            hate = (int)(hate * config.arg_num[0]);
        }
        else if(effect == e_StateEffect.HateTransfer)
        {
            if(!ConditionCheck())
            {
                return hate;
            }
            // Searches for helper grids from range 1 to arg_num 1 around the owner and picks the
            // closest one. Ties keep the first grid found, because the comparison is strict.
            var ts = new TargetSearch(owner);
            ts.carry = new int[] { 1, (int)config.arg_num[1] };
            ts.targetSelect = e_TargetSelect.Help;
            var grids = ts.GetGrids();
            var nearest = int.MaxValue;
            StageGrid grid = null;
            foreach (var sg in grids)
            {
                var d = StageGrid.Distance(owner.Unit.Blow, sg);
                if (d < nearest)
                {
                    nearest = d;
                    grid = sg;
                }
            }
            if(grid != null)
            {
                chars.Add(grid.Character);
                var share = config.arg_num[0];
                // arg_num 0 is the fraction moved and must lie between 0 and 1. Anything else
                // throws, naming the config key.
                if (share <0 || share > 1)
                {
                    throw new ArgumentException("仇恨转移参数有问题@ " + config.key);
                }
                // For example, 100 hate with 0.3 gives the nearest ally 30 and leaves the owner
                // 70. Both parts are truncated separately, so they can add up to less than the
                // original.
                hates.Add((int)(hate * share));
                hate = (int)(hate * (1-share));
            }
        }

        return hate;
    }

    /// <summary>
    /// 治疗插管
    /// </summary>
    /// <param name="treat">治疗相关数据</param>
    /// <returns>治疗数据</returns>
    public Treat TreatPipe(Treat treat)
    {
        var effect = config.state_effect;

        if (effect == e_StateEffect.TreatMul)
        {
            if (!ConditionCheck())
            {
                return treat;
            }

            // Multiplies incoming healing by arg_num 0. For example, 0.5 halves a 40 heal to 20.
            treat.value *= config.arg_num[0];
        }

        return treat;
    }

    /// <summary>
    /// Reacts to a finished heal without changing it. Connectionism gives the owner a share;
    /// TreatWithState passes on a state.
    /// </summary>
    public void TreatAttach(Treat treat)
    {
        var effect = config.state_effect;

        switch (effect)
        {
            case e_StateEffect.Connectionism:
                if (!ConditionCheck())
                {
                    return;
                }

                // This fires only when the heal's target is someone other than the owner. The
                // owner then heals itself by arg_num 0 of that amount.
                if (treat.target != owner) // 必须是别人治我， 如果我治我自己，不算
                {
                    TryPlayActiveEffect();
                    owner.Treat(new Treat(treat.value * config.arg_num[0], owner, owner));
                }
                break;
            case e_StateEffect.TreatWithState:
                if (!ConditionCheck())
                {
                    return;
                }
                if(treat.bindSkill != null)
                {
                    if(config.arg_active_skill == null || config.arg_active_skill.Exists(s => s == treat.bindSkill.config))
                    {
                        if(UnityEngine.Random.Range(0f,1f) < config.arg_num[0])
                        {
                            TryPlayActiveEffect();
                            // The new state stores the heal amount in therap, where its RPNs read
                            // it as "therap". It goes to the heal's target with the owner as
                            // caster.
                            var state = new State(config.arg_state, owner) { therap = treat.value };
                            treat.target.stateContainer.AddState(state);
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// 是否被攻击时造成混乱
    /// </summary>
    public bool Chaos()
    {
        // Unlike the other queries, the conditions are checked before the effect type, so
        // condition RPNs run for every state on the character.
        if (!ConditionCheck())
        {
            return false;
        }

        var effect = config.state_effect;

        return effect == e_StateEffect.Chaos;
    }

    /// <summary>
    /// 是否被遗忘了
    /// </summary>
    /// <returns>是否被遗忘了</returns>
    public bool Forget()
    {
        // Sleep always counts as forgetting while its conditions hold. Forget counts only when its
        // roll falls below arg_num 0, and the visual effect plays only on a successful roll.
        var effect = config.state_effect;

        if (effect == e_StateEffect.Sleep)
        {
            if (!ConditionCheck())
            {
                return false;
            }

            return true;
        }
        else if (effect == e_StateEffect.Forget)
        {
            if (!ConditionCheck())
            {
                return false;
            }

            var success = UnityEngine.Random.Range(0.0f, 1.0f) < config.arg_num[0];

            if (success)
            {
                TryPlayActiveEffect();
            }

            return success;
        }

        return false;
    }

    /// <summary>
    /// A chance query: true when the roll falls below arg_num 0. The visual effect plays only on
    /// success.
    /// </summary>
    public bool Induced()
    {
        var effect = config.state_effect;

        if (effect == e_StateEffect.Induced)
        {
            if (!ConditionCheck())
            {
                return false;
            }

            var success = UnityEngine.Random.Range(0.0f, 1.0f) < config.arg_num[0];
            if(success)
            {
                TryPlayActiveEffect();
            }
            return success;
        }

        return false;
    }

    /// <summary>
    /// 是否睡觉了
    /// </summary>
    public bool Sleep()
    {
        var effect = config.state_effect;

        if (effect == e_StateEffect.Sleep)
        {
            if (!ConditionCheck())
            {
                return false;
            }

            return true;
        }

        return false;
    }


    /// <summary>
    /// A chance query like Induced, with arg_num 0 as the chance and the visual effect played only
    /// on success.
    /// </summary>
    public bool Shudder()
    {
        var effect = config.state_effect;

        if (effect == e_StateEffect.Shudder)
        {
            if (!ConditionCheck())
            {
                return false;
            }


            var success = UnityEngine.Random.Range(0.0f, 1.0f) < config.arg_num[0];
            if (success)
            {
                TryPlayActiveEffect();
            }
            return success;
        }

        return false;
    }

    /// <summary>
    /// Taunt: it reports the caster as the forced target while that caster is alive. A dead or
    /// missing caster makes it inactive but does not remove it.
    /// </summary>
    public bool Sneer(out Character tar)
    {
        tar = null;
        var effect = config.state_effect;
        if (effect == e_StateEffect.Sneer)
        {
            if (!ConditionCheck())
            {
                return false;
            }
            if (caster == null || caster.IsDead)
            {
                return false;
            }

            tar = caster;
            return true;
        }
        return false;
    }

    /// <summary>
    /// On a successful roll against arg_num 0, it returns the first arg_active_skill as the extra
    /// skill to use.
    /// </summary>
    public bool Combo(out c_ActiveSkill skill)
    {
        skill = null;
        var effect = config.state_effect;
        if (effect == e_StateEffect.Combo)
        {
            if (!ConditionCheck())
            {
                return false;
            }

            var success = UnityEngine.Random.Range(0.0f, 1.0f) < config.arg_num[0];
            if (success)
            {
                TryPlayActiveEffect();
                skill = config.arg_active_skill[0];
            }

            return success;
        }
        return false;
    }

    /// <summary>
    /// 当角色开始活动
    /// </summary>
    public void OnChaActive()
    {
        // Resets the per-activation move counter, so moveCount counts only the moves made since
        // the owner last became active.
        moveCount = 0;
    }

    /// <summary>
    /// 角色回合结束
    /// </summary>
    public void OnChaEnd()
    {
        // OneTurn states last until the end of the owner's turn.
        if (config.state_flag.HasFlag(e_StateFlag.OneTurn))
        {
            owner.stateContainer.Remove(this);
        }
    }

    public void OnUseSkill(bool ignoreFirst = false)
    {
        // The first call with ignoreFirst only uses up the skip. A call without ignoreFirst never
        // clears firstUseSkill, so the skip stays available until such a call happens.
        if (ignoreFirst && firstUseSkill)
        {
            firstUseSkill = false;
            return;
        }
        if (config.state_flag.HasFlag(e_StateFlag.RemoveOnSkill))
        {
            owner.stateContainer.Remove(this);
        }
    }

    public bool ForbidGcd()
    {
        var effect = config.state_effect;
        if (effect == e_StateEffect.ForbidGcd)
        {
            if (!ConditionCheck())
            {
                return false;
            }
            // Rolls against arg_num 0 with no visual effect. It returns false when the conditions
            // fail.
            return UnityEngine.Random.Range(0.0f, 1.0f) < config.arg_num[0];
        }
        return false;
    }

    public bool PriorityBack()
    {
        var effect = config.state_effect;
        if (effect == e_StateEffect.PriorityBack)
        {
            if (!ConditionCheck())
            {
                return false;
            }
            // A chance query against arg_num 0. The visual effect plays only when it succeeds.
            var success = UnityEngine.Random.Range(0.0f, 1.0f) < config.arg_num[0];
            if (success)
            {
                TryPlayActiveEffect();
            }
            return success;
        }
        return false;
    }

    /// <summary>
    /// 杀死一个角色
    /// </summary>
    /// <param name="tar">被杀死的角色</param>
    public void OnKill(Character tar)
    {
        var effect = config.state_effect;

        if (effect == e_StateEffect.OnTargetDeadProperty)
        {
            if (!ConditionCheck())
            {
                return;
            }
            // Executes every arg_rpn when the owner kills someone. The killed character is not
            // bound into the expressions.
            foreach (var v in config.arg_rpn)
            {
                var rpn = new RPN(v.ToArray());
                RpnBand(rpn);
                rpn.Execute(caster, owner);
            }

            TryPlayActiveEffect();
        }
    }

    /// <summary>
    /// The Energy effect stores one multiplier per resource: arg_rpn 0 for AP, 1 for MP, 2 for PP
    /// and HP. The forecast pipes apply them without counting uses or playing effects.
    /// </summary>
    public int ForecastMpCostPipe(int cost)
    {
        var effect = config.state_effect;
        if (effect == e_StateEffect.Energy)
        {
            if (!ConditionCheck())
            {
                return cost;
            }

            var rpn = new RPN(config.arg_rpn[1].ToArray());
            RpnBand(rpn);

            // Truncation applies: cost 10 with multiplier 0.55 forecasts 5.
            return (int)(cost * rpn.ExecuteForecast(caster, owner));
        }

        return cost;
    }

    /// <summary>
    /// mp行动消耗过程
    /// </summary>
    /// <param name="cost">消耗值</param>
    /// <returns>改变后的消耗值</returns>
    public int MpCostPipe(int cost)
    {
        var effect = config.state_effect;
        if (effect == e_StateEffect.Energy)
        {
            if (!ConditionCheck())
            {
                return cost;
            }

            // Zero or negative costs pass through unchanged and do not count as a use.
            if (cost > 0)
            {
                TryPlayActiveEffect();

                if (config.arg_num != null)
                {
                    // The post-increment compares the old count. With arg_num 0 of 2, the first
                    // and second paid costs keep the state, and the third removes it, yet that
                    // third cost is still scaled. The counter is shared by the AP, MP, PP and HP
                    // pipes.
                    if (costChangeExecuteCount++ >= config.arg_num[0])
                    {
                        owner.stateContainer.Remove(this);
                    }
                }

                var rpn = new RPN(config.arg_rpn[1].ToArray());
                RpnBand(rpn);

                // The multiplier is applied and the result truncated. For example, cost 7 with 0.5
                // gives 3.
                return (int)(cost * rpn.Execute(caster, owner));
            }
        }

        return cost;
    }

    public int ForecastApCostPipe(int cost)
    {
        var effect = config.state_effect;
        if (effect == e_StateEffect.Energy)
        {
            if (!ConditionCheck())
            {
                return cost;
            }

            var rpn = new RPN(config.arg_rpn[0].ToArray());
            RpnBand(rpn);

            return (int)(cost * rpn.ExecuteForecast(caster, owner));
        }

        return cost;
    }

    public int ForecastPpCostPipe(int cost)
    {
        var effect = config.state_effect;
        if (effect == e_StateEffect.Energy)
        {
            if (!ConditionCheck())
            {
                return cost;
            }

            var rpn = new RPN(config.arg_rpn[2].ToArray());
            RpnBand(rpn);

            return (int)(cost * rpn.ExecuteForecast(caster, owner));
        }

        return cost;
    }

    public int ForecastHpCostPipe(int cost)
    {
        var effect = config.state_effect;
        if (effect == e_StateEffect.Energy)
        {
            if (!ConditionCheck())
            {
                return cost;
            }

            var rpn = new RPN(config.arg_rpn[2].ToArray());
            RpnBand(rpn);

            return (int)(cost * rpn.ExecuteForecast(caster, owner));
        }

        return cost;
    }

    /// <summary>
    /// ap行动消耗插管
    /// </summary>
    /// <param name="cost">消耗值</param>
    /// <returns>改变后的消耗值</returns>
    public int ApCostPipe(int cost)
    {
        var effect = config.state_effect;
        if (effect == e_StateEffect.Energy)
        {
            if (!ConditionCheck())
            {
                return cost;
            }

            // Like MpCostPipe, but with the arg_rpn 0 multiplier. Every positive AP cost plays the
            // visual effect and counts toward the shared use limit.
            if (cost > 0)
            {
                TryPlayActiveEffect();
                if (config.arg_num != null)
                {
                    if (costChangeExecuteCount++ >= config.arg_num[0])
                    {
                        owner.stateContainer.Remove(this);
                    }
                }
                var rpn = new RPN(config.arg_rpn[0].ToArray());
                RpnBand(rpn);

                return (int)(cost * rpn.Execute(caster, owner));
            }
        }

        return cost;
    }

    /// <summary>
    /// pp行动消耗插管
    /// </summary>
    /// <param name="cost">消耗值</param>
    /// <returns>改变后的消耗值</returns>
    public int PpCostPipe(int cost)
    {
        var effect = config.state_effect;
        if (effect == e_StateEffect.Energy)
        {
            if (!ConditionCheck())
            {
                return cost;
            }

            // Uses the arg_rpn 2 multiplier and the same shared use counter as the other cost
            // pipes.
            if (cost > 0)
            {
                TryPlayActiveEffect();
                if (config.arg_num != null)
                {
                    if (costChangeExecuteCount++ >= config.arg_num[0])
                    {
                        owner.stateContainer.Remove(this);
                    }
                }
                var rpn = new RPN(config.arg_rpn[2].ToArray());
                RpnBand(rpn);

                return (int)(cost * rpn.Execute(caster, owner));
            }
        }

        return cost;
    }

    /// <summary>
    /// hp行动消耗插管
    /// </summary>
    /// <param name="cost">消耗值</param>
    /// <returns>改变后的消耗值</returns>
    public int HpCostPipe(int cost)
    {
        var effect = config.state_effect;
        if (effect == e_StateEffect.Energy)
        {
            if (!ConditionCheck())
            {
                return cost;
            }

            // HP costs use the same arg_rpn 2 multiplier as PP costs and count toward the same use
            // limit.
            if (cost > 0)
            {
                TryPlayActiveEffect();
                if (config.arg_num != null)
                {
                    if (costChangeExecuteCount++ >= config.arg_num[0])
                    {
                        owner.stateContainer.Remove(this);
                    }
                }
                var rpn = new RPN(config.arg_rpn[2].ToArray());
                RpnBand(rpn);

                return (int)(cost * rpn.Execute(caster, owner));
            }
        }

        return cost;
    }

    /// <summary>
    /// 编队人数增加
    /// </summary>
    public int CarryAdd()
    {
        // Adds arg_num 0, truncated, to the formation size while the conditions hold, and 0
        // otherwise. Callers can therefore add up the results over all states.
        var effect = config.state_effect;
        if (effect == e_StateEffect.CarryAdd)
        {
            if (!ConditionCheck())
            {
                return 0;
            }

            return (int)config.arg_num[0];
        }

        return 0;
    }

    /// <summary>
    /// active_effect 0, if present, plays on the owner, and active_effect 1 plays on the caster,
    /// each only while that character is alive. Every instance is destroyed after 1.5 seconds.
    /// </summary>
    private void TryPlayActiveEffect()
    {
        if (config.active_effect == null)
        {
            return;
        }
        if (config.active_effect.Count > 0 && !owner.IsDead)
        {
            var effect = SuperResource.GetInstance(config.active_effect[0]);
            SuperTool.SetParentReset(effect.transform, owner.Unit.transform);
            SuperTimer.SetTimer(() =>
            {
                // The null check matters because the instance may already be gone when the timer
                // fires, for example if its parent unit was destroyed.
                if (effect != null)
                {
                    MonoBehaviour.Destroy(effect);
                }
            }, 1.5f);
        }
        if (config.active_effect.Count > 1 && caster != null && !caster.IsDead)
        {
            var effect = SuperResource.GetInstance(config.active_effect[1]);
            SuperTool.SetParentReset(effect.transform, caster.Unit.transform);
            SuperTimer.SetTimer(() =>
            {
                if (effect != null)
                {
                    MonoBehaviour.Destroy(effect);
                }
            }, 1.5f);
        }
    }

    /// <summary>
    /// 检查 condition_rpn 字段判定，每项是个rpn
    /// </summary>
    private bool ConditionCheck()
    {
        if(config.condition_rpn == null)
        {
            return true;
        }

        foreach (var cr in config.condition_rpn)
        {
            var rpn = new RPN(cr.ToArray());
            RpnBand(rpn);
            if (!rpn.Compare(caster, owner))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Same as ConditionCheck, but the conditions can also read the hit's source (ds), target (dt)
    /// and distance.
    /// </summary>
    private bool ConditionCheck(Damage dmg)
    {
        if (config.condition_rpn == null)
        {
            return true;
        }

        foreach (var cr in config.condition_rpn)
        {
            var rpn = new RPN(cr.ToArray());
            RpnBand(rpn, dmg);
            if (!rpn.Compare(caster, owner))
            {
                return false;
            }
        }

        return true;
    }

    private bool CheckUnitFilter(Damage dmg)
    {
        // A missing filter accepts every target. Otherwise the hit's target must pass the same
        // legitimacy check skills use.
        return config.arg_unit_filter == null || ActiveSkill.CheckTargetFilterLegitimacy(dmg.target, config.arg_unit_filter);
    }

    /// <summary>
    /// Binds this state's names into an expression. Every value is a closure, so it returns the
    /// field at evaluation time, not at binding time. The base binding gives distance as 0.
    /// </summary>
    private void RpnBand(RPN rpn)
    {
        rpn.BandPrefix("state", this.property);
        rpn.BandValue("distance", () => { return 0f; });
        rpn.BandValue("leftRound", () => { return LeftRound; });
        rpn.BandValue("random", () => { return randomNum; });
        rpn.BandValue("absorb", () => { return absorb; });
        rpn.BandValue("dodgeCumulative", () => { return dodgeCumulative; });
        rpn.BandValue("stayCount", () => { return stayCount; });
        rpn.BandValue("therap", () => { return therap; });
        rpn.BandValue("moveCount", () => { return moveCount; });
        rpn.BandValue("enemyNum_1", delegate ()
        {
            // enemyNum_1 counts living characters of other camps on the owner's grid and at
            // distance 1.
            var grids = this.owner.Unit.Blow.GetDistance(new int[] { 0, 1 });
            var enemies = new List<Character>();
            foreach (var sg in grids)
            {
                if (sg.Character != null && !sg.Character.IsDead && sg.Character.CharacterCamp != this.owner.CharacterCamp)
                {
                    enemies.Add(sg.Character);
                }
            }
            return enemies.Count;
        });
    }

    /// <summary>
    /// Adds the hit's source and target under the ds and dt prefixes, and binds distance again,
    /// this time as the grid distance from the owner to the hit's target.
    /// </summary>
    private void RpnBand(RPN rpn, Damage dmg)
    {
        RpnBand(rpn);
        rpn.BandPrefix("ds", dmg.source);
        rpn.BandPrefix("dt", dmg.target);
        rpn.BandValue("distance", () => { return StageGrid.Distance(owner.Unit.Blow, dmg.target.Unit.Blow); });
    }

    /// <summary>
    /// Adds the heal amount as "treat", and binds distance as the grid distance from the owner to
    /// the heal's target.
    /// </summary>
    private void RpnBand(RPN rpn, Treat treat)
    {
        RpnBand(rpn);
        rpn.BandValue("treat", () => { return treat.value; });
        rpn.BandValue("distance", () => { return StageGrid.Distance(owner.Unit.Blow, treat.target.Unit.Blow); });
    }
}
