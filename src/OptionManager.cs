/*
 * Places option cards into the scene's slot transforms and keeps them consistent. After the game
 * state becomes "Explore", Start builds one card per slot from OptionDataMgr and schedules
 * CheckLocker. AddOption rebuilds one slot from its saved key after a card finishes. Along the way
 * it runs walking-effect scripts and links Approach options with Fight options through
 * approachEffectOptionKey. LateUpdate puts a leave option into slot 1 whenever every slot is
 * empty.
 */
using System.Collections;
using System.Collections.Generic;
using LegendWarProConfigCenter;
using UnityEngine;

public class OptionManager : MonoBehaviour
{
    private static OptionManager _instance;

    public static OptionManager Instance
    {
        get { return _instance; }
    }

    private void Awake()
    {
        // A second manager destroys itself and leaves the first one registered.
        if (_instance != null && _instance.gameObject != null)
        {
            Debug.LogWarning("出现多个对象\nError@" + typeof(OptionManager));
            Destroy(gameObject);
            return;
        }

        _instance = GetComponent<OptionManager>();
    }
    public List<Transform> pos;
    /// <summary>
    /// Option.SetConfig writes this list by slot index, so slot indexes must stay below its three
    /// entries.
    /// </summary>
    public List<Option> options = new List<Option> {null, null, null};

    private IEnumerator Start()
    {
        yield return new WaitUntil(() => { return GameDispatcher.Instance.Current.Name.Equals("Explore"); });
        var optionConfigs = OptionDataMgr.Instance.GetOptions(pos.Count);
        for (var i = 0; i < pos.Count; i++)
        {
            SuperTool.Clear(pos[i]);
            if (i < optionConfigs.Count && optionConfigs[i] != null)
            {
                var go = SuperResource.GetInstance("Option");
                SuperTool.SetParentReset(go.transform, pos[i]);
                var optionMain = go.GetComponent<Option>();
                optionMain.SetConfig(optionConfigs[i], i);
                optionMain.FadeIn();
            }
        }

        // Locks are checked one frame later, after the new cards are parented.
        SuperTimer.SetFramer(CheckLocker);

        //检测空
        yield return SuperTimer.WaitFrame(10);
        checkEmpty = true;
    }

    public void AddOption(int index)
    {
        SuperTool.Clear(pos[index]);
        var store = StoreManager.Instance.storeExplore;
        if (!string.IsNullOrEmpty(store.exploreOptions[index]))
        {
            var option = SuperConfig.ConfigDataBase<c_ExploreOption>.Get(store.exploreOptions[index]);
            var go = SuperResource.GetInstance("Option");
            SuperTool.SetParentReset(go.transform, pos[index]);
            var optionMain = go.GetComponent<Option>();
            // Runs arg_rpn2 on every living trip hero for each registered WalkingEffect option.
            // This happens before SetConfig, so the list still holds this slot's previous card.
            foreach (var exploreOption in options)
            {
                if (exploreOption == null) continue;
                if (exploreOption.config.explore_stationed != e_ExploreStationed.WalkingEffect) continue;

                var rpnList = new List<RPN>();
                foreach (var item in exploreOption.config.arg_rpn2)
                {
                    rpnList.Add(new RPN(item.ToArray()));
                }

                foreach (var character in StoreManager.Instance.GetTripHero())
                {
                    if (character.IsDead) continue;
                    rpnList.ForEach(r => { r.Execute(character, null); });
                }
            }

            optionMain.SetConfig(option, index);

            // A new Approach option plays the effect on every Fight card and records its key under
            // that card's slot.
            if (option.explore_stationed == e_ExploreStationed.Approach)
            {
                for (var i = 0; i < options.Count; i++)
                {
                    var exploreOption = options[i];
                    if (exploreOption == null) continue;

                    if (exploreOption.config.explore_type == e_ExploreType.Fight)
                    {
                        exploreOption.PlayEffect();
                        store.approachEffectOptionKey[i].Add(option.key);
                    }
                }
            }

            // This search includes the card just placed. If any Approach option is present and the
            // new card is a Fight option, the new card plays the effect and records all their keys
            // under its own slot.
            var optionWithApproach = options.FindAll(o => o != null && o.config.explore_stationed == e_ExploreStationed.Approach);
            if (optionWithApproach.Count > 0)
            {
                var o = options[index];
                if (o.config.explore_type == e_ExploreType.Fight)
                {
                    o.PlayEffect();
                    optionWithApproach.ForEach(a =>
                    {
                        store.approachEffectOptionKey[index].Add(a.config.key);
                    });
                }
            }

            store.Change = true;
            optionMain.FadeIn();
            SuperTimer.SetFramer(CheckLocker);
        }
    }

    private void CheckLocker()
    {
        // Locking is all or nothing: if any slot holds a locker option, every card is locked. The
        // locker card ignores the setter.
        var hasLock = pos.Exists(p =>
        {
            var exploreOption = p.GetComponentInChildren<Option>();
            if (exploreOption == null) return false;
            return exploreOption.config.locker;
        });

        pos.ForEach(p =>
       {
           var exploreOption = p.GetComponentInChildren<Option>();
           if (exploreOption == null) return;
           exploreOption.Locked = hasLock;
       });
    }

    private bool checkEmpty;

    private void LateUpdate()
    {
        if (!checkEmpty) return;
        var noOptions = true;
        foreach (var p in pos)
        {
            if (p.childCount > 0)
            {
                noOptions = false;
                break;
            }
        }

        // Every slot is empty here, so the leave option goes into slot 1. This requires at least
        // two slots. Its card then fills pos[1], so the check stops firing.
        if (noOptions)
        {
            var option = SuperConfig.ConfigDataBase<c_ExploreOption>.Get("option_离开");
            var go = SuperResource.GetInstance("Option");
            SuperTool.SetParentReset(go.transform, pos[1]);
            var optionMain = go.GetComponent<Option>();
            optionMain.SetConfig(option, 1);
            optionMain.FadeIn();
            SuperTimer.SetFramer(CheckLocker);
        }
    }
}
