//随机事件
// SuperConfigCrater 生成 
using SuperConfig;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace LegendWarProConfigCenter
{

    /// <summary>
    /// Event entry with trigger settings (count, turn range, earlier event, position circles) plus
    /// the arguments of one action, which Execute carries out against the units in
    /// CharacterUnit.units.
    /// </summary>
    [Serializable]
    public sealed class c_Event : ConfigDataBase<c_Event>
    {
        private c_Event(int id, string key) : base(id, key)
        {
            Init(this);
        }

        /// <summary>
		///事件触发条件
		/// </summary>
		[Assignment]
        public int trigger_count { get; private set; }
        /// <summary>
		///新增的触发条件
		///回合限制 起始值，终止值
		/// </summary>
		[Assignment]
        public List<int> turn_limit { get; private set; }

        /// <summary>
		///前置事件(触发条件)
		/// </summary>
		[Assignment]
        public c_Event pre_event { get; private set; }

        /// <summary>
		///优先级
		/// </summary>
		[Assignment]
        public int priority { get; private set; }

        /// <summary>
		///事件类型
		/// </summary>
		[Assignment]
        public e_TriggerType trigger_type { get; private set; }

        /// <summary>
		///参数：数量/范围
		/// </summary>
		[Assignment]
        public List<float> arg_num { get; private set; }

        /// <summary>
		///参数：坐标
		/// </summary>
		[Assignment]
        public List<List<int>> arg_pos { get; private set; }

        /// <summary>
		///参数：文本
		/// </summary>
		[Assignment]
        public List<string> arg_str { get; private set; }

        /// <summary>
		///参数：布尔值
		/// </summary>
		[Assignment]
        public List<bool> arg_bool { get; private set; }

        /// <summary>
		///参数：ID角色
		/// </summary>
		[Assignment]
        public List<c_PlayerUnit> arg_player { get; private set; }

        /// <summary>
		///参数：ID怪物
		/// </summary>
		[Assignment]
        public List<c_EnemyUnit> arg_enemy { get; private set; }

        /// <summary>
		///事件类型
		/// </summary>
		[Assignment]
        public e_EventType event_type { get; private set; }

           //以下为执行事件相关

        /// <summary>
		///增援组
		/// </summary>
		[Assignment]
        public c_EnemyGroup arg_group2 { get; private set; }

        /// <summary>
		///增援AI
		/// </summary>
		[Assignment]
        public List<c_Ai> arg_ai2 { get; private set; }

        /// <summary>
		///敌人等级，仇恨值
		/// </summary>
		[Assignment]
        public List<float> arg_num2 { get; private set; }

        /// <summary>
		///召唤点坐标
		/// </summary>
		[Assignment]
        public List<List<int>> arg_pos2 { get; private set; }

        /// <summary>
		///随机召唤点
		/// </summary>
		[Assignment]
        public bool arg_bool2 { get; private set; }

        /// <summary>
		///对话角色
		/// </summary>
		[Assignment]
        public List<c_PlayerUnit> arg_player2 { get; private set; }

        /// <summary>
		///对话怪物
		/// </summary>
		[Assignment]
        public List<c_EnemyUnit> arg_enemy2 { get; private set; }

        /// <summary>
		///对话状态
		/// </summary>
		[Assignment]
        public List<c_State> arg_state2 { get; private set; }

        /// <summary>
		///对话
		/// </summary>
		[Assignment]
        public c_Dialogue arg_dialogue2 { get; private set; }

        /// <summary>
		///添加事件
		/// </summary>
		[Assignment]
        public List<c_Event> arg_event2 { get; private set; }

        /// <summary>
		///文本
		/// </summary>
		[Assignment]
        public List<string> arg_string2 { get; private set; }

        /// <summary>
		///Message
		/// </summary>
		[Assignment]
        public c_Language arg_lag2 { get; private set; }

        /// <summary>
        /// Points built from arg_pos by OnLoad; index i lines up with arg_num[i], the radius
        /// PositionCheck uses for that point.
        /// </summary>
        private readonly List<XY<int, int>> arg_position = new List<XY<int, int>>();

        /// <summary>
        /// Raises trigger_count to 1 when it is zero or negative, and turns each arg_pos entry into
        /// a point from its first two ints; PositionCheck sees an empty list until this has run.
        /// </summary>
        public override void OnLoad()
        {
            if (trigger_count <= 0)
                trigger_count = 1;

            if (arg_pos != null)
                foreach (var pos in arg_pos)
                    arg_position.Add(new XY<int, int>(pos[0], pos[1]));
        }

        /// <summary>
        /// Returns true when pos lies within at least one configured circle, checking points in
        /// order and stopping at the first hit; with no points it returns false, and arg_num needs
        /// at least as many entries as arg_position.
        /// </summary>
        public bool PositionCheck(XY<int, int> pos)
        {
            for (int i = 0; i < arg_position.Count; ++i)
            {
                var p = arg_position[i];
                // Euclidean distance through a 0.5 power: pos (3,4) against point (0,0) gives 5,
                // which passes a radius of 5 because the test is inclusive.
                if (Mathf.Pow(Mathf.Pow(pos.x - p.x, 2) + Mathf.Pow(pos.y - p.y, 2), 0.5f) <= arg_num[i])
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Runs this event's action chosen by event_type; trigger is used only by Escape, and a
        /// type with no case here does nothing.
        /// </summary>
        public void Execute(CharacterUnit trigger)
        {
            switch (event_type)
            {
                // Reinforce and Dialogue run as coroutines, so Execute returns before they finish.
                case e_EventType.Reinforce:
                    {
                        Debug.Log("触发增援");
                        SuperTimer.CoroutineStart(Reinforce());
                        break;
                    }
                case e_EventType.Win:
                    {
                        Debug.Log("胜利");
                        Win();
                        break;
                    }
                case e_EventType.Lose:
                    {
                        Debug.Log("失败");
                        Lost();
                        break;
                    }
                case e_EventType.Dialogue:
                    {
                        Debug.Log("触发对话");
                        SuperTimer.CoroutineStart(Dialogue());
                        break;
                    }
                case e_EventType.AddStateToHelp:
                    {
                        Debug.Log("AddStateToHelp");
                        AddStateToHelp();
                        break;
                    }
                case e_EventType.AddStateToEnemy:
                    {
                        Debug.Log("AddStateToEnemy");
                        AddStateToEnemy();
                        break;
                    }
                case e_EventType.AddStateToCharacter:
                    {
                        Debug.Log("AddStateToCharacter");
                        AddStateToCharacter();
                        break;
                    }
                case e_EventType.HateInjection:
                    {
                        Debug.Log("HateInjection");
                        HateInjection();
                        break;
                    }
                case e_EventType.AiChange:
                    {
                        Debug.Log("AiChange");
                        AiChange();
                        break;
                    }
                case e_EventType.Departure:
                    {
                        Debug.Log("Departure");
                        Departure();
                        break;
                    }
                case e_EventType.AddEvent:
                    {
                        Debug.Log("AddEvent");
                        EventManager.Instance.AddEvent(arg_event2);
                        break;
                    }
                case e_EventType.Escape:
                    {
                        Debug.Log("Escape");
                        // Escape removes only the unit that triggered the event, through the same
                        // Stage.Departure that Departure uses for its list.
                        SuperTimer.CoroutineStart(Stage.Instance.Departure(new List<CharacterUnit>() { trigger }));
                        break;
                    }
            }
        }

        //标记是否正在增援中
        private bool reinforce = false;

        /// <summary>
        /// Shows the settlement as a win and pauses Ai; if a settlement is already showing it
        /// returns at once, so a later Win or Lost cannot replace the first result.
        /// </summary>
        public void Win()
        {
            if (Settlement.Instance.IsShow)
                return;

            Ai.Pause = true;
            Settlement.Instance.Show(true);
        }

        /// <summary>
        /// Same steps as Win, but shows the settlement as a loss.
        /// </summary>
        public void Lost()
        {
            if (Settlement.Instance.IsShow)
                return;

            Ai.Pause = true;
            Settlement.Instance.Show(false);
        }

        /// <summary>
        /// Summons each inner list of arg_group2.units as one batch at a spawn point from arg_pos2,
        /// with orders paused for the whole run.
        /// </summary>
        public IEnumerator Reinforce()
        {
            OrderManager.Instance.Pause = true;

            // The reinforce flag belongs to this event instance, so a second run of the same event
            // waits here until the first finishes; other events are not held back.
            yield return SuperTimer.WaitUntil(_ => !reinforce);

            reinforce = true;
            // The battle state supplies enemyLv, the base level that each unit's lv_fix offset is
            // added to.
            GameStateBattle bt = GameDispatcher.Instance.GetGameStateInstance("Battle") as GameStateBattle;

            List<Vector2> pList = new List<Vector2>();

            foreach (var pl in arg_pos2)
                pList.Add(new Vector2(pl[0], pl[1]));

            List<int> indexList = new List<int>();

            for (int l = 0; l < arg_group2.units.Count; ++l)
            {
                var list = new Queue<Onto>();

                var group = arg_group2.units[l];
                for (int i = 0; i < group.Count; ++i)
                {
                    int lv = 0;

                    // Without lv_fix every unit uses the battle level as is; with it, lv_fix[l][i]
                    // must exist for every unit in units[l].
                    if (arg_group2.lv_fix != null)
                        lv = arg_group2.lv_fix[l][i];

                    // Example: enemyLv 5 and lv_fix[l][i] 2 create the unit at level 7.
                    list.Enqueue(new Character(group[i], CharacterCamp.Enemy, bt.enemyLv + lv, false).CreateUnit(false));
                }

                if (arg_bool2)
                {
                    // indexList is refilled with every spawn index whenever it is empty, and
                    // RandomPopElement takes the index from it.
                    if (indexList.Count <= 0)
                        for (int i = 0; i < arg_pos2.Count; ++i)
                            indexList.Add(i);

                    yield return Stage.Instance.Summon(list, pList[SuperTool.RandomPopElement(indexList)]);
                }
                else
                {
                    // Batches cycle through spawn points in order: with 3 points, the batch at l =
                    // 4 uses point 1.
                    yield return Stage.Instance.Summon(list, pList[l % pList.Count]);
                }
            }
            // The flag is cleared and orders resume only after the last batch's Summon has been
            // yielded.
            reinforce = false;
            OrderManager.Instance.Pause = false;

        }

        /// <summary>
        /// Waits until no dialogue is showing, so arg_dialogue2 is set only after the current one
        /// closes.
        /// </summary>
        public IEnumerator Dialogue()
        {
            yield return SuperTimer.WaitUntil(_ => !DialogueManager.Instance.IsShow);
            DialogueManager.Instance.SetContent(arg_dialogue2);
        }

        /// <summary>
        /// arg_enemy2 and arg_ai2 are parallel: a unit whose enemy config is arg_enemy2[i] gets
        /// arg_ai2[i]. FindIndex takes the first match, so a repeated entry only ever uses its
        /// first AI; units with no enemy config or not listed keep theirs.
        /// </summary>
        public void AiChange()
        {
            foreach (var u in CharacterUnit.units)
            {
                var eu = u.Cha.config.GetEnemy();
                if (eu != null)
                {
                    var i = arg_enemy2.FindIndex(f => f == eu);
                    if (i >= 0)
                        u.AiReset(arg_ai2[i]);
                }
            }
        }

        /// <summary>
        /// Collects every unit whose enemy config is in arg_enemy2 and sends them off together;
        /// with no match it pauses nothing and starts nothing.
        /// </summary>
        public void Departure()
        {
            List<CharacterUnit> list = new List<CharacterUnit>();

            foreach (var u in CharacterUnit.units)
            {
                var eu = u.Cha.config.GetEnemy();
                if (eu != null)
                    if (arg_enemy2.Contains(eu))
                        list.Add(u);
            }

            if (list.Count > 0)
            {
                OrderManager.Instance.Pause = true;
                // Orders stay paused while Stage.Departure runs; the lambda given to
                // CoroutineStart sets Pause back to false.
                SuperTimer.CoroutineStart(Stage.Instance.Departure(list), this, () => OrderManager.Instance.Pause = false);
            }
        }

        /// <summary>
        /// For each Player-camp unit and each state in arg_state2, spawns the arg_string2[0] effect
        /// under the unit, schedules its removal and adds the state; two states mean two effects on
        /// each unit.
        /// </summary>
        public void AddStateToHelp()
        {
            foreach (var u in CharacterUnit.units)
            {
                if (u.Cha.CharacterCamp == CharacterCamp.Player)
                {
                    foreach (var state in arg_state2)
                    {
                        GameObject effect = SuperResource.GetInstance(arg_string2[0]);
                        effect.transform.SetParentReset(u.transform);
                        SuperTimer.CoroutineStart(CheckEffect(effect));
                        u.Cha.stateContainer.AddState(new State(state, null));
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as AddStateToHelp, applied to Enemy-camp units.
        /// </summary>
        public void AddStateToEnemy()
        {
            foreach (var u in CharacterUnit.units)
            {
                if (u.Cha.CharacterCamp == CharacterCamp.Enemy)
                {
                    foreach (var state in arg_state2)
                    {
                        GameObject effect = SuperResource.GetInstance(arg_string2[0]);
                        effect.transform.SetParentReset(u.transform);
                        SuperTimer.CoroutineStart(CheckEffect(effect));
                        u.Cha.stateContainer.AddState(new State(state, null));
                    }
                }
            }
        }

        /// <summary>
        /// Units with a player config are matched against arg_player2 and the rest against
        /// arg_enemy2; when either list is null, that side gets no state.
        /// </summary>
        public void AddStateToCharacter()
        {
            foreach (var u in CharacterUnit.units)
            {
                if (u.Cha.config.isPlayer)
                {
                    if (arg_player2 != null)
                    {
                        var pu = u.Cha.config.GetPlayer();
                        if (arg_player2.Contains(pu))
                        {
                            foreach (var state in arg_state2)
                            {
                                GameObject effect = SuperResource.GetInstance(arg_string2[0]);
                                effect.transform.SetParentReset(u.transform);
                                SuperTimer.CoroutineStart(CheckEffect(effect));
                                u.Cha.stateContainer.AddState(new State(state, null));
                            }
                        }
                    }

                }
                else
                {
                    if (arg_enemy2 != null)
                    {
                        var eu = u.Cha.config.GetEnemy();

                        if (arg_enemy2.Contains(eu))
                        {
                            foreach (var state in arg_state2)
                            {
                                GameObject effect = SuperResource.GetInstance(arg_string2[0]);
                                effect.transform.SetParentReset(u.transform);
                                SuperTimer.CoroutineStart(CheckEffect(effect));
                                u.Cha.stateContainer.AddState(new State(state, null));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes a spawned effect after SuperTimer.WaitTime(1); the null test uses Unity's object
        /// equality, so an effect already destroyed along with its parent is skipped.
        /// </summary>
        IEnumerator CheckEffect(GameObject effect)
        {
            yield return SuperTimer.WaitTime(1);

            if (effect != null)
                UnityEngine.Object.Destroy(effect);
        }

        /// <summary>
        /// Posts a Hatred message carrying arg_num2[0] cut to an int (12.7 becomes 12) for each
        /// unit that has an enemy config listed in arg_enemy2 but is not in the Enemy camp.
        /// </summary>
        public void HateInjection()
        {
            foreach (var u in CharacterUnit.units)
            {
                var eu = u.Cha.config.GetEnemy();
                if (eu != null)
                    if (u.Cha.CharacterCamp != CharacterCamp.Enemy)
                        if (arg_enemy2.Contains(eu))
                            MessengerBulider.Post<Character, int>(MSG_Character.Hatred, u.Cha, (int)arg_num2[0], MessengerMode.DONT_REQUIRE_LISTENER);
            }
        }

    }

}
