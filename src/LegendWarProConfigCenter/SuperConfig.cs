/*
 * Configuration record types for the game's tables: equipment, active and passive skills, states,
 * exploration options, dialogs, items, habits, drop lists, daily battles, mines, names, shop
 * entries and help text. Each class is sealed and [Serializable] and derives from
 * ConfigDataBase<T> with itself as T. Its private (int id, string key) constructor passes both
 * values to the base and then calls Init(this). Every property carries [Assignment] and a private
 * setter, so ordinary outside code can only read it. Records point at one another through typed
 * properties, such as c_Item to c_Eqp and c_DropList to c_ItemPkg to c_Item, so a table's data is
 * a graph of references rather than flat rows.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using SuperConfig;
namespace LegendWarProConfigCenter
{
    //装备
    [Serializable]
    public sealed class c_Eqp : ConfigDataBase<c_Eqp>
    {
        /// <summary>
        /// Equipment record. position_restriction is the Flags enum e_EqpPosition, so one record
        /// can allow several slots; for example, p1 | p3 = 1 + 4 = 5. propertys is a flat list of
        /// e_GameProperty, while values is a list of float lists. The mineral cost is split into
        /// cost_mine, a list of e_Mine kinds, and cost_value, an int list. Because the constructor
        /// is private, code outside the class cannot call new c_Eqp(...).
        /// </summary>
        c_Eqp(int id, string key) : base(id, key) { Init(this); }
        //position_restriction
        //装备位置
        [Assignment]
        public e_EqpPosition position_restriction { get; private set; }
        //level
        //物品等级
        [Assignment]
        public int level { get; private set; }
        //propertys
        //增加属性类型
        [Assignment]
        public List<e_GameProperty> propertys { get; private set; }
        //values
        [Assignment]
        public List<List<float>> values { get; private set; }
        //extra_propertys
        //额外词条属性类型
        [Assignment]
        public List<e_GameProperty> extra_propertys { get; private set; }
        //extra_values
        //额外属性属性数值
        [Assignment]
        public List<float> extra_values { get; private set; }
        //legend_rate
        //有额外词条概率（传奇装备）
        [Assignment]
        public float legend_rate { get; private set; }
        //extra_num
        //额外词条个数
        [Assignment]
        public int extra_num { get; private set; }
        //cost_mine
        //装备耗费矿物
        [Assignment]
        public List<e_Mine> cost_mine { get; private set; }
        //cost_value

        [Assignment]
        public List<int> cost_value { get; private set; }
    }
    //技能
    [Serializable]
    public sealed class c_ActiveSkill : ConfigDataBase<c_ActiveSkill>
    {
        /// <summary>
        /// Active skill record. Besides its display fields and the ap, mp, pp and hp costs, it
        /// carries a group of separate arg_ lists, each with its own nesting depth; arg_rpn goes
        /// three levels deep in strings. Each arg_damage_flag entry is itself a Flags value, so one
        /// entry can hold Magic | AOE = 256 + 32768 = 33024. arg_state links to c_State, whose
        /// arg_active_skill links back to this table, so the two tables can reference each other.
        /// </summary>
        c_ActiveSkill(int id, string key) : base(id, key) { Init(this); }
        //name
        [Assignment]
        public c_Language name { get; private set; }
        //desc
        [Assignment]
        public c_Language desc { get; private set; }
        //target_select
        [Assignment]
        public e_TargetSelect target_select { get; private set; }
        //icon
        [Assignment]
        public string icon { get; private set; }
        //mark
        [Assignment]
        public string mark { get; private set; }
        //sort
        [Assignment]
        public int sort { get; private set; }
        //effect_use
        [Assignment]
        public string effect_use { get; private set; }
        //effect_fly
        [Assignment]
        public string effect_fly { get; private set; }
        //effect_hit
        [Assignment]
        public string effect_hit { get; private set; }
        //anima_melee
        [Assignment]
        public bool anima_melee { get; private set; }
        //carry
        [Assignment]
        public List<int> carry { get; private set; }
        //ap_cost
        [Assignment]
        public int ap_cost { get; private set; }
        //mp_cost
        [Assignment]
        public int mp_cost { get; private set; }
        //pp_cost
        [Assignment]
        public int pp_cost { get; private set; }
        //hp_cost
        [Assignment]
        public int hp_cost { get; private set; }
        //cool_down
        [Assignment]
        public int cool_down { get; private set; }
        //has_gcd
        [Assignment]
        public bool has_gcd { get; private set; }
        //target_num
        [Assignment]
        public int target_num { get; private set; }
        //skill_effect
        [Assignment]
        public List<e_SkillEffect> skill_effect { get; private set; }
        //arg_damage_flag
        [Assignment]
        public List<e_DamageFlag> arg_damage_flag { get; private set; }
        //arg_rpn
        [Assignment]
        public List<List<List<string>>> arg_rpn { get; private set; }
        //arg_unit_filter
        [Assignment]
        public List<List<string>> arg_unit_filter { get; private set; }
        //arg_target
        [Assignment]
        public List<e_TargetSelect> arg_target { get; private set; }
        //arg_num
        [Assignment]
        public List<List<float>> arg_num { get; private set; }
        //arg_unit
        [Assignment]
        public List<List<c_EnemyUnit>> arg_unit { get; private set; }
        //arg_state
        [Assignment]
        public List<List<c_State>> arg_state { get; private set; }
        //arg_string
        [Assignment]
        public List<List<string>> arg_string { get; private set; }
    }
    //技能被动表
    [Serializable]
    public sealed class c_PassiveSkill : ConfigDataBase<c_PassiveSkill>
    {
        /// <summary>
        /// Passive skill record. Unlike in c_ActiveSkill, carry here is a single int rather than a
        /// list, and condition_rpn is only two levels of strings. passive_type is an e_PassiveType,
        /// and bind_state links to c_State records. c_SkillContainer groups these records together
        /// with active skills.
        /// </summary>
        c_PassiveSkill(int id, string key) : base(id, key) { Init(this); }
        //name
        [Assignment]
        public c_Language name { get; private set; }
        //desc
        [Assignment]
        public c_Language desc { get; private set; }
        //icon
        [Assignment]
        public string icon { get; private set; }
        //condition_rpn
        [Assignment]
        public List<List<string>> condition_rpn { get; private set; }
        //passive_type
        [Assignment]
        public e_PassiveType passive_type { get; private set; }
        //carry
        [Assignment]
        public int carry { get; private set; }
        //target_select
        [Assignment]
        public e_TargetSelect target_select { get; private set; }
        //绑定的状态
        [Assignment]
        public List<c_State> bind_state { get; private set; }
    }
    //状态表
    [Serializable]
    public sealed class c_State : ConfigDataBase<c_State>
    {
        /// <summary>
        /// State record. priority, overlay and round are plain ints, and state_flag and
        /// state_effect are single enum values. arg_damage_flag is one e_DamageFlag, which as a
        /// Flags enum can still combine tags; for example, Shadow | Dot = 16 + 8192 = 8208.
        /// arg_state can point to any c_State and arg_active_skill to c_ActiveSkill records, so one
        /// state can lead to other states and to skills.
        /// </summary>
        c_State(int id, string key) : base(id, key) { Init(this); }
        //name
        [Assignment]
        public c_Language name { get; private set; }
        //desc
        [Assignment]
        public c_Language desc { get; private set; }
        //icon
        [Assignment]
        public string icon { get; private set; }
        //mark
        [Assignment]
        public string mark { get; private set; }
        //art_effect
        [Assignment]
        public string art_effect { get; private set; }
        //active_effect
        [Assignment]
        public List<string> active_effect { get; private set; }
        //state_flag
        [Assignment]
        public e_StateFlag state_flag { get; private set; }
        //优先级
        [Assignment]
        public int priority { get; private set; }
        //覆盖轮次
        [Assignment]
        public int overlay { get; private set; }
        //回合轮数
        [Assignment]
        public int round { get; private set; }
        //state_effect
        //状态特性效果
        [Assignment]
        public e_StateEffect state_effect { get; private set; }
        //作用时RPN后缀表达式
        [Assignment]
        public List<List<string>> condition_rpn { get; private set; }
        /// <summary>
        /// Has the same two-level string shape as condition_rpn but is a separate property, so the
        /// two lists are independent of each other.
        /// </summary>
        [Assignment]
        public List<List<string>> arg_rpn { get; private set; }
        /// <summary>
        /// A flat float list, unlike the nested List&lt;List&lt;float&gt;&gt; arg_num on
        /// c_ActiveSkill, so code that moves values between the two has to match both shapes.
        /// </summary>
        [Assignment]
        public List<float> arg_num { get; private set; }
        //绑定伤害类型
        [Assignment]
        public e_DamageFlag arg_damage_flag { get; private set; }
        //使用主动技能
        [Assignment]
        public List<c_ActiveSkill> arg_active_skill { get; private set; }
        //添加状态
        [Assignment]
        public c_State arg_state { get; private set; }
        //单位筛选条件
        [Assignment]
        public List<string> arg_unit_filter { get; private set; }
        //目标选取
        [Assignment]
        public e_TargetSelect arg_target { get; private set; }
    }
    //技能解释
    [Serializable]
    public sealed class c_SkillContainer : ConfigDataBase<c_SkillContainer>
    {
        /// <summary>
        /// Groups an icon, a name and a desc with lists of c_ActiveSkill and c_PassiveSkill
        /// records. The lists hold references to the skill objects, since both are classes, so one
        /// container entry ties both skill kinds together without copying their fields.
        /// </summary>
        c_SkillContainer(int id, string key) : base(id, key) { Init(this); }
        //icon
        [Assignment]
        public string icon { get; private set; }
        //name
        [Assignment]
        public c_Language name { get; private set; }
        //desc
        [Assignment]
        public c_Language desc { get; private set; }
        //active_skills
        [Assignment]
        public List<c_ActiveSkill> active_skills { get; private set; }
        //passive_skills
        [Assignment]
        public List<c_PassiveSkill> passive_skills { get; private set; }
    }
    //探索
    [Serializable]
    public sealed class c_ExploreOption : ConfigDataBase<c_ExploreOption>
    {
        /// <summary>
        /// Exploration option record, the widest table here. explore_type is an e_ExploreType, and
        /// several arg_ fields have types that line up with its members, such as arg_dialog with
        /// Dialog, arg_mine with Mine and arg_map with Door. Options link to other options through
        /// next and life_target, and life_range, life_add and life_target are three separate lists.
        /// The fields ending in 2 repeat the target selection, unit filter, state and RPN group a
        /// second time, after explore_stationed.
        /// </summary>
        c_ExploreOption(int id, string key) : base(id, key) { Init(this); }
        //title
        //选项标题
        [Assignment]
        public c_Language title { get; private set; }
        //desc
        //选项描述
        [Assignment]
        public c_Language desc { get; private set; }
        //icon
        //图标
        [Assignment]
        public List<string> icon { get; private set; }
        //time_cost
        //时间消耗
        [Assignment]
        public int time_cost { get; private set; }
        //site
        //位置
        [Assignment]
        public c_Site site { get; private set; }
        //init_life
        //初始寿命消耗
        [Assignment]
        public int init_life { get; private set; }
        //life_range
        //寿命条件
        [Assignment]
        public List<int> life_range { get; private set; }
        //life_target
        //变成的选项
        [Assignment]
        public List<c_ExploreOption> life_target { get; private set; }
        //life_add
        [Assignment]
        public List<int> life_add { get; private set; }
        //item_refused
        //不可选项物品
        [Assignment]
        public List<c_Item> item_refused { get; private set; }
        //item_qualified
        //可选项物品
        [Assignment]
        public List<c_Item> item_qualified { get; private set; }
        //max_current_count
        //最大激活数
        [Assignment]
        public int max_current_count { get; private set; }
        //discovery_level
        //探索度要求
        [Assignment]
        public List<float> discovery_level { get; private set; }
        //cancel_option
        [Assignment]
        public bool cancel_option { get; private set; }
        //repetition
        //是否可重复触发
        [Assignment]
        public bool repetition { get; private set; }
        //locker
        //是否锁定
        [Assignment]
        public bool locker { get; private set; }
        //passing_order
        [Assignment]
        public List<int> passing_order { get; private set; }
        //next
        //下一个
        [Assignment]
        public c_ExploreOption next { get; private set; }
        //delayed
        [Assignment]
        public bool delayed { get; private set; }
        //探索类型
        [Assignment]
        public e_ExploreType explore_type { get; private set; }
        //跳转地图
        [Assignment]
        public List<c_Map> arg_map { get; private set; }
        //arg_event
        [Assignment]
        public List<c_Event> arg_event { get; private set; }
        //bgm
        [Assignment]
        public string bgm { get; private set; }
        //敌人伏击
        [Assignment]
        public List<c_EnemyGroup> arg_unit { get; private set; }
        //arg_int
        [Assignment]
        public List<int> arg_int { get; private set; }
        //arg_bool
        [Assignment]
        public bool arg_bool { get; private set; }
        //需要的道具
        [Assignment]
        public c_Item arg_item { get; private set; }
        //掉落情况
        [Assignment]
        public List<c_DropList> arg_drop { get; private set; }
        //open_tip
        //探索点文字说明
        [Assignment]
        public c_Language open_tip { get; private set; }
        //arg_mine
        //矿物
        [Assignment]
        public e_Mine arg_mine { get; private set; }
        //目标选取
        [Assignment]
        public e_TargetSelect target_select { get; private set; }
        //arg_state
        //状态
        [Assignment]
        public List<c_State> arg_state { get; private set; }
        //arg_rpn
        //条件过滤
        [Assignment]
        public List<List<string>> arg_rpn { get; private set; }
        //arg_string
        //奖励或惩罚
        [Assignment]
        public List<string> arg_string { get; private set; }
        //arg_dialog
        //对话
        [Assignment]
        public c_Dialog arg_dialog { get; private set; }
        //探索点站位
        [Assignment]
        public e_ExploreStationed explore_stationed { get; private set; }
        //探索点目标选取
        [Assignment]
        public e_TargetSelect target_select2 { get; private set; }
        //探索点目标条件过滤
        [Assignment]
        public List<string> arg_unit_filter2 { get; private set; }
        //探索点目标状态
        [Assignment]
        public List<c_State> arg_state2 { get; private set; }
        //探索点目标RPN表达式
        [Assignment]
        public List<List<string>> arg_rpn2 { get; private set; }
    }
    //对话选项
    [Serializable]
    public sealed class c_DialogOption : ConfigDataBase<c_DialogOption>
    {
        /// <summary>
        /// Dialog option record whose fields fall into two numbered groups. The _1 fields follow
        /// price, a list of e_DialogOptionPrice, and the _2 fields follow action, a list of
        /// e_DialogOptionAction. Several _2 types line up with action members: arg_dialog_2 of
        /// c_DialogOption with ChangeDialog, arg_plot_2 of c_Plot with Plot, and arg_drop_2 of
        /// c_DropList with Drop. arg_dialog_2 can point back into this same table.
        /// </summary>
        c_DialogOption(int id, string key) : base(id, key) { Init(this); }
        //text
        [Assignment]
        public c_Language text { get; private set; }
        //order
        [Assignment]
        public int order { get; private set; }
        //price
        [Assignment]
        public List<e_DialogOptionPrice> price { get; private set; }
        //art_item_1
        //弹框的物品
        [Assignment]
        public List<List<c_Item>> art_item_1 { get; private set; }
        //arg_int_1
        //弹框的id
        [Assignment]
        public List<List<int>> arg_int_1 { get; private set; }
        //arg_drop_1
        //弹框的掉落
        [Assignment]
        public List<c_DropList> arg_drop_1 { get; private set; }
        //arg_rpn_1
        [Assignment]
        public List<List<List<string>>> arg_rpn_1 { get; private set; }
        //arg_bool_1
        //弹框的默认参数
        [Assignment]
        public List<bool> arg_bool_1 { get; private set; }
        //action
        [Assignment]
        public List<e_DialogOptionAction> action { get; private set; }
        //arg_drop_2

        [Assignment]
        public List<c_DropList> arg_drop_2 { get; private set; }
        //arg_lag_2
        [Assignment]
        public List<c_Language> arg_lag_2 { get; private set; }
        //arg_rpn_2
        [Assignment]
        public List<List<List<string>>> arg_rpn_2 { get; private set; }
        //arg_bool_2
        [Assignment]
        public List<bool> arg_bool_2 { get; private set; }
        //arg_explore_option_2
        //探索点选项
        [Assignment]
        public List<List<c_ExploreOption>> arg_explore_option_2 { get; private set; }
        //arg_int_2
        [Assignment]
        public List<List<int>> arg_int_2 { get; private set; }
        //arg_dialog_2
        //改变的对话
        [Assignment]
        public List<List<c_DialogOption>> arg_dialog_2 { get; private set; }
        //arg_mission_2
        [Assignment]
        public List<c_Mission> arg_mission_2 { get; private set; }
        //剧情
        [Assignment]
        public List<c_Plot> arg_plot_2 { get; private set; }
    }
    //对话
    [Serializable]
    public sealed class c_Dialog : ConfigDataBase<c_Dialog>
    {
        /// <summary>
        /// Dialog record made of a default_text plus a list of c_DialogOption references. Each
        /// option carries its own order int, while this class sets no ordering rule for the list
        /// itself.
        /// </summary>
        c_Dialog(int id, string key) : base(id, key) { Init(this); }
        //default_text
        [Assignment]
        public c_Language default_text { get; private set; }
        //options
        [Assignment]
        public List<c_DialogOption> options { get; private set; }
    }
    //探索点
    [Serializable]
    public sealed class c_Site : ConfigDataBase<c_Site>
    {
        /// <summary>
        /// Exploration site record holding only a float list. c_ExploreOption.site holds a
        /// reference to it, so several options can share one site object.
        /// </summary>
        c_Site(int id, string key) : base(id, key) { Init(this); }
        //value
        [Assignment]
        public List<float> value { get; private set; }
    }
    //道具
    [Serializable]
    public sealed class c_Item : ConfigDataBase<c_Item>
    {
        /// <summary>
        /// Item record. item_type is an e_ItemType, and two payload fields match two of its
        /// members: arg_modle of c_SoulModule sits beside SoulModule, and arg_eqp of c_Eqp beside
        /// Eqp. mineral is a separate bool next to the mine and count lists. arg_num here is an int
        /// list, unlike the float lists of the same name elsewhere.
        /// </summary>
        c_Item(int id, string key) : base(id, key) { Init(this); }
        //name
        [Assignment]
        public c_Language name { get; private set; }
        //desc
        [Assignment]
        public c_Language desc { get; private set; }
        //icon
        [Assignment]
        public string icon { get; private set; }
        //item_type
        //物品类型
        [Assignment]
        public e_ItemType item_type { get; private set; }
        //arg_modle
        //灵魂模块
        [Assignment]
        public c_SoulModule arg_modle { get; private set; }
        //arg_eqp
        //装备
        [Assignment]
        public c_Eqp arg_eqp { get; private set; }
        //mineral
        //是不是矿物
        [Assignment]
        public bool mineral { get; private set; }
        //mine
        //矿物
        [Assignment]
        public List<e_Mine> mine { get; private set; }
        //count
        [Assignment]
        public List<int> count { get; private set; }
        //price
        //售价
        [Assignment]
        public int price { get; private set; }
        //temporary_props
        //是不是临时道具(战胜怪物获得的物品等等)
        [Assignment]
        public bool temporary_props { get; private set; }
        //arg_rpn
        //作用时RPN后缀表达式
        [Assignment]
        public List<List<string>> arg_rpn { get; private set; }
        //arg_state
        //绑定添加状态
        [Assignment]
        public List<c_State> arg_state { get; private set; }
        //arg_num
        [Assignment]
        public List<int> arg_num { get; private set; }
    }
    //不太健康的习惯
    [Serializable]
    public sealed class c_HabitWithLevel : ConfigDataBase<c_HabitWithLevel>
    {
        /// <summary>
        /// Wrapper holding a list of c_Habit records. c_ItemPkg.drop_habit lists these wrappers
        /// rather than c_Habit records directly.
        /// </summary>
        c_HabitWithLevel(int id, string key) : base(id, key) { Init(this); }
        //habits
        [Assignment]
        public List<c_Habit> habits { get; private set; }
    }
    //不太健康的习惯和个人隐患
    [Serializable]
    public sealed class c_Habit : ConfigDataBase<c_Habit>
    {
        /// <summary>
        /// Habit record. habit_type is an e_HabitType, either Disease or Habit. state_on_battle
        /// links to c_State records, and cure_rate and base_cure are two separate floats.
        /// </summary>
        c_Habit(int id, string key) : base(id, key) { Init(this); }
        //name
        [Assignment]
        public c_Language name { get; private set; }
        //desc
        [Assignment]
        public c_Language desc { get; private set; }
        //icon
        [Assignment]
        public string icon { get; private set; }
        //habit_type
        [Assignment]
        public e_HabitType habit_type { get; private set; }
        //state_on_battle
        [Assignment]
        public List<c_State> state_on_battle { get; private set; }
        //cure_rate
        [Assignment]
        public float cure_rate { get; private set; }
        //base_cure
        [Assignment]
        public float base_cure { get; private set; }
    }
    //掉落表
    [Serializable]
    public sealed class c_DropList : ConfigDataBase<c_DropList>
    {
        /// <summary>
        /// Drop table record. drops lists c_ItemPkg packages, and weight is a list of float lists.
        /// count and lv are ints, and type is a single byte, so it ranges from 0 to 255. The record
        /// is referenced from c_ExploreOption.arg_drop, from c_DialogOption's arg_drop_1 and
        /// arg_drop_2, and from c_DaliyBattle.drop, so a change here reaches all of them.
        /// </summary>
        c_DropList(int id, string key) : base(id, key) { Init(this); }
        //drops
        [Assignment]
        public List<c_ItemPkg> drops { get; private set; }
        //weight
        [Assignment]
        public List<List<float>> weight { get; private set; }
        //count
        [Assignment]
        public int count { get; private set; }
        //type
        [Assignment]
        public byte type { get; private set; }
        //lv
        [Assignment]
        public int lv { get; private set; }
    }
    //物品包
    [Serializable]
    public sealed class c_ItemPkg : ConfigDataBase<c_ItemPkg>
    {
        /// <summary>
        /// Package record inside a drop list. drop_items lists c_Item references, drop_habit lists
        /// c_HabitWithLevel wrappers, and num is a separate int list.
        /// </summary>
        c_ItemPkg(int id, string key) : base(id, key) { Init(this); }
        //drop_items
        [Assignment]
        public List<c_Item> drop_items { get; private set; }
        //drop_habit
        [Assignment]
        public List<c_HabitWithLevel> drop_habit { get; private set; }
        //num
        [Assignment]
        public List<int> num { get; private set; }
    }
    //日常事件
    [Serializable]
    public sealed class c_DaliyBattle : ConfigDataBase<c_DaliyBattle>
    {
        /// <summary>
        /// Daily battle record with a day int. It ties a c_Map, a c_EnemyGroup, a brightness int,
        /// extra c_Event entries, number_of_combatants, level, a c_DropList and a bgm string into
        /// one entry.
        /// </summary>
        c_DaliyBattle(int id, string key) : base(id, key) { Init(this); }
        //day
        //第几天
        [Assignment]
        public int day { get; private set; }
        //地图
        [Assignment]
        public c_Map map { get; private set; }
        //敌人
        [Assignment]
        public c_EnemyGroup enemy { get; private set; }
        //照明
        [Assignment]
        public int brightness { get; private set; }
        //extra_event
        [Assignment]
        public List<c_Event> extra_event { get; private set; }
        //number_of_combatants
        [Assignment]
        public int number_of_combatants { get; private set; }
        //level
        [Assignment]
        public int level { get; private set; }
        //drop
        [Assignment]
        public c_DropList drop { get; private set; }
        //bgm
        [Assignment]
        public string bgm { get; private set; }
    }
    //对话图片
    [Serializable]
    public sealed class c_Dialogue : ConfigDataBase<c_Dialogue>
    {
        /// <summary>
        /// Dialogue line record holding face and mark strings, c_Language content and a list of
        /// battle_event c_Event references. next points to another c_Dialogue, so lines can form a
        /// chain within this same table.
        /// </summary>
        c_Dialogue(int id, string key) : base(id, key) { Init(this); }
        //face
        [Assignment]
        public string face { get; private set; }
        //mark
        [Assignment]
        public string mark { get; private set; }
        //content
        [Assignment]
        public c_Language content { get; private set; }
        //next
        [Assignment]
        public c_Dialogue next { get; private set; }
        //battle_event
        [Assignment]
        public List<c_Event> battle_event { get; private set; }
    }
    //矿物
    [Serializable]
    public sealed class c_Mine : ConfigDataBase<c_Mine>
    {
        /// <summary>
        /// Mine record, distinct from the e_Mine enum that it stores in mine. need_mines (e_Mine)
        /// and need_num (float) form a pair of lists. upgrade_cost and stage are int lists,
        /// daliy_Increase is a float list and death_rate is a string list, beside the single floats
        /// daily_capacity and synergia.
        /// </summary>
        c_Mine(int id, string key) : base(id, key) { Init(this); }
        //mine
        [Assignment]
        public e_Mine mine { get; private set; }
        //daily_capacity
        //每日产量
        [Assignment]
        public float daily_capacity { get; private set; }
        //need_mines
        //需求矿物
        [Assignment]
        public List<e_Mine> need_mines { get; private set; }
        //need_num
        [Assignment]
        public List<float> need_num { get; private set; }
        //upgrade_cost
        //升级花费
        [Assignment]
        public List<int> upgrade_cost { get; private set; }
        //daliy_Increase
        //日增长量
        [Assignment]
        public List<float> daliy_Increase { get; private set; }
        //death_rate
        [Assignment]
        public List<string> death_rate { get; private set; }
        //synergia
        //协同度
        [Assignment]
        public float synergia { get; private set; }
        //stage
        [Assignment]
        public List<int> stage { get; private set; }
    }
    //姓氏
    [Serializable]
    public sealed class c_Surname : ConfigDataBase<c_Surname>
    {
        /// <summary>
        /// Surname record with a chn string and an eng string; c_Name below has the same two
        /// fields.
        /// </summary>
        c_Surname(int id, string key) : base(id, key) { Init(this); }
        //chn
        [Assignment]
        public string chn { get; private set; }
        //eng
        [Assignment]
        public string eng { get; private set; }
    }
    //名字
    [Serializable]
    public sealed class c_Name : ConfigDataBase<c_Name>
    {
        /// <summary>
        /// Name record with the same chn and eng string fields as c_Surname.
        /// </summary>
        c_Name(int id, string key) : base(id, key) { Init(this); }
        //chn
        [Assignment]
        public string chn { get; private set; }
        //eng
        [Assignment]
        public string eng { get; private set; }
    }
    //商品表
    [Serializable]
    public sealed class c_ItemSale : ConfigDataBase<c_ItemSale>
    {
        /// <summary>
        /// Shop record in which item is a list of c_Item references and num is a separate int list.
        /// </summary>
        c_ItemSale(int id, string key) : base(id, key) { Init(this); }
        //item
        [Assignment]
        public List<c_Item> item { get; private set; }
        //num
        [Assignment]
        public List<int> num { get; private set; }
    }
    //帮助
    [Serializable]
    public sealed class c_Help : ConfigDataBase<c_Help>
    {
        /// <summary>
        /// Help record holding a button text and a content text, both as c_Language references.
        /// </summary>
        c_Help(int id, string key) : base(id, key) { Init(this); }
        //btn_text
        [Assignment]
        public c_Language btn_text { get; private set; }
        //content
        [Assignment]
        public c_Language content { get; private set; }

    }
}
