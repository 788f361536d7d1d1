/*
 * Shows an equipment item's icon; any other item type throws ArgumentException before the icon
 * container is touched.
 */
using LegendWarProConfigCenter;
using UnityEngine;
using UnityEngine.UI;

public class EqpSelectItem : MonoBehaviour
{
    public Transform icon;
    public c_Item config;

    public void Init(c_Item config)
    {
        this.config = config;
        if (config.item_type != e_ItemType.Eqp)
        {
            throw new System.ArgumentException();
        }
        icon.Clear();
        SuperTool.SetParentReset(SuperResource.GetInstance(config.icon).transform, icon);
    }

}
