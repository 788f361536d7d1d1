/*
 * Writes a help entry's button label into every Text slot on the button.
 */
using UnityEngine;
using UnityEngine.UI;

public class HelpBtn : MonoBehaviour
{
    public Text[] text;

    public void Init(LegendWarProConfigCenter.c_Help config)
    {
        foreach (var item in text)
        {
            item.text = config.btn_text.ToString();
        }
    }
}
