/*
 * Fills an equipment detail panel with the item's icon, name, one row per stat range, the required
 * level and the position restriction text. Set clears the panel first, so reused templates never
 * stack old rows.
 */
using LegendWarProConfigCenter;
using UnityEngine;
using UnityEngine.UI;

public class EqpTemplate : MonoBehaviour
{
    public Transform iconPos;
    public Text eqpName;
    public Transform pros;
    public Text limit;
    public Text lvLimit;

    public void Clear()
    {
        iconPos.Clear();
        eqpName.text = "";
        pros.Clear();
        lvLimit.text = "";
        limit.text = "";
    }

    public void Set(c_Item config)
    {
        // Clear runs before the type check, so a non-equipment item leaves the panel blank and
        // then throws.
        Clear();
        if (config.item_type != e_ItemType.Eqp)
        {
            throw new System.ArgumentException();
        }
        SuperTool.SetParentReset(SuperResource.GetInstance(config.icon).transform, iconPos);
        eqpName.text = config.name.ToString();
        c_Eqp conf = config.arg_eqp;
        // propertys and values are read in parallel; each values entry holds [min, max].
        for (int i = 0; i < conf.propertys.Count; i++)
        {
            var o = SuperResource.GetInstance("额外属性");
            ExtraPro ex = o.GetComponent<ExtraPro>();
            ex.SetColor(1);
            float min = conf.values[i][0];
            float max = conf.values[i][1];
            // The bounds are truncated, not rounded, so [3.7, 8.2] shows as "3 ~ 8".
            ex.proText.text = SuperConfig.ConfigDataBase<c_Language>.Get(conf.propertys[i].ToString()) + "  " + (int)min + " ~ " + (int)max;
            ex.proText.fontSize = 23;
            SuperTool.SetParentLocal(o.transform, pros);
        }
        lvLimit.text = c_Language._("text_require_lv").Replace("%lv%", conf.level.ToString());
       
        limit.text = EqpInf.GetLimit(conf.position_restriction);

    }
}
