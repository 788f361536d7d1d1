/*
 * Holds a fixed row of expedition slots for chosen heroes. Init creates maxCount empty slot icons
 * under the parent, and while enabled, a listener on hero box clicks fills or empties those slots.
 * Count and Characters are read straight from the slots each time they are used, so they always
 * match the current slot contents.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 出征
/// </summary>
public class TripList : MonoBehaviour
{
    /// <summary>
    /// Number of slots that hold a hero, not the number of slots.
    /// </summary>
    public int Count => heroIcon.Select(h => h.Character != null ? 1 : 0).Sum();

    public List<Character> Characters
    {
        get
        {
            List<Character> characters = new List<Character>();
            // Heroes come out in slot order, with empty slots skipped.
            heroIcon.Where(h => h.Character != null).ToList().ForEach(h => characters.Add(h.Character));
            return characters;
        }
    }

    /// <summary>
    /// 英雄位置信息
    /// </summary>
    private readonly List<TripHeroIcon> heroIcon = new List<TripHeroIcon>();

    /// <summary>
    /// 用来实例化的物体
    /// </summary>
    public GameObject ins;
    /// <summary>
    /// 用来实例化的父对象
    /// </summary>
    public Transform add;

    /// <summary>
    /// 初始化
    /// </summary>
    /// <param name="maxCount">英雄最多个数</param>
    public void Init(int maxCount)
    {
        // Removes the previous slots and their list entries so a repeated Init does not stack old
        // slots.
        SuperTool.Clear(add);
        heroIcon.Clear();
        for (int i = 0; i < maxCount; i++)
        {
            GameObject go = Instantiate(ins);
            SuperTool.SetParentReset(go.transform, add);
            go.SetActive(true);
            TripHeroIcon tripHeroIcon = go.GetComponent<TripHeroIcon>();
            heroIcon.Add(tripHeroIcon);
            // Every new slot starts empty.
            tripHeroIcon.Character = null;
        }
    }

    private void OnEnable()
    {
        MessengerBulider mb = new MessengerBulider(this);
        mb.AddListener<HeroBoxLeft, bool>("MSG_HeroBoxLeftClick", hb =>
        {
            // A box that is already on is handled as a deselect: every slot holding that hero is
            // emptied.
            if (hb.IsOn)
            {
                for (int i = 0; i < heroIcon.Count; i++)
                {
                    if (hb.cha == heroIcon[i].Character)
                        heroIcon[i].Character = null;
                }
                return true;
            }
            // Otherwise the hero goes into the lowest empty slot; with three slots and slot 0
            // taken, it lands in slot 1.
            int index = FindEmpty();
            if (index < 0)
            {
                Tip.Instance.Tips("text_trip_hero_full");
                // When no slot is free, the player sees the full tip and the handler returns false
                // instead of true.
                return false;
            }
            heroIcon[index].Character = hb.cha;
            return true;
        });
    }

    private int FindEmpty()
    {
        for (int i = 0; i < heroIcon.Count; i++)
        {
            if (heroIcon[i].Character == null)
                return i;
        }
        return -1;
    }

    private void OnDisable()
    {
        // Drops the listeners this object registered, so the next OnEnable registers them again
        // from scratch.
        MessengerBulider.DisposeWith(this, MessengerMode.DONT_REQUIRE_LISTENER);
    }
}
