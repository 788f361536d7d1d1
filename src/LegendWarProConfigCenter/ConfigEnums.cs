/*
 * Integer-coded categories for game configuration: mine kinds by tier, passive, skill and state
 * effect types, trigger types, and bit-flag sets for states, target selection, unit classes and
 * unit traits. The plain enums give each member an explicit consecutive number from zero. The
 * [Flags] enums give each member a single power-of-two bit, so members can be OR-ed together and
 * tested with a bitwise AND or HasFlag.
 */
using System;

namespace LegendWarProConfigCenter
{
    /// <summary>
    /// Apart from Gold at 0, values run in Coal, Iron, Crystal triples per tier, so tier n and kind
    /// k (Coal 0, Iron 1, Crystal 2) map to 3*(n-1)+k+1; for Iron_3 that is 3*2+1+1 = 8.
    /// </summary>
    public enum e_Mine
    {
        Gold = 0,
        Coal_1 = 1,
        Iron_1 = 2,
        Crystal_1 = 3,
        Coal_2 = 4,
        Iron_2 = 5,
        Crystal_2 = 6,
        Coal_3 = 7,
        Iron_3 = 8,
        Crystal_3 = 9,
        Coal_4 = 10,
        Iron_4 = 11,
        Crystal_4 = 12,
        Coal_5 = 13,
        Iron_5 = 14,
        Crystal_5 = 15,
        Coal_6 = 16,
        Iron_6 = 17,
        Crystal_6 = 18,
        Coal_7 = 19,
        Iron_7 = 20,
        Crystal_7 = 21
    }

    public enum e_PassiveType
    {
        Halo = 0,
        Round = 1,
        Active = 2,
        OnKill = 3
    }

    /// <summary>
    /// Members run from 0 to 17 with no gaps, so casting an int names a member only within that
    /// range.
    /// </summary>
    public enum e_SkillEffect
    {
        Damage = 0,
        Treat = 1,
        Suck = 2,
        Property = 3,
        PropertyIncAfterDamage = 4,
        AddState = 5,
        Summon = 6,
        Puri = 7,
        UnitFilter = 8,
        Diffus = 9,
        Diffus2 = 10,
        StateOnGrid = 11,
        BuffSteal = 12,
        SelfDestruct = 13,
        Explor = 14,
        Transfer = 15,
        ResetGcd = 16,
        Disorganize = 17
    }

    /// <summary>
    /// Numbered 0 to 43 without gaps; explicit values keep each member's number fixed even if
    /// members are reordered.
    /// </summary>
    public enum e_StateEffect
    {
        PropertyInc = 0,
        HateMulAdd = 1,
        HateMul = 2,
        Dot = 3,
        Hot = 4,
        DamageAdd = 5,
        SkillOnDamage = 6,
        DamageGain = 7,
        DamageGainWithSameTarget = 8,
        DamageGainWithNoHelp = 9,
        DamageWithState = 10,
        Sleep = 11,
        HateTransfer = 12,
        Chaos = 13,
        Forget = 14,
        Induced = 15,
        Shudder = 16,
        Sneer = 17,
        TreatMul = 18,
        OnDamageProperty = 19,
        DamageShare = 20,
        Combo = 21,
        Suck = 22,
        SuckOnBack = 23,
        SuckMana = 24,
        DamgeMulOnBack = 25,
        Dodge = 26,
        DodgeAddByDamage = 27,
        ForbidGcd = 28,
        OnDeadProperty = 29,
        OnTargetDeadProperty = 30,
        PriorityBack = 31,
        Energy = 32,
        Dispel = 33,
        StateOnSkill = 34,
        Connectionism = 35,
        TreatWithState = 36,
        DamageAbsorption = 37,
        PropertyOnStateOff = 38,
        DamageTransfer = 39,
        CarryAdd = 40,
        DamageBounce = 41,
        DamageOnMove = 42,
        MpChange = 43
    }

    /// <summary>
    /// Each member is one bit, so one value can hold several at once, e.g. Buff | OneTurn = 17; no
    /// member is 0, so an empty combination has no name.
    /// </summary>
    [Flags]
    public enum e_StateFlag
    {
        Buff = 1,
        CanNotDiff = 2,
        LiftedOnDirect = 4,
        NotDisplay = 8,
        OneTurn = 16,
        RemoveOnMove = 32,
        RemoveOnSkill = 64
    }

    /// <summary>
    /// Bits combine, e.g. Help | Enemy = 3 and Enemy | NoSelf = 1026.
    /// </summary>
    [Flags]
    public enum e_TargetSelect
    {
        Help = 1,
        Enemy = 2,
        LightGrid = 4,
        DarkGrid = 8,
        NoCharacter = 16,
        NoBlock = 32,
        ExceptSelf = 64,
        OnlyCharacter = 128,
        ExceptSoulless = 256,
        NoEmpty = 512,
        NoSelf = 1024
    }

    public enum e_TriggerType
    {
        EscapeHelp = 0,
        ByTurn = 1,
        ByPlayerPosition = 2,
        ByCharacterPosition = 3,
        ByEnemyPosition = 4,
        ByCharacterHp = 5,
        ByHelpNum = 6,
        ByEnemyNum = 7,
        JustExecute = 8,
        WaitTurn = 9,
        KillEnemy = 10
    }

    /// <summary>
    /// Twelve single-bit members cover bits 0 to 11, so all of them together equal 4095.
    /// </summary>
    [Flags]
    public enum e_UnitClass
    {
        c1 = 1,
        c2 = 2,
        c3 = 4,
        c4 = 8,
        c5 = 16,
        c6 = 32,
        c7 = 64,
        c8 = 128,
        c9 = 256,
        c10 = 512,
        c11 = 1024,
        c12 = 2048
    }

    /// <summary>
    /// Traits stack as bits, e.g. Undead | Zombie = 5.
    /// </summary>
    [Flags]
    public enum e_UnitFlag
    {
        Undead = 1,
        Skeleton = 2,
        Zombie = 4,
        Living = 8,
        Biological = 16,
        Plant = 32,
        Spiritual = 64,
        Ghost = 128,
        Illusion = 256,
        Elements = 512,
        FireElemental = 1024,
        WaterElemental = 2048,
        EarthElemental = 4096
    }
}
