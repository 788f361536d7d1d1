/*
 * Turn order of a battle. A round gives every living unit on the stage one turn; the units still
 * to act go by Np, highest first, then by Speed. End hands the turn on: it waits while Pause is
 * set, activates the first unit in order (its Np is spent) and, once everyone has acted, starts
 * a new round: RoundCounter.Totle_Round goes up, MSG_Rounder.OnRound is posted with it and each
 * unit gains its Speed as Np through its states (Sleep gains nothing). A sleeping unit (RoundOff)
 * loses its turn. The active unit's MSG_Rounder.End, death or outro starts End. Round 0, the
 * first, posts no round message.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public static class RoundCounter
{
    public static int Totle_Round;
}

public class OrderManager
{
    private static OrderManager _instance;
    public static OrderManager Instance => _instance ?? (_instance = new OrderManager());

    /// <summary>
    /// While true, End does not hand the turn to the next unit.
    /// </summary>
    public bool Pause;

    /// <summary>
    /// Units still to act this round, in order; rebuilt by Forecast.
    /// </summary>
    readonly List<Character> order = new List<Character>();
    readonly HashSet<Character> acted = new HashSet<Character>();
    Character current;
    bool handing;

    void OnGone(Character cha)
    {
        if (cha == current)
            SuperTimer.CoroutineStart(End());
    }

    public void Init()
    {
        MessengerBulider.DisposeWith(this);
        MessengerBulider mb = new MessengerBulider(this);
        mb.AddListener<Character>(MSG_Rounder.End, OnGone);
        mb.AddListener<Character>(MSG_Character.Die, OnGone);
        mb.AddListener<Character>(MSG_Character.Outro, OnGone);
        order.Clear();
        acted.Clear();
        current = null;
        handing = false;
        Pause = false;
    }

    public IEnumerator End()
    {
        if (handing)
            yield break;
        handing = true;
        current = null;
        Character next = null;
        while (next == null)
        {
            yield return SuperTimer.WaitFrame(1);
            // The battle scene is gone: nobody is left to hand the turn to.
            if (Stage.Instance == null)
                break;
            if (Pause)
                continue;
            yield return Forecast();
            if (order.Count <= 0)
            {
                NewRound();
                continue;
            }
            next = order[0];
            acted.Add(next);
            if (next.stateContainer.RoundOff())
                next = null;
        }
        handing = false;
        if (next == null)
            yield break;
        current = next;
        next.Np = 0;
        next.Action();
    }

    void NewRound()
    {
        // A round in which nobody acted (no unit on the stage) is not counted.
        if (acted.Count > 0)
        {
            RoundCounter.Totle_Round++;
            MessengerBulider.Post(MSG_Rounder.OnRound, RoundCounter.Totle_Round);
        }
        acted.Clear();
        foreach (var cu in CharacterUnit.units.ToList())
            cu.Cha.Np += cu.Cha.stateContainer.NpPipe(cu.Cha.Speed);
    }

    /// <summary>
    /// Recomputes the order after Np, deaths or new units changed it.
    /// </summary>
    public IEnumerator Refresh()
    {
        return Forecast();
    }

    /// <summary>
    /// Rebuilds the order of the units still to act this round.
    /// </summary>
    public IEnumerator Forecast()
    {
        order.Clear();
        order.AddRange(CharacterUnit.units.Select(cu => cu.Cha)
            .Where(c => c.Unit.Blow != null && !c.IsDead && !acted.Contains(c))
            .OrderByDescending(c => c.Np).ThenByDescending(c => c.Speed));
        yield break;
    }
}
