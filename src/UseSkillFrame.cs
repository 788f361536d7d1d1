/*
 * Drives one skill button. Init shows the icon, the shortcut number and the cost type. Update
 * refreshes the cooldown fill and the red mask every frame, and the input handlers either use the
 * skill or open its info popup.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UseSkillFrame : MonoBehaviour {
    public Transform iconPos;
    //冷却遮罩
    public Image cdImage;
    public GameObject redMask;
    public Text shortcutKey;
    public GameObject[] costType;
    public GameObject costFrame;
    private ActiveSkill skill;

    public void Init(ActiveSkill skill, int shortcut)
    {
        this.skill = skill;
        SuperTool.Clear(iconPos);
        SuperTool.SetParentLocal(SuperResource.GetInstance(skill.config.icon).transform, iconPos);
        shortcutKey.text = shortcut.ToString();
        foreach (var item in costType)
        {
            item.SetActive(false);
        }
        costFrame.SetActive(true);
        // Only the first non-zero cost is shown, checked in the order AP, MP, PP, HP. costType
        // needs at least four entries, and the frame hides when every cost is zero.
        if (skill.ApCost > 0){
            costType[0].SetActive(true);
            return;
        }
        if (skill.MpCost > 0){
            costType[1].SetActive(true);
            return;
        }
        if (skill.PpCost > 0){
            costType[2].SetActive(true);
            return;
        }
        if (skill.HpCost > 0){
            costType[3].SetActive(true);
            return;
        }
        costFrame.SetActive(false);
    }

    private void Update()
    {
        // A global cooldown fills the mask completely. Otherwise, a CurrentCd of 3 with a CoolDown
        // of 10 gives a fill of 0.3.
        if (skill.Gcd){
            cdImage.fillAmount = 1;
        } else if (skill.CurrentCd <= 0) {
            cdImage.fillAmount = 0;
        } else {
            cdImage.fillAmount = (float)skill.CurrentCd / skill.CoolDown;
        }
        redMask.SetActive(!skill.CheckCostLegitimacy(false));
    }

    public void UseSkill()
    {
        var cha = CharacterUnit.CurrentUnit;
        // The click is ignored when no unit is current or when the current unit cannot be
        // controlled.
        if (cha == null || !cha.CanControl){
            return;
        }
        cha.UseSkill(skill);
    }

    // 点击
    public void OnClick()
    {
        ClickMask.Click();
        UseSkill();
    }

    // 长按查看
    public void OnLongPress()
    {
        SimpleInform.Instance.Show(skill, transform as RectTransform);
    }

    // 鼠标经过
    public void MouseEnter(Vector2 a)
    {
        SimpleInform.Instance.ShowByMouseOver(skill, transform as RectTransform);
    }

    // 移出鼠标
    public void MouseExit(Vector2 a)
    {
        SimpleInform.Instance.CloseByMouseOver();
    }
}
