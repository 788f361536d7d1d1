/*
 * Singleton tooltip controller that owns six info panels found among its children: item, soul
 * module, talent, active skill, production and equipment. Each Show overload is the long-press
 * path: it turns on the baffle, sets longPress and starts a coroutine. Each ShowByMouseOver
 * overload is the hover path and sets mouseOver instead. The coroutine activates the matching
 * panel, waits for that panel's Init coroutine so the panel has its final size, then aligns it to
 * the source widget. Every close hides the baffle and parks and deactivates all panels; mouseEnter
 * records which path opened the panel last.
 */
using System.Collections;
using System.Collections.Generic;
using SuperConfig;
using UnityEngine;
using UnityEngine.UI;
using LegendWarProConfigCenter;

public class SimpleInform : MonoBehaviour
{
    private static SimpleInform _instance;
    public static SimpleInform Instance => _instance;

    private void Awake()
    {
        // Under Unity's equality a destroyed earlier instance compares equal to null, so it is
        // replaced; a live one makes this duplicate destroy itself.
        if (_instance != null && _instance.gameObject != null)
        {
            Debug.LogWarning("出现多个对象\nError@" + typeof(SimpleInform));
            Destroy(gameObject);
            return;
        }
        _instance = GetComponent<SimpleInform>();
        Init();
    }

    /// <summary>
    /// Every panel registered by Init; all close paths walk this list, so a panel missing from it
    /// would stay visible after a close.
    /// </summary>
    readonly List<GameObject> objects = new List<GameObject>();

    SoulModuleInf moduleInf;

    TalentInf talentInf;

    ActiveSkillInf activeSkillInf;

    ProductionInf productionInf;

    EqpInf eqpInf;

    /// <summary>
    /// GetComponentInChildren without arguments skips inactive children, so every panel must be
    /// active when Awake runs or its lookup returns null and the Add throws. Close then hides them
    /// all.
    /// </summary>
    void Init()
    {
        itemInf = GetComponentInChildren<ItemInf>();
        this.objects.Add(itemInf.gameObject);
        moduleInf = GetComponentInChildren<SoulModuleInf>();
        this.objects.Add(moduleInf.gameObject);
        talentInf = GetComponentInChildren<TalentInf>();
        this.objects.Add(talentInf.gameObject);
        activeSkillInf = GetComponentInChildren<ActiveSkillInf>();
        this.objects.Add(activeSkillInf.gameObject);
        productionInf = GetComponentInChildren<ProductionInf>();
        this.objects.Add(productionInf.gameObject);
        eqpInf = GetComponentInChildren<EqpInf>();
        this.objects.Add(eqpInf.gameObject);
        Close();
    }

    /// <summary>
    /// True only while both the long-press flag and the hover flag are set.
    /// </summary>
    public bool Display => this.longPress && this.mouseOver;

    bool longPress;

    bool mouseOver;

    /// <summary>
    /// Raised only by the long-press Show overloads and hidden by every close path; hover never
    /// touches it.
    /// </summary>
    public GameObject baffle;

    ItemInf itemInf;

    /// <summary>
    /// Hides everything immediately and clears both flags, without the mouseEnter check that Close
    /// applies.
    /// </summary>
    public void ForceClose()
    {
        this.baffle.SetActive(false);
        foreach (GameObject panel in this.objects)
        {
            // The panel is moved to y 10000 as well as deactivated, so it also sits off screen
            // until the next Align places it.
            panel.transform.position = panel.transform.position.SetY(10000);
            panel.SetActive(false);
        }
        this.mouseOver=false;
        this.longPress=false;
    }

    /// <summary>
    /// Does not close now: it hands Close(false) to SuperTimer.SetEndFramer, so the long-press
    /// close runs later than the call.
    /// </summary>
    public void Close()
    {
        SuperTimer.SetEndFramer(()=>this.Close(false));
    }

    public void CloseByMouseOver()
    {
        this.Close(true);
    }

    /// <summary>
    /// A close from one path is ignored if the panel was last opened by the other. For example,
    /// after a long-press Show sets mouseEnter to false, a hover exit reaches CloseByMouseOver,
    /// returns early, and the long-pressed panel stays. Only the flag for the closing path is
    /// cleared.
    /// </summary>
    void Close(bool mouseExit)
    {
        if (mouseExit && !this.mouseEnter || (!mouseExit && mouseEnter))
        {
            return;
        }
        this.baffle.SetActive(false);
        foreach (GameObject panel in this.objects)
        {
            panel.transform.position = panel.transform.position.SetY(10000);
            panel.SetActive(false);
        }
        if (mouseExit)
        {
            this.mouseOver = false;
        }
        else
        {
            this.longPress = false;
        }
    }

    /// <summary>
    /// True when the most recent Show came from hover, false when it came from a long press;
    /// Close(bool) uses it to pick which closes take effect.
    /// </summary>
    bool mouseEnter;

    public void Show(Goods item)
    {
        // mouseEnter is set before the coroutine starts, so a close in between is already judged
        // against the new path.
        this.mouseEnter = false;
        this.baffle.SetActive(true);
        SuperTimer.CoroutineStart(this.ShowItem(item));
        this.longPress = true;
    }

    public void ShowByMouseOver(Goods item)
    {
        this.mouseEnter = true;
        SuperTimer.CoroutineStart(this.ShowItem(item));
        this.mouseOver=true;
    }

    /// <summary>
    /// The panel is activated and given one frame before Init. Align runs only after Init's
    /// coroutine finishes, so it sees the panel's final size.
    /// </summary>
    IEnumerator ShowItem(Goods item)
    {
        RectTransform align = item.transform as RectTransform;
        this.itemInf.gameObject.SetActive(true);
        RectTransform rt = this.itemInf.transform as RectTransform;
        yield return SuperTimer.WaitFrame(1);
        yield return this.itemInf.Init(item.config);
        SuperTool.Align(rt,align);
    }

    public void Show(Item item)
    {
        this.mouseEnter = false;
        this.baffle.SetActive(true);
        SuperTimer.CoroutineStart(this.ShowItem(item));
        this.longPress = true;
    }

    public void ShowByMouseOver(Item item)
    {
        this.mouseEnter = true;
        SuperTimer.CoroutineStart(this.ShowItem(item));
        this.mouseOver=true;
    }

    /// <summary>
    /// Chooses the panel by item type. Soul modules get moduleInf with item.data.module, equipment
    /// gets eqpInf with the whole Item, and everything else gets itemInf.
    /// </summary>
    IEnumerator ShowItem(Item item)
    {
        RectTransform align = item.transform as RectTransform;
        {
            RectTransform rt;
            if (item.data.config.item_type == e_ItemType.SoulModule)
            {
                this.moduleInf.gameObject.SetActive(true);
                rt = this.moduleInf.transform as RectTransform;
                yield return SuperTimer.WaitFrame(1);
                yield return this.moduleInf.Init(item.data.module);
            }
            else if (item.data.config.item_type == e_ItemType.Eqp)
            {
                this.eqpInf.gameObject.SetActive(true);
                rt = this.eqpInf.transform as RectTransform;
                yield return SuperTimer.WaitFrame(1);
                yield return this.eqpInf.Init(item);
            }
            else
            {
                this.itemInf.gameObject.SetActive(true);
                rt = this.itemInf.transform as RectTransform;
                yield return SuperTimer.WaitFrame(1);
                yield return this.itemInf.Init(item);
            }
            SuperTool.Align(rt, align);
        }
    }

    public void Show(SoulModuleObject moduleObject)
    {
        this.mouseEnter = false;
        this.baffle.SetActive(true);
        SuperTimer.CoroutineStart(this.ShowModule(moduleObject));
        this.longPress = true;
    }

    public void ShowByMouseOver(SoulModuleObject moduleObject)
    {
        this.mouseEnter = true;
        SuperTimer.CoroutineStart(this.ShowModule(moduleObject));
        mouseOver = true;
    }

    IEnumerator ShowModule(SoulModuleObject moduleObject)
    {  
        this.moduleInf.gameObject.SetActive(true);
        RectTransform rt = this.moduleInf.transform as RectTransform;
        Transform align = moduleObject.transform as RectTransform;
        yield return SuperTimer.WaitFrame(1);
        yield return this.moduleInf.Init(moduleObject.module);
        SuperTool.Align(rt, align);
    }
    
    public void Show(Talent talent, c_SkillTree skillTree)
    {
        this.mouseEnter = false;
        this.baffle.SetActive(true);
        SuperTimer.CoroutineStart(this.ShowTalent(talent, skillTree));
        this.longPress = true;
    }

    public void ShowByMouseOver(Talent talent, c_SkillTree skillTree)
    {
        this.mouseEnter = true;
        SuperTimer.CoroutineStart(this.ShowTalent(talent, skillTree));
        mouseOver = true;
    }

    /// <summary>
    /// TalentInf.Init throws ArgumentException when the talent's config is not in skillTree.skills,
    /// so callers must pass the tree that owns the talent.
    /// </summary>
    IEnumerator ShowTalent(Talent talent, c_SkillTree skillTree)
    {
        this.talentInf.gameObject.SetActive(true);
        RectTransform rt = this.talentInf.transform as RectTransform;
        RectTransform align = talent.transform as RectTransform;
        yield return SuperTimer.WaitFrame(1);
        yield return this.talentInf.Init(talent.config,skillTree);
        SuperTool.Align(rt, align);
    }
    
    public void Show(ActiveSkill skill,RectTransform align)
    {
        this.mouseEnter = false;
        this.baffle.SetActive(true);
        SuperTimer.CoroutineStart(this.ShowSkill(skill,align));
        this.longPress = true;
    }

    public void ShowByMouseOver(ActiveSkill skill,RectTransform align)
    {
        this.mouseEnter = true;
        SuperTimer.CoroutineStart(this.ShowSkill(skill,align));
        mouseOver=true;
    }

    /// <summary>
    /// Unlike the other panels, this one is aligned to a rectangle supplied by the caller, and the
    /// camera found among the parents is passed to Align.
    /// </summary>
    IEnumerator ShowSkill(ActiveSkill skill,RectTransform align)
    {
        this.activeSkillInf.gameObject.SetActive(true);
        RectTransform rt = this.activeSkillInf.transform as RectTransform;
        yield return SuperTimer.WaitFrame(1);
        yield return this.activeSkillInf.Init(skill);
        Camera cam = GetComponentInParent<Camera>();
        SuperTool.Align(rt, align,cam);
    }

    /// <summary>
    /// Mines have only this long-press entry point and no hover overload.
    /// </summary>
    public void Show(e_Mine m,Transform align)
    {
        this.mouseEnter = false;
        this.baffle.SetActive(true);
        SuperTimer.CoroutineStart(this.ShowMine(m,align));
        this.longPress = true;
    }
    
    /// <summary>
    /// Unlike the other coroutines, this one does not wait a frame after activating the panel
    /// before Init starts.
    /// </summary>
    IEnumerator ShowMine(e_Mine m,Transform align)
    {  
        this.productionInf.gameObject.SetActive(true);
        RectTransform rt = this.productionInf.transform as RectTransform;
        yield return this.productionInf.Init(m);
        SuperTool.Align(rt, align);
    }
}
