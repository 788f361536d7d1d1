/*
 * Global input lock held while actions animate: each owner (a skill, a moving or dying unit, the
 * stage summoning, the dialogue) takes the lock and gives it back, and clicks are allowed only
 * while no owner holds it. An owner holds it once however often it locks. An owner destroyed while
 * holding it (a unit dying in its own move, whose routines stop with it) holds it no more.
 */
using System.Collections.Generic;

public static class ClickLimit
{
    static readonly HashSet<object> owners = new HashSet<object>();

    public static bool AlowClick
    {
        get
        {
            owners.RemoveWhere(o => o is UnityEngine.Object u && u == null);
            return owners.Count == 0;
        }
    }

    /// <summary>
    /// The callers pass level 1 for animations (move, death, summon, departure) and 0 for a skill
    /// or a dialogue; the lock is the same for both.
    /// </summary>
    public static void AddLock(object owner, int level = 0)
    {
        owners.Add(owner);
    }

    /// <summary>
    /// An owner that holds no lock is ignored. The callers pass true only at the normal end of a
    /// skill; the release is the same either way.
    /// </summary>
    public static void UnLock(object owner, bool normalEnd = false)
    {
        owners.Remove(owner);
    }
}
