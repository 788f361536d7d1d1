/*
 * Wraps either a player hero or an enemy config behind one read-only face, so other code can read
 * a unit's key, face, AI, starting properties and flags without checking its kind. The two
 * constructors decide the kind. The player constructor keeps the StoreHero and looks up its
 * c_PlayerUnit by configKey. The enemy constructor keeps only the c_EnemyUnit. Every accessor then
 * branches on isPlayer and reads from the matching source.
 */
using System.Collections.Generic;
using LegendWarProConfigCenter;

public class CharacterConfigFuse
{

    private readonly LegendWarProConfigCenter.c_PlayerUnit playerUnit;
    private readonly LegendWarProConfigCenter.c_EnemyUnit enemyUnit;
    private readonly StoreHero hero;
    /// <summary>
    /// Set only by the constructors; for a player the enemy config stays null, and for an enemy
    /// both the hero and the player config stay null.
    /// </summary>
    public readonly bool isPlayer;

    public bool ppUser;
    public CharacterCamp Camp { get; set; }

    public CharacterConfigFuse(StoreHero hero)
    {
        this.hero = hero;
        // The config is fetched once here by the hero's configKey, and ppUser is copied from it.
        this.playerUnit = SuperConfig.ConfigDataBase<LegendWarProConfigCenter.c_PlayerUnit>.Get(hero.configKey);
        ppUser = this.playerUnit.pp_user;
        this.isPlayer = true;
        this.Camp = CharacterCamp.Player;
    }
    public LegendWarProConfigCenter.c_PlayerUnit GetPlayer()
    {
        return this.playerUnit;
    }
    public LegendWarProConfigCenter.c_EnemyUnit GetEnemy()
    {
        return this.enemyUnit;
    }
    public CharacterConfigFuse(LegendWarProConfigCenter.c_EnemyUnit config, CharacterCamp camp)
    {
        this.enemyUnit = config;
        // Enemies never use ppUser, and GetPlayer returns null for them.
        this.ppUser = false;
        this.isPlayer = false;
        this.Camp = camp;
    }

    public string Key
    {
        get
        {
            if (isPlayer)
                return playerUnit.key;
            else
                return enemyUnit.key;
        }
    }

    ///<summary>1: 物理系 2: 法术系 3: 治疗系 4: boss系</summary>
    public int ClassMark
    {
        get
        {
            if (isPlayer)
                return playerUnit.class_mark;
            else
            {
                // For enemies the class is derived from skills: no skill list gives -1, a first
                // skill whose first carry value is at most 1 gives 3, and any other value gives 4.
                if (enemyUnit.active_skills == null)
                    return -1;
                if (enemyUnit.active_skills[0].carry[0] <= 1)
                    return 3;
                return 4;
            }
        }
    }

    public string ClassName
    {
        get
        {
            // Only players have a class name, taken as a language entry keyed by the unit class;
            // enemies return null.
            if (isPlayer)
                return LegendWarProConfigCenter.c_Language._(playerUnit.unit_class.ToString());
            else
                return null;
        }
    }

    public string Face
    {
        get
        {
            if (isPlayer)
                return playerUnit.face;
            else
                return enemyUnit.face;
        }
    }

    public string Name
    {
        get
        {
            // A player's name comes from the saved hero, not from the config, so each recruited
            // hero keeps its own random name.
            if (isPlayer)
                return hero.heroName;
            else
                return enemyUnit.name.ToString();
        }
    }

    public LegendWarProConfigCenter.c_Ai Ai
    {
        get
        {
            if (isPlayer)
                return playerUnit.ai;
            else
                return enemyUnit.ai;
        }
    }

    public List<LegendWarProConfigCenter.e_GameProperty> InitProperties
    {
        get
        {
            if (isPlayer)
                return playerUnit.init_property;
            else
                return enemyUnit.init_property;
        }
    }

    /// <summary>
    /// The level argument reaches only the enemy config; player properties are always built without
    /// it.
    /// </summary>
    public Property CreateProperty(int lv = 1)
    {
        if (isPlayer)
            return playerUnit.InitProperty();
        else
            return enemyUnit.InitProperty(lv);
    }

    public LegendWarProConfigCenter.e_UnitFlag unitFlag
    {
        get
        {
            if (isPlayer)
            {
                return playerUnit.unit_flag;
            }
            else
            {
                return enemyUnit.unit_flag;
            }
        }
    }
}
