/*
 * Builds the bottom hero boxes for the exploration party and tracks which one is selected. Show
 * clears the old boxes, then places a box for each of up to four trip heroes under the matching
 * pos slot and registers its trigger with the SuperToggleGroup. The chars and heroBox lists are
 * filled in the same order as the group's triggers, so CurrentCha and CurrentHeroBox both resolve
 * through group.TurnOnByIndex. Awake sets up the single instance and clears the slots.
 */
using SuperUI;
using System.Collections.Generic;
using UnityEngine;

public class ExploreCharacerManager : MonoBehaviour
{
    public static ExploreCharacerManager Instance { get { return _instance; } }
    static ExploreCharacerManager _instance;

    public List<Transform> pos;
    private readonly List<Character> chars = new List<Character>();
    public readonly List<HeroBoxBottom> heroBox = new List<HeroBoxBottom>();
    SuperToggleGroup group;

    void Awake()
    {
        if (_instance != null && _instance.gameObject != null)
        {
            Debug.LogWarning($"出现多个对象\nError@{typeof(ExploreCharacerManager)}");
            Destroy(gameObject);
            return;
        }
        _instance = GetComponent<ExploreCharacerManager>();
        Init();
    }

    void Init()
    {
        group = GetComponent<SuperToggleGroup>();
        Clear();
    }

    void Clear()
    {
        pos.ForEach(p =>
        {
            SuperTool.Clear(p);
        });
        // Clearing the group's triggers together with both lists keeps the trigger indexes and the
        // list indexes aligned.
        group.ClearTrigger();
        chars.Clear();
        heroBox.Clear();
    }

    public void Show()
    {
        Clear();
        List<Character> tripCharacter = StoreManager.Instance.GetTripHero();
        for (int i = 0; i < tripCharacter.Count; i++)
        {
            // At most four heroes are shown, and pos needs one slot for each shown hero, since
            // hero i goes under pos[i].
            if (i >= 4) break;
            Character character = tripCharacter[i];
            GameObject go = SuperResource.GetInstance("英雄框(底)");
            HeroBoxBottom box = go.GetComponent<HeroBoxBottom>();
            box.Init(character, group);
            SuperTool.SetParentReset(box.transform, pos[i]);
            group.AddTrigger(go.GetComponent<SuperTrigger>());
            chars.Add(character);
            this.heroBox.Add(box);
        }
    }

    /// <summary>
    /// This is valid only while the group's selected index falls inside chars, which is filled by
    /// Show.
    /// </summary>
    public Character CurrentCha { get { return chars[group.TurnOnByIndex]; } }
    public HeroBoxBottom CurrentHeroBox { get { return heroBox[group.TurnOnByIndex]; } }
}
