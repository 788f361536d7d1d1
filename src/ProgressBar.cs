/*
 * Sets a bar's length to a fraction of its starting length, using a SpriteRenderer if one is
 * assigned and otherwise a UI RectTransform's width.
 */
using UnityEngine;

#pragma warning disable CS0169, CS0414, CS0649
#pragma warning restore IDE1006, IDE0044, IDE0051, IDE0060

public class ProgressBar : MonoBehaviour
{
    public SpriteRenderer bar;
    public RectTransform imageBar;
    public float initLength;

    private void Awake()
    {
        // A starting length of zero or less is taken from the current width, so either bar or
        // imageBar must be assigned.
        if (initLength <= 0)
        {
            initLength = bar != null ? bar.size.x : imageBar.sizeDelta.x;
        }
    }

    public void SetPercent(float percent)
    {
        // A NaN percent passes both checks unchanged, which is why the length is tested for NaN
        // below.
        if (percent > 1)
        {
            percent = 1;
        }
        else if (percent < 0)
        {
            percent = 0;
        }
        float barLength;
        if (bar != null)
        {
            // Example: initLength 2, percent 0.5 and a local x scale of 1 give a length of 1.
            barLength = initLength * percent * transform.localScale.x;
            if (float.IsNaN(barLength))
                barLength = 0;
            bar.size = SuperTool.SetX(bar.size, barLength);
        }
        else
        {
            barLength = initLength * percent * transform.localScale.x;
            if (float.IsNaN(barLength))
                barLength = 0;
            imageBar.sizeDelta = SuperTool.SetX(imageBar.sizeDelta, barLength);
        }
    }
}
