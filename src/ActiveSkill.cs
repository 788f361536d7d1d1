/*
 * Runs one configured active skill for one character, from its legality checks to the last hit, as
 * a coroutine. The range check (Carry), the grid and camp check (target_select), the cost check,
 * the cooldown and the global cooldown all gate ExecuteAndCheck. Execute then pays costs, starts
 * cooldowns, may let the target strike first, and runs ExecutePart, an optional combo and a
 * single-target counterattack. ExecutePart builds the shared tars list, reshapes it with
 * TargetFix, launches fly and hit effects, and waits on the skillWait counter. Each hit calls
 * OnExplosion; effects queued in delayUntilAllHit run only after every hit has landed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LegendWarProConfigCenter;

/// <summary>
/// Each instance subscribes to messenger events in its constructor, with itself as owner, so
/// Dispose is what removes those listeners and releases its click lock.
/// </summary>
public class ActiveSkill{
    /// <summary>
    /// The per-effect config lists are parallel: skill_effect[i] reads its arguments from
    /// arg_rpn[i], arg_num[i], arg_damage_flag[i], arg_state[i], arg_unit[i], arg_string[i] and
    /// arg_target[i].
    /// </summary>
    public readonly c_ActiveSkill config;
    public readonly Character user;

    /// <summary>
    /// Copies the configured range and passes it through the user's states, giving [minimum,
    /// maximum] grid distance; with carry [1,3], a grid 4 steps away fails
    /// CheckTargetCarryLegitimacy.
    /// </summary>
    public int[] Carry{
        get{
            return user.stateContainer.CarryPipe(config.carry.ToArray());
        }
    }

    /// <summary>
    /// This forecast value feeds the legality checks, but Execute pays through ApCostPipe instead,
    /// so the checked and the paid amounts come from different pipes; the same holds for the MP, PP
    /// and HP costs below.
    /// </summary>
    public int ApCost{
        get{
            if(user.stateContainer != null){
                return user.stateContainer.ForecastApCostPipe(config.ap_cost);
            }else{
                return config.ap_cost;
            }
        }
    }

    public int MpCost{
        get{
            if(user.stateContainer != null){
                return user.stateContainer.ForecastMpCostPipe(config.mp_cost);
            }else{
                return config.mp_cost;
            }
        }
    }

    public int PpCost{
        get{
            if(user.stateContainer != null){
                return user.stateContainer.ForecastPpCostPipe(config.pp_cost);
            }else{
                return config.pp_cost;
            }
        }
    }

    public int HpCost{
        get{
            if(user.stateContainer != null){
                return user.stateContainer.ForecastHpCostPipe(config.hp_cost);
            }else{
                return config.hp_cost;
            }
        }
    }

    /// <summary>
    /// Set to CoolDown on every use and lowered by one on each OnRound message, but only while the
    /// current scene is named "Battle"; the skill is usable only when this is 0 or less.
    /// </summary>
    public int CurrentCd{ get; set; }
    /// <summary>
    /// Set when another skill with has_gcd is used; it blocks normal use but not counterattacks,
    /// because CheckSkillLegitimacy ignores it when isCounter is true.
    /// </summary>
    public bool Gcd{ get; set; }

    public int CoolDown{
        get{
            return config.cool_down;
        }
    }

    /// <summary>
    /// Holds per-use values for RPN expressions bound with the "skill" prefix: Damage is the last
    /// hit dealt and TotleDamage the running sum; both are zeroed at the start of Execute.
    /// </summary>
    public Property property = new Property();

    /// <summary>
    /// Both listeners are registered with this instance as owner, so DisposeWith(this) drops them;
    /// the cancel listener only reacts to messages that carry this same skill.
    /// </summary>
    public ActiveSkill(c_ActiveSkill config, Character user){
        this.config = config;
        this.user = user;

        MessengerBulider b = new MessengerBulider(this);
        b.AddListener<int>(MSG_Rounder.OnRound, (int rd) => {
            if(GameDispatcher.Instance.Current.Name == "Battle"){
                if(CurrentCd > 0){
                    CurrentCd--;
                }
            }
        });
        b.AddListener<ActiveSkill>("MSG_WaitMeleeCancel", (ActiveSkill s) => {
            if(s == this){
                waitMeleeCancel = true;
            }
        });
    }

    bool _isDisposed = false;
    /// <summary>
    /// The _isDisposed flag makes every call after the first do nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing){
        if(!_isDisposed){
            if(disposing){
                MessengerBulider.DisposeWith(this, MessengerMode.DONT_REQUIRE_LISTENER);
            }
            MessengerBulider.DisposeWith(this, MessengerMode.DONT_REQUIRE_LISTENER);
            ClickLimit.UnLock(this, false);
        }
        _isDisposed = true;
    }
    
    public void Dispose(){
        Dispose(true);
        System.GC.SuppressFinalize(this);
    }

    ~ActiveSkill(){
        Dispose(false);
    }

    /// <summary>
    /// A counterattack (isCounter) skips the cost and global cooldown checks, but still needs a
    /// grid in range, a valid target type and a finished cooldown.
    /// </summary>
    public bool CheckSkillLegitimacy(StageGrid gd, bool isCounter = false){
        return CheckTargetCarryLegitimacy(gd) && CheckTargetTypeLegitimacy(gd) && CheckCostLegitimacy(isCounter) && CurrentCd <= 0
            && (isCounter || !Gcd);
    }

    public bool CheckTargetTypeLegitimacy(StageGrid gd){
        return CheckTargetTypeLegitimacy(gd, config.target_select);
    }

    /// <summary>
    /// A visible grid needs the LightGrid flag. A hidden grid needs DarkGrid only for player-camp
    /// users, so other camps may still pick hidden grids. The camp flags need a living character,
    /// which Character.CheckCamp then judges; for example, Enemy on an empty grid returns
    /// false.
    /// </summary>
    public bool CheckTargetTypeLegitimacy(StageGrid gd, e_TargetSelect flag){
        if(flag.HasFlag(e_TargetSelect.NoBlock) && gd.IsBlock){
            return false;
        }
        if((flag&(e_TargetSelect.LightGrid|e_TargetSelect.DarkGrid)) > 0){
            if(gd.Visible){
                if(!flag.HasFlag(e_TargetSelect.LightGrid)){
                    return false;
                }
            }else{
                if(!flag.HasFlag(e_TargetSelect.DarkGrid) && user.CharacterCamp == CharacterCamp.Player){
                    return false;
                }
            }
        }
        CharacterUnit cu = gd.CharacterUnit;
        if(cu != null && flag.HasFlag(e_TargetSelect.NoCharacter)){
            return false;
        }
        if((flag&(e_TargetSelect.Help|e_TargetSelect.Enemy)) > 0){
            if(cu == null || cu.Cha.IsDead){
                return false;
            }
            return Character.CheckCamp(flag, user, cu.Cha);
        }
        return true;
    }

    /// <summary>
    /// The filter tokens are evaluated as an RPN expression against the unit's unitFlag; a grid
    /// with no character always fails, so UnitFilter also drops empty grids.
    /// </summary>
    public static bool CheckTargetFilterLegitimacy(Character cha, List<string> flag){
        if(cha == null){
            return false;
        }
        return SuperTool.RpnCalculate(flag.ToArray(), cha.config.unitFlag);
    }

    /// <summary>
    /// Distance is measured from the user's current grid (Blow), and both range ends are inclusive.
    /// </summary>
    public bool CheckTargetCarryLegitimacy(StageGrid gd){
        int dis = StageGrid.Distance(user.Unit.Blow, gd);
        int[] c = Carry;
        if(dis < c[0] || dis > c[1]){
            return false;
        }
        return true;
    }

    public bool CheckCostLegitimacy(bool isCouner){
        if(isCouner){
            return true;
        }
        return CheckApCost() && CheckMpCost() && CheckPpCost() && CheckHpCost();
    }

    public bool CheckApCost(){
        return user.GetProperty(e_GameProperty.CurrentAp) >= ApCost;
    }

    public bool CheckMpCost(){
        return user.GetProperty(e_GameProperty.CurrentMp) >= MpCost;
    }

    public bool CheckPpCost(){
        return user.GetProperty(e_GameProperty.CurrentPp) >= PpCost;
    }

    public bool CheckHpCost(){
        return user.GetProperty(e_GameProperty.CurrentHp) >= HpCost;
    }

    /// <summary>
    /// Returns the predicted HP change for the target: negative for damage, positive for healing,
    /// and 0 when the target type is invalid. Because the loop overwrites its results, only the
    /// last Damage and the last Treat effect count.
    /// </summary>
    public float ForecastHp(Character tar){
        if(!CheckTargetTypeLegitimacy(tar.Unit.Blow)){
            return 0;
        }
        float rtn = 0;
        Damage dmg = new Damage();
        for(int i = 0; i < config.skill_effect.Count; i++){
            e_SkillEffect se = config.skill_effect[i];
            switch(se){
                case e_SkillEffect.Damage:
                    {
                        RPN rpn = new RPN(config.arg_rpn[i][0].ToArray());
                        Damage d = new Damage(rpn.ExecuteForecast(user, tar), user, tar, config.arg_damage_flag[i]);
                        d.activeSkill = this;
                        d = user.stateContainer.ForecastUnderAttackDamagePipe(d);
                        d = tar.ForecastUnderAttack(d);
                        dmg = d;
                    }
                    break;
                case e_SkillEffect.Treat:
                    {
                        RPN rpn = new RPN(config.arg_rpn[i][0].ToArray());
                        rpn.BandPrefix("skill", property);
                        rtn = rpn.ExecuteForecast(user, tar);
                    }
                    break;
            }
        }
        // Healing offsets damage and the result is clamped at zero before the attacker's pipe
        // runs; for example, 30 damage and 10 healing give 20, returned as -20 if the pipe leaves
        // it unchanged. Damage of 0.01 or less returns the healing alone.
        if(Mathf.Abs(dmg.damage) > 0.01f){
            // 扣除治疗量
            dmg.damage -= rtn;
            if(dmg.damage < 0){
                dmg.damage = 0;
            }
            dmg = user.stateContainer.ForecastAttackDamagePipe(dmg);
            return -dmg.damage;
        }else{
            return rtn;
        }
    }

    /// <summary>
    /// An illegal use ends quietly, with no cost, cooldown or feedback.
    /// </summary>
    public IEnumerator ExecuteAndCheck(StageGrid tar, bool beatBack){
        if(!CheckSkillLegitimacy(tar, beatBack)){
            yield break;
        }
        yield return Execute(tar, beatBack);
    }

    /// <summary>
    /// Counts the parts of ExecutePart still running: each timer, bullet or hit coroutine adds one
    /// and its completion callback takes one away.
    /// </summary>
    int skillWait = 0;

    /// <summary>
    /// Multicast action that collects AddState and PropertyIncAfterDamage work from every hit;
    /// ExecutePart calls it once after all hits, and Execute clears it at the start of each use.
    /// </summary>
    System.Action delayUntilAllHit;

    /// <summary>
    /// Rebuilt by each ExecutePart call and read afterwards by BeatBackCheck, so it always holds
    /// the targets of the latest part on this instance.
    /// </summary>
    List<StageGrid> tars;

    public IEnumerator Execute(StageGrid tar = null, bool beatBack = false){
        if(user.IsDead){
            yield break;
        }
        // A hidden attacker is revealed when it targets a unit that can be controlled.
        if(!user.Unit.Blow.Visible && tar.Character != null && tar.Character.Unit.CanControl){
            user.Unit.Blow.Visible = true;
        }
        property[e_GameProperty.Damage] = 0;
        property[e_GameProperty.TotleDamage] = 0;
        delayUntilAllHit = null;
        // Counterattacks never take the click lock, so only the skill owner's own use blocks input
        // until the matching UnLock.
        if(!beatBack){
            ClickLimit.AddLock(this);
        }
        bool priorityBack = false;
        // An enemy target's states may let it strike first with its normal skill, run as a
        // counter.
        if(!beatBack && tar != null && tar.Character != null && tar.Character.CharacterCamp != user.CharacterCamp){
            priorityBack = tar.Character.stateContainer.PriorityBack();
        }
        // The wait ends when the target's counter coroutine finishes or after 0.5 s, whichever
        // comes first.
        if(priorityBack && tar.Character.NomalSkill.CheckSkillLegitimacy(user.Unit.Blow, true)){
            bool wait = true;
            SuperTimer.CoroutineStart(tar.Character.Counter(user), this, () => {
                wait = false;
            });
            SuperTimer.SetTimer(() => {
                if(wait){
                    wait = false;
                }
            }, 0.5f);
            yield return SuperTimer.WaitUntil((o) => {
                return !wait;
            });
            if(user.IsDead || user.stateContainer.Sleep()){
                ClickLimit.UnLock(this, false);
                yield return OrderManager.Instance.Forecast();
                yield break;
            }
        }
        // Counterattacks pay nothing; normal use pays through the non-forecast pipes.
        if(!beatBack){
            user.ApCost(user.stateContainer.ApCostPipe(config.ap_cost));
            user.MpCost(user.stateContainer.MpCostPipe(config.mp_cost));
            user.PpCost(user.stateContainer.PpCostPipe(config.pp_cost));
            user.HpCost(user.stateContainer.HpCostPipe(config.hp_cost));
        }
        // The cooldown restarts even for a counterattack.
        CurrentCd = CoolDown;
        // Every has_gcd skill that has finished its own cooldown is marked Gcd; skills still
        // cooling down keep only their countdown.
        if(config.has_gcd && !user.stateContainer.ForbidGcd()){
            foreach(ActiveSkill sk in user.ActiveSkills){
                if(sk.config.has_gcd && sk.CurrentCd <= 0){
                    sk.Gcd = true;
                }
            }
        }
        yield return ExecutePart(tar, beatBack);
        // A combo from the user's states runs only against a target that is still alive; a null
        // config means this same skill repeats. It runs on a fresh instance through ExecutePart
        // alone, so it pays no cost, sets no cooldown and triggers no counter.
        if(!beatBack && tar != null && tar.Character != null && !tar.Character.IsDead){
            c_ActiveSkill nsk;
            if(user.stateContainer.Combo(out nsk)){
                if(nsk == null){
                    nsk = config;
                }
                ActiveSkill sk = new ActiveSkill(nsk, user);
                yield return sk.ExecutePart(tar, beatBack);
                sk.Dispose();
            }
        }
        // There is no second counter when the target already struck first, and the one-frame wait
        // lets death states settle before BeatBackCheck reads them.
        if(!beatBack && !priorityBack){
            yield return SuperTimer.WaitFrame(1);
            if(BeatBackCheck()){
                yield return tars[0].Character.Counter(user);
            }
        }
        if(!beatBack){
            ClickLimit.UnLock(this, true);
        }
        // The turn order refreshes first, and OnUseSkill then tells the user's states that a skill was
        // used.
        SuperTimer.CoroutineStart(OrderManager.Instance.Refresh(), this, OnUseSkill);
    }

    /// <summary>
    /// Only a damaging skill that ended with exactly one target can be countered, and only by a
    /// living enemy whose normal skill could reach the user's grid as a counter; an area skill that
    /// hits two grids never provokes one.
    /// </summary>
    bool BeatBackCheck(){
        return !user.IsDead && config.skill_effect.Contains(e_SkillEffect.Damage) && tars.Count == 1
            && tars[0] != null && tars[0].Character != null && !tars[0].Character.IsDead && tars[0].Character.CharacterCamp != user.CharacterCamp
            && tars[0].Character.NomalSkill.CheckSkillLegitimacy(user.Unit.Blow, true);
    }

    IEnumerator ExecutePart(StageGrid tar, bool beatBack){
        tars = tar == null? new List<StageGrid>() : new List<StageGrid>(){tar};
        // A Shudder state cancels the whole part after posting its message; the short wait keeps
        // the pacing when the skill has no visual effect to play.
        if(user.stateContainer.Shudder()){
            MessengerBulider.Post(MSG_StateEffetc.Shudder, user, MessengerMode.DONT_REQUIRE_LISTENER);
            if(string.IsNullOrEmpty(config.effect_fly) && string.IsNullOrEmpty(config.effect_hit)){
                yield return SuperTimer.WaitTime(0.1f);
            }
            yield break;
        }
        if(!string.IsNullOrEmpty(config.effect_use)){
            GameObject eff = SuperResource.GetInstance(config.effect_use);
            SuperTool.SetParentReset(eff.transform, user.Unit.transform);
        }
        // Extra targets are drawn at random from the grids within the raw config range that pass
        // the type check, leaving out the chosen grid. The counter starts at 1 when a grid was
        // chosen, so target_num 3 with 5 candidates adds 2.
        if(config.target_num > 1){
            List<StageGrid> gds = user.Unit.Blow.GetDistance(config.carry.ToArray());
            List<StageGrid> targets = new List<StageGrid>(gds.Count);
            foreach(StageGrid t in gds){
                if(CheckTargetTypeLegitimacy(t) && t != tar){
                    targets.Add(t);
                }
            }
            for(int i = tar == null? 0 : 1; i < config.target_num; i++){
                if(targets.Count <= 0){
                    break;
                }
                tars.Add(SuperTool.RandomPopElement(targets));
            }
        }
        // A maximum range of 0 or less means a self-cast, so the user's own grid is targeted.
        if(config.carry[1] <= 0){
            tars.Add(user.Unit.Blow);
        }
        // TargetFix may replace the whole list, for example with an area around each grid.
        TargetFix(ref tars);
        if(tars.Count <= 0){
            if(string.IsNullOrEmpty(config.effect_fly) && string.IsNullOrEmpty(config.effect_hit)){
                yield return SuperTimer.WaitTime(0.1f);
            }
            yield break;
        }
        skillWait = 0;
        // Melee animation applies to a single target that is adjacent, or when the piped maximum
        // range is at most 1. The user waits until it is next to the target and then plays the
        // swing; every other case just holds for 0.3 s.
        if(config.anima_melee && tars.Count == 1){
            if(StageGrid.Distance(tars[0].CharacterUnit.Blow, user.Unit.Blow) <= 1 || Carry[1] <= 1){
                skillWait++;
                waitMeleeCancel = false;
                SuperTimer.CoroutineStart(WaitDisMelee(tars[0]), this, () => {
                    skillWait--;
                });
            }else{
                skillWait++;
                SuperTimer.SetTimer(() => {
                    skillWait--;
                }, 0.3f);
            }
        }else{
            skillWait++;
            SuperTimer.SetTimer(() => {
                skillWait--;
            }, 0.3f);
        }
        // Each bullet starts its hit coroutine only when it arrives, and a 0.1 s gap staggers the
        // launches; without a fly effect, all hits start at once.
        if(!string.IsNullOrEmpty(config.effect_fly)){
            foreach(StageGrid t in tars){
                skillWait++;
                GameObject fly = SuperResource.GetInstance(config.effect_fly);
                SuperTool.SetParentReset(fly.transform, user.Unit.transform);
                fly.GetComponent<IBullet>().Init(t.transform, () => {
                    SuperTimer.CoroutineStart(OnFlyGetTarget(t, beatBack), this, () => {
                        skillWait--;
                    });
                });
                if(tars.Count > 0){
                    yield return SuperTimer.WaitTime(0.1f);
                }
            }
        }else{
            foreach(StageGrid t in tars){
                skillWait++;
                SuperTimer.CoroutineStart(OnFlyGetTarget(t, beatBack), this, () => {
                    skillWait--;
                });
            }
        }
        // Waiting also ends if the user dies, or if a character-targeting skill finds no character
        // left on any target grid, so the skill cannot hang on units that disappear mid-animation.
        yield return SuperTimer.WaitUntil((_) => {
            return user.IsDead
                || ((config.target_select & (e_TargetSelect.Help | e_TargetSelect.Enemy)) > 0 && !tars.Exists((t) => {
                    return t.Character != null;
                }))
                || skillWait <= 0;
        });
        // Deferred effects run here, so by now Damage and TotleDamage hold the results of every
        // hit.
        if(delayUntilAllHit != null){
            delayUntilAllHit();
        }
        if(string.IsNullOrEmpty(config.effect_fly) && string.IsNullOrEmpty(config.effect_hit)){
            yield return SuperTimer.WaitTime(0.1f);
        }
    }

    void OnUseSkill(){
        user.stateContainer.OnUseSkill(true);
    }

    /// <summary>
    /// Set by the constructor listener when Transfer posts MSG_WaitMeleeCancel 0.5 s after a
    /// teleport, so WaitDisMelee stops waiting for an adjacency that may never come.
    /// </summary>
    bool waitMeleeCancel;
    IEnumerator WaitDisMelee(StageGrid sg){
        yield return SuperTimer.WaitUntil((_) => {
            return StageGrid.Distance(sg, user.Unit.Blow) == 1 || waitMeleeCancel;
        });
        if(waitMeleeCancel){
            yield break;
        }
        yield return user.Unit.PlayMelee(StageGrid.Direction(user.Unit.Blow, sg));
    }

    /// <summary>
    /// A hit effect plays only on a visible grid, and the skill effects wait for the Explosion
    /// message from that very object; hidden grids take effect at once.
    /// </summary>
    IEnumerator OnFlyGetTarget(StageGrid tar, bool beatBack){
        if(!string.IsNullOrEmpty(config.effect_hit) && tar.Visible){
            GameObject effect = SuperResource.GetInstance(config.effect_hit);
            SuperTool.SetParentReset(effect.transform, tar.transform);
            yield return SuperTimer.WaitMsg(MSG_Animate.Explosion, (o) => {
                return (GameObject)o == effect;
            });
        }
        OnExplosion(tar, beatBack);
    }

    /// <summary>
    /// Applies each configured effect in order to one hit grid, and reveals that grid first when
    /// the user can be controlled.
    /// </summary>
    public void OnExplosion(StageGrid sg, bool beatBack){
        if(!sg.Visible && user.Unit.CanControl){
            sg.Visible = true;
        }
        Character tar = sg.Character;
        user.stateContainer.OnHit(tar, this);
        for(int i = 0; i < config.skill_effect.Count; i++){
            e_SkillEffect se = config.skill_effect[i];
            switch(se){
                case e_SkillEffect.Damage:
                    {
                        // The continue skips only this effect for a missing or dead target; the
                        // later effects still run.
                        if(tar == null || tar.IsDead){
                            continue;
                        }
                        RPN rpn = new RPN(config.arg_rpn[i][0].ToArray());
                        Damage dmg = new Damage(rpn.Execute(user, tar), user, tar, config.arg_damage_flag[i]);
                        dmg.activeSkill = this;
                        dmg.hateRate = config.arg_num[i][0];
                        dmg.beatBack = beatBack;
                        // Damage goes through dodge, then luck, then the attacker's pipe, then the
                        // target's UnderAttack. The amount the target returns is what gets
                        // recorded into property.
                        if(DodgeTest(tar, ref dmg)){
                            return;
                        }
                        LuckTest(tar, ref dmg);
                        dmg = user.stateContainer.AttackDamagePipe(dmg);
                        float damage =  tar.UnderAttack(dmg).damage;
                        property[e_GameProperty.Damage] = damage;
                        property[e_GameProperty.TotleDamage] += damage;
                        if(tar.IsDead){
                            user.stateContainer.OnKill(tar);
                            user.PassiveSkills.ForEach(p => {
                                p.OnKill(tar);
                            });
                        }
                        user.PassiveSkills.ForEach((p) => {p.OnAttack(dmg);});
                    }
                    break;
                case e_SkillEffect.AddState:
                    {
                        // The loop variable is copied because the deferred delegate runs after the
                        // loop ends and would otherwise read the wrong index.
                        int index = i;
                        System.Action action = delegate {
                            if(tar == null || tar.IsDead){
                                return;
                            }
                            // arg_num gives the chance from 0 to 1, so 0.3 means 30%. The new
                            // state copies property Damage as it stands when the deferred action
                            // runs, which is the last hit across all targets.
                            if(UnityEngine.Random.Range(0f, 1f) < config.arg_num[index][0]){
                                foreach(c_State c in config.arg_state[index]){
                                    State s = new State(c, user);
                                    s.property[e_GameProperty.Damage] = property[e_GameProperty.Damage];
                                    // AddState returns null when the state is refused; its RPN
                                    // follow-ups run only for a state that was added, bound to
                                    // both the skill and the state properties.
                                    if(tar.stateContainer.AddState(s) == null){
                                        Tip.Instance.Tips("临时提示：状态免疫");
                                    }else if(config.arg_rpn != null && config.arg_rpn.Count > index && config.arg_rpn[index] != null){
                                        foreach (List<string> rpns in config.arg_rpn[index]){
                                            RPN rpn = new RPN(rpns.ToArray());
                                            rpn.BandPrefix("skill", property);
                                            rpn.BandPrefix("state", s.property);
                                            rpn.Execute(user, tar);
                                        }
                                    }
                                }
                            }
                        };
                        if(delayUntilAllHit == null){
                            delayUntilAllHit = action;
                        }else{
                            delayUntilAllHit += action;
                        }
                    }
                    break;
                case e_SkillEffect.Summon:
                    // Each summoned unit joins the user's camp at the user's level, is placed on
                    // the hit grid, and has its AI woken at once.
                    for(int j = 0; j < config.arg_unit[i].Count; j++){
                        c_EnemyUnit unitConfig = config.arg_unit[i][j];
                        CharacterUnit summoned = new Character(unitConfig, user.CharacterCamp, (int)user.GetProperty(e_GameProperty.Level), true).CreateUnit(false);
                        Stage.Instance.SetOnto(sg, summoned);
                        summoned.ai.Awake = true;
                    }
                    break;
                case e_SkillEffect.Property:
                    {
                        // Unlike PropertyIncAfterDamage, these expressions run immediately on each
                        // hit, before later grids are hit.
                        if(UnityEngine.Random.Range(0f, 1f) < config.arg_num[i][0]){
                            for(int j = 0; j < config.arg_rpn[i].Count; j++){
                                RPN rpn = new RPN(config.arg_rpn[i][j].ToArray());
                                rpn.BandPrefix("skill", property);
                                rpn.Execute(user, tar);
                            }
                        }
                    }
                    break;
                case e_SkillEffect.PropertyIncAfterDamage:
                    {
                        int index = i;
                        // Queued once per hit grid and skipped if the user has died by the time
                        // the deferred actions run.
                        System.Action action = delegate {
                            if(user.IsDead){
                                return;
                            }
                            if(UnityEngine.Random.Range(0f, 1f) < config.arg_num[index][0]){
                                for(int j = 0; j < config.arg_rpn[index].Count; j++){
                                    RPN rpn = new RPN(config.arg_rpn[index][j].ToArray());
                                    rpn.BandPrefix("skill", property);
                                    rpn.Execute(user, tar);
                                }
                            }
                        };
                        if(delayUntilAllHit == null){
                            delayUntilAllHit = action;
                        }else{
                            delayUntilAllHit += action;
                        }
                        break;
                    }
                case e_SkillEffect.Treat:
                    {
                        if(tar == null || tar.IsDead){
                            continue;
                        }
                        // The "skill" binding lets the heal amount use the damage already recorded
                        // by earlier effects in this use.
                        RPN rpn = new RPN(config.arg_rpn[i][0].ToArray());
                        rpn.BandPrefix("skill", property);
                        Treat treat = new Treat(rpn.Execute(user, tar), user, tar);
                        treat.bindSkill = this;
                        tar.Treat(treat);
                    }
                    break;
                case e_SkillEffect.Suck:
                    {
                        RPN rpn = new RPN(config.arg_rpn[i][0].ToArray());
                        rpn.BandPrefix("skill", property);
                        // The RPN result is written as the user's current HP, so the expression
                        // must produce the full new value, not an amount to add.
                        user.SetProperty(e_GameProperty.CurrentHp, rpn.Execute(user, tar));
                        if(config.arg_string != null && config.arg_string.Count > i){
                            SuperTool.SetParentReset(SuperResource.GetInstance(config.arg_string[i][0]).transform, user.Unit.transform);
                        }
                    }
                    break;
                case e_SkillEffect.Puri:
                    {
                        Character cha = tar;
                        if(cha == null){
                            continue;
                        }
                        // Removes up to the configured number of states from the target; BuffSteal
                        // calls the same method with true and gives the returned states to the
                        // user.
                        cha.stateContainer.Disperse(false, (int)config.arg_num[i][0]);
                    }
                    break;
                case e_SkillEffect.BuffSteal:
                    if(tar == null){
                        continue;
                    }
                    foreach(State s in tar.stateContainer.Disperse(true, (int)config.arg_num[i][0])){
                        user.stateContainer.AddState(s);
                    }
                    break;
                case e_SkillEffect.Transfer:
                    {
                        // Moves the user to the grid that FindNear returns for the hit grid, then
                        // cancels any pending melee wait half a second later.
                        user.Unit.Blow = Stage.Instance.FindNear(sg, user.Unit.Blow);
                        SuperTimer.SetTimer(() => {
                            MessengerBulider.Post("MSG_WaitMeleeCancel", this, MessengerMode.DONT_REQUIRE_LISTENER);
                        }, 0.5f);
                    }
                    break;
                case e_SkillEffect.StateOnGrid:
                    {
                        string eff = null;
                        if(config.arg_string != null && config.arg_string.Count > i){
                            eff = config.arg_string[i][0];
                        }
                        // Puts a lasting state on the hit grid, built from the listed states,
                        // arg_num as an integer, an optional effect name and the target flags for
                        // that effect.
                        StateOnGrid state = new StateOnGrid(config.arg_state[i], user, (int)config.arg_num[i][0], eff, config.arg_target[i]);
                        sg.AddState(state);
                    }
                    break;
                case e_SkillEffect.ResetGcd:
                    tar?.GcdReset();
                    break;
            }
        }
    }

    /// <summary>
    /// The dodge check may change dmg through ref; on a miss, a Miss marker shows above the target
    /// for 1.5 s.
    /// </summary>
    bool DodgeTest(Character tar, ref Damage dmg){
        bool miss = tar.stateContainer.IsDodge(ref dmg);
        if(miss){
            GameObject missGo = SuperResource.GetInstance("Miss");
            SuperTool.SetParentReset(missGo.transform, tar.Unit.transform);
            SuperTimer.SetTimer(() => {
                if(missGo != null){
                    GameObject.Destroy(missGo);
                }
            }, 1.5f);
        }
        return miss;
    }

    /// <returns> -1为毁运， 0未发生， 1转运 </returns>
    int LuckTest(Character tar, ref Damage dmg){
        // Each point of Lucky adds a 5% chance: Lucky 4 gives 20% to multiply damage by the world
        // CriticalDamage, and Lucky 20 or more always does. Lucky -2 gives 10% to multiply it by
        // DoomDamage.
        if(user.GetProperty(e_GameProperty.Lucky) > 0){
            if(UnityEngine.Random.Range(0f, 1f) < user.GetProperty(e_GameProperty.Lucky) * 0.05f){
                dmg.lucky = 1;
                dmg.damage *= Property.worldPropertys[e_GameProperty.CriticalDamage];
                GameObject effect = SuperResource.GetInstance("Lucky");
                SuperTool.SetParentReset(effect.transform, user.Unit.transform);
                SuperTimer.SetTimer(() => {
                    GameObject.Destroy(effect);
                }, 0.5f);
                return 1;
            }
        }else if(user.GetProperty(e_GameProperty.Lucky) < 0
            && UnityEngine.Random.Range(0f, 1f) < -user.GetProperty(e_GameProperty.Lucky) * 0.05f){
            dmg.lucky = -1;
            dmg.damage *= Property.worldPropertys[e_GameProperty.DoomDamage];
            GameObject effect = SuperResource.GetInstance("Doom");
            SuperTool.SetParentReset(effect.transform, user.Unit.transform);
            SuperTimer.SetTimer(() => {
                GameObject.Destroy(effect);
            }, 0.5f);
            return -1;
        }
        return 0;
    }

    /// <summary>
    /// Effects reshape the list in config order, so each one works on the result of the one before;
    /// StateOnGrid and BuffSteal leave it unchanged.
    /// </summary>
    public void TargetFix(ref List<StageGrid> tar){
        for(int i = 0; i < config.skill_effect.Count; i++){
            e_SkillEffect se = config.skill_effect[i];
            switch(se){
                case e_SkillEffect.StateOnGrid:
                    break;
                case e_SkillEffect.BuffSteal:
                    break;
                case e_SkillEffect.UnitFilter:
                    {
                        for(int j = 0; j < tar.Count; j++){
                            if(!CheckTargetFilterLegitimacy(tar[j].Character, config.arg_unit_filter[i])){
                                // Decrementing j after RemoveAt keeps the next grid from being
                                // skipped.
                                tar.RemoveAt(j--);
                            }
                        }
                    }
                    break;
                case e_SkillEffect.SelfDestruct:
                    {
                        List<StageGrid> gs = new List<StageGrid>();
                        // SelfDestruct throws away the chosen targets and uses every valid grid
                        // within arg_num steps of the user, including the user's own grid.
                        foreach(StageGrid g in user.Unit.Blow.GetDistance(0, (int)config.arg_num[i][0])){
                            if(CheckTargetTypeLegitimacy(g, config.arg_target[i])){
                                if(!gs.Contains(g)){
                                    gs.Add(g);
                                }
                            }
                        }
                        tar = gs;
                    }
                    break;
                case e_SkillEffect.Diffus:
                    {
                        List<StageGrid> gds = new List<StageGrid>();
                        foreach(StageGrid tg in tar){
                            // Diffus grows each target by GetRange, while Diffus2 uses GetDistance
                            // from 0; both skip duplicates and keep only grids that pass
                            // arg_target.
                            foreach(StageGrid g in tg.GetRange((int)config.arg_num[i][0])){
                                if(!gds.Contains(g)){
                                    if(CheckTargetTypeLegitimacy(g, config.arg_target[i])){
                                        gds.Add(g);
                                    }
                                }
                            }
                        }
                        tar = gds;
                    }
                    break;
                case e_SkillEffect.Diffus2:
                    {
                        List<StageGrid> gds = new List<StageGrid>();
                        foreach(StageGrid tg in tar){
                            foreach(StageGrid g in tg.GetDistance(0, (int)config.arg_num[i][0])){
                                if(!gds.Contains(g)){
                                    if(CheckTargetTypeLegitimacy(g, config.arg_target[i])){
                                        gds.Add(g);
                                    }
                                }
                            }
                        }
                        tar = gds;
                    }
                    break;
                case e_SkillEffect.Disorganize:
                    {
                        List<StageGrid> gds = new List<StageGrid>();
                        // Replaces the list with up to target_num random picks from it, and stops
                        // as soon as the list is empty.
                        for(int j = 0; j < config.target_num; j++){
                            if(tar.Count <= 0){
                                break;
                            }
                            gds.Add(SuperTool.RandomElement(tar));
                        }
                        tar = gds;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// The config key names the skill wherever it is printed.
    /// </summary>
    public override string ToString(){
        return config.key;
    }
}
