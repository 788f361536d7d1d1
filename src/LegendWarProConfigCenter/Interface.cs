/*
 * Shared contracts and value sets used across the game. The interfaces outside the namespace are
 * callback shapes for other components to implement: a projectile set up with a target and a hit
 * callback, a receiver handed a SoulModuleObject, an IRounder with counters and an Action method,
 * a touch receiver with one handler per input kind taking a TouchInfrom, and an Onto holding a
 * StageGrid and a Smooth flag. The MSG_ enums are message keys grouped by subject. The enums
 * inside LegendWarProConfigCenter are the value sets for the typed fields of the config records in
 * that namespace.
 */
using UnityEngine;
using LegendWarProConfigCenter;
using System;

public interface IBullet
{
	/// <summary>
	/// hitCallback is a parameterless Action, so the implementer can signal only that a hit
	/// happened; any hit data has to be captured by the caller's closure.
	/// </summary>
	void Init(Transform tar,Action hitCallback);
}
public interface IModulReceiver {
    /// <summary>
    /// 法珠落地
    /// </summary>
    /// <param name="sm"></param>
    /// <returns> 如果返回true 则表示生成完毕不再处理 否则继续尝试生成 </returns>
    bool Land(SoulModuleObject sm);
    bool DropDown(SoulModuleObject sm);
}
public interface IRounder {
	int Np{ get; set; }
	int Speed { get; }
    void Action();
    int ActionCount { get; set; }
}
public interface ISuperTouchRecever
{
    void On_MouseDown(TouchInfrom tf);
    void On_MouseUp(TouchInfrom tf);
    void On_Click(TouchInfrom tf);
    void On_ClickR(TouchInfrom tf);
    void On_LongClick(TouchInfrom tf);
    void On_LongPress(TouchInfrom tf);
    void On_LongPressR(TouchInfrom tf);
    void On_Drag(TouchInfrom tf);
    Transform Transform { get; }
    bool Occlusion { get; }
}
public interface Onto
{
    StageGrid Blow { get; set; }
    bool Smooth { get; set; }
}
public  enum DefaultState
{
    On,//当最初生成的时候 object.SetActive(true) 
    Off//object.SetActive(false)
}
public enum LockMode
{//锁定方式
    StartToDestroy,//开始时锁定，结束时解锁
    EnableToDisable,//组件使能时锁定，组件失去使能后解锁。
}
public enum MessengerMode
{//消息模式
    DONT_REQUIRE_LISTENER,//不要求监听
    REQUIRE_LISTENER,//要求监听，如果出了监听，那么会报错，堆栈会出现，方便你找错误可以采用这个方案
}
public enum Alignment
{//说话对齐
    Middle,//居中
    Left,
    Right
}
public enum CharacterCamp {//单位的阵营
    Player,Enemy
}
public enum RoutateMode
{
    Normal,
    Lerp
}
public enum MSG_Animate       { Done, Explosion, };
public enum MSG_Grid { LeftClick,RightClick,LongPress}
public enum MSG_BuildingPage { HeroBoxSelect}
public enum MSG_Item { Move,SetItem}
public enum MSG_Rounder {End,OnRound}
public enum MSG_Daily           { DayPass }
public enum MSG_Character { Active,Die,Move,Gone,OnDamage,OnTreat,Intro,Outro,Hatred }
public enum MSG_Ai { Awake}
public enum MSG_StateEffetc { Forget,Shudder}
public enum MSG_Stage { Init,End}
public enum MSG_Talent { Click}
public enum MSG_Key { Down}
namespace LegendWarProConfigCenter{
	public enum e_EventType{
		Win,
		Lose,
		Dialogue,
		AddStateToHelp,
		AddStateToEnemy,
		AddStateToCharacter,
		Reinforce,
		HateInjection,
		AiChange,
		Departure,
		AddEvent,
		Escape,
	}
	public enum e_HabitType{
		Disease,
		Habit,
	}
	public enum e_ItemType{
		Waste,
		SoulModule,
		Eqp,
		Pharm,
		SmokeBomb,
		Torches,
	}
/// <summary>
/// Each member is a distinct power of two, so one value can carry several tags at once. For
/// example, Fire | Melee | Direct is 2 + 2048 + 4096 = 6144, and a test such as (flag &amp;
/// e_DamageFlag.Fire) != 0 picks one tag out.
/// </summary>
[Flags] public enum e_DamageFlag
{
Ice = 1,
Fire = 2,
Arcane = 4,
Lightning = 8,
Shadow = 16,
Natural = 32,
Spirit = 64,
Physial = 128,
Magic = 256,
Chaos = 512,
Remote = 1024,
Melee = 2048,
Direct = 4096,
Dot = 8192,
Penetrate = 16384,
AOE = 32768,
}
	/// <summary>
	/// Explicit values split the members into blocks: Level through BaseDamage take 0 to 14, the
	/// Current run is 100 to 104, Spirit starts 200 and Damage starts 300, so TotleDamage is 301
	/// and MaxAp is 302. Stored numbers depend on these values, so add members at the end of a
	/// block rather than in the middle, where they would shift the values that follow.
	/// </summary>
	public enum e_GameProperty{
		Level,
		Physical,
		Magic,
		Defense,
		Resistance,
		Lucky,
		CriticalDamage,
		DoomDamage,
		Speed,
		Vision,
		MoveCost,
		MaxHp,
		MaxMp,
		MaxPp,
		BaseDamage,
		CurrentHp = 100,
		CurrentMp,
		CurrentAp,
		CurrentPp,
		CurrentNp,
		Spirit = 200,
		Vigor,
		Soul,
		Damage = 300,
		TotleDamage,
		MaxAp,
	}
	public enum e_ExploreActionType{
		Health,
		State,
		Stress,
	}
	public enum e_ExploreStationed{
		None,
		Halo,
		Approach,
		WalkingEffect,
	}
	public enum e_DialogOptionAction{
        Close,//关闭会话
        Drop,//掉落物
		ChangeDialog,
		Property,//增加属性
		OptionCost,//付出代价
		NewOption,//开启
        AddOption,//在对话之后立刻添加新的
        RecordMap,//记录地图
        Plot
	}
	public enum e_DialogOptionPrice{
		ItemCost,
		Drop,
		Property,
	}
[Flags]  public enum e_EqpPosition
{
p1 = 1,
p2 = 2,
p3 = 4,
p4 = 8,
}
	public enum e_ExploreType{
		Fight,
		AddState,
		Box,
		Property,
		Mine,
		Passing,
		Rocks,
		Waste, //废品
		Dialog,
		Door,
	}
}
