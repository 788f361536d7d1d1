/*
 * Fills the soul module tooltip. It places a module icon and writes the name, level requirement
 * and three headline stats. It then adds one row for each nonzero property in the base, extra and
 * inherent sets, plus rows for skill-level affixes and passive affixes. Finally it sets its own
 * height from the row container. The coroutine yields several frames so that spawned objects are
 * laid out before their sizes are read. SimpleInform waits on it before aligning the panel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using LegendWarProConfigCenter;
using SuperConfig;

public class SoulModuleInf : MonoBehaviour
{
    public Transform iconPos;
    public Text itemName;
    public Text jin;
    public Text po;
    public Text hun;
    public Text lv;
    public Transform extraPro;

    /// <summary>
    /// Indexed directly by module.quality, so it needs an entry for every quality value a module
    /// can have.
    /// </summary>
    public Color[] qualityColor;

    /// <summary>
    /// Entry 0 is used when no hero is selected or the selected hero's level reaches module.Lv;
    /// entry 1 is used when the hero's level is lower.
    /// </summary>
    public Color[] lvColors;

    public GameObject halvingLine;

    /// <summary>
    /// The properties that can become rows, in display order. Spirit, Vigor and Soul are not listed
    /// because they go into the jin, po and hun fields instead.
    /// </summary>
    public static e_GameProperty[] basePro = new e_GameProperty[]
    {
        e_GameProperty.Physical,e_GameProperty.Magic,e_GameProperty.Defense,e_GameProperty.Resistance,e_GameProperty.Lucky,
        e_GameProperty.Speed,e_GameProperty.MoveCost,e_GameProperty.MaxHp,e_GameProperty.MaxMp,e_GameProperty.BaseDamage
    };

    public IEnumerator Init(SoulModule module)
    {
        // Fixed height of the header part. The final height is sizeY + extraPro height + 30; for
        // example, 200 of rows gives 366.
        int sizeY = 136;
        // Both containers are cleared first so a reused panel does not keep the previous module's
        // icon and rows.
        iconPos.Clear();
        extraPro.Clear();
        GameObject moduleObject = SuperResource.GetInstance("魂块");
        moduleObject.transform.SetParentReset(iconPos);
        SoulModuleObject smo = moduleObject.GetComponent<SoulModuleObject>();
        smo.Init(module,true);
        yield return SuperTimer.WaitFrame(2);
        smo.transform.localPosition = smo.transform.localPosition.SetZ(0);
        this.itemName.text = module.config.name.ToString();
        this.itemName.color = this.qualityColor[module.quality];
        this.lv.text = LegendWarProConfigCenter.c_Language._("text_lv_limit").Replace("%lv%",module.Lv.ToString());
        Color c;
        if (HeroBoxInHall.Selected == null)
        {
            c = this.lvColors[0];
        }
        else
        {
            c = HeroBoxInHall.Selected.character.Level >= module.Lv ? this.lvColors[0] : this.lvColors[1];
        }
        this.lv.color = c;
        yield return SuperTimer.WaitFrame(1);
        this.jin.text = module.baseProperty[e_GameProperty.Spirit].ToString("F0");
        this.po.text = module.baseProperty[e_GameProperty.Vigor].ToString("F0");
        this.hun.text = module.baseProperty[e_GameProperty.Soul].ToString("F0");
        // Counts every added row; only whether it is zero matters, because it decides whether the
        // halving line is shown.
        int proCount = 0;
        foreach (e_GameProperty p in basePro)
        {
            // Values within 0.001 of zero count as absent, so 0.0005 gets no row while -0.05 does.
            // The Contains test is always true here, since p comes from basePro itself.
            if (basePro.Contains(p) && Mathf.Abs(module.baseProperty[p]) > 0.001f)
            {
                proCount++;
                GameObject rowObj = SuperResource.GetInstance("额外属性");
                ExtraPro row = rowObj.GetComponent<ExtraPro>();
                row.SetColor(0);
                // Base rows use colour 0 and always format as percentages, extra rows use colour 1
                // and also force percent, and inherent rows use colour 2 and go through
                // c_Parameters.IsPercent.
                row.proText.text = SuperConfig.ConfigDataBase<c_Language>.Get(p.ToString()) + "   " + this.ProTrans(p,module.baseProperty[p],true);
                rowObj.transform.SetParentReset(extraPro);
            }
        }
        foreach (e_GameProperty p in basePro)
        {
            if (basePro.Contains(p) && Mathf.Abs(module.extraProperty[p]) > 0.001f)
            {
                proCount++;
                GameObject rowObj = SuperResource.GetInstance("额外属性");
                ExtraPro row = rowObj.GetComponent<ExtraPro>();
                row.SetColor(1);
                row.proText.text = SuperConfig.ConfigDataBase<c_Language>.Get(p.ToString()) + "   " + this.ProTrans(p,module.extraProperty[p],true);
                rowObj.transform.SetParentReset(extraPro);
            }
        }
        foreach (e_GameProperty p in basePro)
        {
            if (basePro.Contains(p) && Mathf.Abs(module.inherentProperty[p]) > 0.001f)
            {
                proCount++;
                GameObject rowObj = SuperResource.GetInstance("额外属性");
                ExtraPro row = rowObj.GetComponent<ExtraPro>();
                row.SetColor(2);
                row.proText.text = SuperConfig.ConfigDataBase<c_Language>.Get(p.ToString()) + "   " + this.ProTrans(p,module.inherentProperty[p],false);
                rowObj.transform.SetParentReset(extraPro);
            }
        }
        // One row per lvDic entry, filled with the key's name and the value rounded to a whole
        // number.
        foreach (var kv in module.lvDic)
        {
            proCount++;
            GameObject rowObj = SuperResource.GetInstance("传奇词缀");
            ExtraPro row = rowObj.GetComponent<ExtraPro>();
            row.SetColor(2);
            row.proText.text = LegendWarProConfigCenter.c_Language._("text_skill_lv_affixs").Replace("<talent_name>",kv.Key.name.ToString()).Replace("<num>",kv.Value.ToString("F0"));
            rowObj.transform.SetParentReset(extraPro);
        }
        foreach (var affix in module.passiveAffixs)
        {
            proCount++;
            GameObject rowObj = SuperResource.GetInstance("传奇词缀");
            ExtraPro row = rowObj.GetComponent<ExtraPro>();
            row.SetColor(2);
            row.proText.text = $"{affix.desc}";
            rowObj.transform.SetParentReset(extraPro);
        }

        // Three frames pass before extraPro's sizeDelta is read, so it reflects the rows just
        // added.
        yield return SuperTimer.WaitFrame(3);
        this.halvingLine.SetActive(proCount > 0);
        RectTransform rt = this.transform as RectTransform;
        float size = (extraPro as RectTransform).sizeDelta.y;
        rt.sizeDelta = rt.sizeDelta.SetY(sizeY + size + 30);
    }

    /// <summary>
    /// Adds "+" only for positive values; zero and negative values get no extra sign. For example,
    /// 0.15 as a percent gives "+15%", -3 flat gives "-3", and 0.004 as a percent rounds to "+0%".
    /// </summary>
    string ProTrans(e_GameProperty p,float v,bool forcePercent = false)
    {
        if (forcePercent || c_Parameters.IsPercent(p))
        {
            return (v > 0 ? "+" : "") + (v*100f).ToString("F0") + "%";
        }
        return (v > 0 ? "+" : "") + v.ToString("F0");
    }
}
