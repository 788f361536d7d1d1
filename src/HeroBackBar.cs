/*
 * Fills in the label from c_Language._ with the day count replacing %n%, then clones the template
 * headIcon once per character, sets its first child's Image to that character's face sprite and
 * parents it under pos.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class HeroBackBar : MonoBehaviour
{
    public Text text;
    public RectTransform pos;
    public GameObject headIcon;

    public void Init(int day, List<Character> cha)
    {
        text.text = LegendWarProConfigCenter.c_Language._("text_出征未回归").Replace("%n%", day.ToString());

        foreach (Character c in cha)
        {
            GameObject g = Instantiate(headIcon);
            g.SetActive(true);
            g.transform.GetChild(0).GetComponent<Image>().sprite = SuperResource.GetObject<GameObject>(c.config.Face).GetComponent<SpriteRenderer>().sprite;
            SuperTool.SetParentReset(g.transform, pos);
        }

        RectTransform rect = transform as RectTransform;
        // The bar's height is set inside the SuperTimer.SetFramer callback: the text height plus
        // the icon container height, with a negative sum clamped to 0.
        SuperTimer.SetFramer(() =>
        {
            float y = text.GetComponent<RectTransform>().sizeDelta.y + pos.sizeDelta.y;
            if (y < 0)
            {
                y = 0;
            }
            rect.sizeDelta = SuperTool.SetY(rect.sizeDelta, y);
        }, 1);


    }
}
