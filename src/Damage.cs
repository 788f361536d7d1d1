/*
 * Describes one hit as an amount, attacker, victim and flag bits; the full constructor sets
 * hateRate to 1 and clears beatBack, dodge, lucky and activeSkill.
 */
using UnityEngine;

public class Damage {
    public float damage;
    public Character source;
    public Character target;
    public ActiveSkill activeSkill;
    public bool beatBack;
    public bool dodge;
    public int lucky;
    public bool bounce;
    public LegendWarProConfigCenter.e_DamageFlag flag;
    public float hateRate = 1;

    public Damage(float damage, Character source, Character target, LegendWarProConfigCenter.e_DamageFlag flag) {
        this.damage = damage;
        this.source = source;
        this.target = target;
        this.flag = flag;
        beatBack = false;
        hateRate = 1;
        dodge = false;
        lucky = 0;
        activeSkill = null;
    }

    public Damage() {
    }

    /// <summary>
    /// True only when every bit of the given flag is set here: asking for A|B needs both bits, and
    /// asking for flag 0 is always true.
    /// </summary>
    public bool CheckFlag(LegendWarProConfigCenter.e_DamageFlag flag) {
        return (flag & this.flag) == flag;
    }
}
