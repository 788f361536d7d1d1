/*
 * Skill bar of the battle screen. SetCharacter rebuilds it with one "UseSkillFrame" per active
 * skill of the unit that has just become active; the frames show shortcut keys 1 to 9 and 0, and
 * OnShortKey uses the skill of the frame under that key. Its end-of-turn button (OnSpaceButton)
 * acts as the Space key. Instance exists only in a battle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SkillManager : MonoBehaviour
{
    public static SkillManager Instance { get; private set; }
    public Transform framePos;
    readonly List<UseSkillFrame> frames = new List<UseSkillFrame>();

    private void Awake()
    {
        Instance = this;
    }

    public IEnumerator SetCharacter(Character cha)
    {
        SuperTool.Clear(framePos);
        frames.Clear();
        var skills = cha.ActiveSkills;
        for (int i = 0; i < skills.Count; i++)
        {
            var frame = SuperResource.GetInstance("UseSkillFrame").GetComponent<UseSkillFrame>();
            SuperTool.SetParentReset(frame.transform, framePos);
            frame.Init(skills[i], (i + 1) % 10);
            frames.Add(frame);
        }
        yield break;
    }

    /// <summary>
    /// Key 1 is the first frame, 0 the tenth.
    /// </summary>
    public void OnShortKey(int n)
    {
        int i = (n + 9) % 10;
        if (i < frames.Count)
            frames[i].UseSkill();
    }

    /// <summary>
    /// A view binds only to a component, so the button reaches KeyBoard through here.
    /// </summary>
    public void OnSpaceButton()
    {
        KeyBoard.Instance.OnSpaceButton();
    }
}
