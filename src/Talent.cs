/*
 * Skill-tree node for one talent. Every enabled Talent joins the static talents list, selection is
 * exclusive across that list, and Select returns the first selected node. One Init serves a hero
 * Character with a required level; the other serves a c_PlayerUnit. Long press and hover forward
 * to SimpleInform with the owner's skill tree. CheckPlus schedules a pass that lights the plus
 * marker on talents whose cost the remaining amounts cover.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LegendWarProConfigCenter;

public class Talent : MonoBehaviour
{
    /// <summary>
    /// Membership follows OnEnable and OnDisable, so the list holds only enabled nodes, in the
    /// order they were enabled; AutoSelect indexes into that order.
    /// </summary>
    public readonly static List<Talent> talents = new List<Talent>();

    public Image[] images;
    public Text talentName;
    public Transform icon;

    public static Talent Select => talents.Find(t => t.IsSelect);

    public int[] cost;

    public GameObject puls;

    public bool IsSelect
    {
        set
        {
            // Selecting one node sets every other node to false through this same setter; the
            // false branch does not loop again, so the recursion goes only one level deep.
            if (value == true)
            {
                talents.ForEach(t =>
                {
                    if (t != this)
                    {
                        t.IsSelect = false;
                    }
                });
            }
            foreach (Image image in this.images)
            {
                image.color = value ? Color.white : Color.gray;
            }
            this.select = value;
        }
        get => this.select;
    }
    
    Character blow;

    c_PlayerUnit pu;

    /// <summary>
    /// Shared by all nodes and loaded by the first OnEnable; Init assigns it to the icon, so it is
    /// null for an icon set up before any Talent was enabled.
    /// </summary>
    static Material mat;

    Image iconImage;

    bool active;

    bool select;
    
    #region 数据

    public c_SkillContainer config;

    /// <summary>
    /// 需要对应等级
    /// </summary>
    public int reqireLv;

    #endregion

    /// <summary>
    /// Besides recolouring the name and icon, turning this on hides the plus marker.
    /// </summary>
    public bool Active
    {
        get => this.active;
        set
        {
            this.active = value;
            this.talentName.color = this.active ? Color.white : Color.gray;
            this.iconImage.color = this.active ? Color.white : Color.black;
            if(value == true)
                this.SetPlusShine(false);
            
        }
    }

    /// <summary>
    /// 对于武将
    /// </summary>
    public void Init(c_SkillContainer skillContainer,Character cha,int reqireLv, bool active = false)
    {
        // Hero overload: blow is set here, and OnLongPress, MouseEnter and CheckPlusShine read it.
        this.config = skillContainer;
        this.blow = cha;
        this.icon.Clear();
        GameObject icon = SuperResource.GetInstance(skillContainer.icon);
        icon.transform.SetParentLocal(this.icon);
        this.iconImage = icon.GetComponentInChildren<Image>();
        this.iconImage.material = mat;
        this.talentName.text = skillContainer.name.ToString();
        this.Active = active;
        this.reqireLv = reqireLv;
    }

    /// <summary>
    /// 对于村长
    /// </summary>
    public void Init(c_SkillContainer skillContainer,c_PlayerUnit pu, bool active = false)
    {
        // Player-unit overload: blow is not set here, so the hover and long-press handlers use
        // pu.skill_tree.
        this.config = skillContainer;
        this.pu = pu;
        this.icon.Clear();
        GameObject icon = SuperResource.GetInstance(skillContainer.icon);
        icon.transform.SetParentLocal(this.icon);
        this.iconImage = icon.GetComponentInChildren<Image>();
        this.iconImage.material = mat;
        this.talentName.text = skillContainer.name.ToString();
        this.Active = active;
        this.SetPlusShine(false);
        this.reqireLv = 9999;
    }

    /// <summary>
    /// An active talent never shows the plus marker, whatever shine says.
    /// </summary>
    public void SetPlusShine(bool shine)
    {
        if (this.Active == true)
        {
            this.puls.SetActive(false);
            return;
        }
        this.puls.SetActive(shine);
    }

    void OnEnable()
    {
        if (mat == null)
            mat = SuperResource.GetObject<Material>("Grey");
        talents.Add(this);
    }

    void OnDisable()
    {
        talents.Remove(this);
    }

    public void OnClick()
    {
        // Posted with DONT_REQUIRE_LISTENER, so the post is allowed when nothing listens for
        // MSG_Talent.Click.
        MessengerBulider.Post(MSG_Talent.Click,this,MessengerMode.DONT_REQUIRE_LISTENER);
    }

    /// <summary>
    /// A null blow marks a node set up through the player-unit Init, so pu's skill tree is used;
    /// otherwise the tree comes from the hero's player config.
    /// </summary>
    public void OnLongPress()
    {
        if (this.blow == null)
        {
            SimpleInform.Instance.Show(this,this.pu.skill_tree);
            return;
        }
        SimpleInform.Instance.Show(this,blow.config.GetPlayer().skill_tree);
    }

    public void MouseEnter(Vector2 a)
    {
        if (this.blow == null)
        {
            SimpleInform.Instance.ShowByMouseOver(this, this.pu.skill_tree);
            return;
        }
        SimpleInform.Instance.ShowByMouseOver(this,blow.config.GetPlayer().skill_tree);
    }

    public void MouseExit(Vector2 a)
    {
        SimpleInform.Instance.CloseByMouseOver();
    }

    /// <summary>
    /// Indexes the enable-order list; an index outside it throws.
    /// </summary>
    public static void AutoSelect(int index)
    {
        talents[index].OnClick();
    }

    /// <summary>
    /// Runs three frames later over whatever talents are registered then. The same array is passed,
    /// so changes made to left in the meantime are seen.
    /// </summary>
    public static void CheckPlus(int[] left)
    {
        SuperTimer.CoroutineStart(Wait(left));
    }

    /// <summary>
    /// A node without a hero (set up through the player-unit Init) or a required level above the
    /// hero's level means no marker. Otherwise all three amounts must
    /// cover the cost: left {5,3,0} against cost {2,3,1} fails on the third, so there is no shine.
    /// </summary>
    private void CheckPlusShine(int[] left)
    {
        if (this.blow == null || this.reqireLv > this.blow.Level)
        {
            this.SetPlusShine(false);
            return;
        }
        bool shine = left[0] >= cost[0] && left[1] >= cost[1] && left[2] >= cost[2];
        this.SetPlusShine(shine);
    }

    static IEnumerator Wait(int[] left)
    {
        yield return SuperTimer.WaitFrame(3);
        foreach (Talent t in talents)
        {
            t.CheckPlusShine(left);
        }
    }
}
