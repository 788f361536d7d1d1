/*
 * Previews a pending HP change on a UI bar: Expected sizes a reduce or plus overlay to the
 * forecast fraction and blinks either the bar or that overlay, and Stop hides the overlays and
 * restores full opacity. Lengths are fractions of the bar's width captured in Start, and the
 * blinking is a coroutine owned by this component, so Stop and OnDisable can end it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using static SuperTimer;
using System;

public class HpDisplayWithImage : MonoBehaviour
{
    public RectTransform hpBar;
    public RectTransform plusBar;
    public RectTransform redusBar;

    /// <summary>
    /// Full width of hpBar at Start; every fraction divides by it, so the bar must be full length
    /// then.
    /// </summary>
    private float maxLen;
    void Start()
    {
        maxLen = hpBar.sizeDelta.x;
        plusBar.gameObject.SetActive(false);
        redusBar.gameObject.SetActive(false);
    }
    private void OnDisable()
    {
        SuperTimer.CoroutineStop(this, CoroutineStopMode.Normal);
    }
    public void Expected(float percnet)
    {
        // Example: maxLen 200 and a bar 160 wide give 0.8; a forecast of 0.5 sizes the reduce
        // overlay to 100 and blinks the bar itself, while 1.2 is clamped to 1 and fills the plus
        // overlay to 200.
        float curPercent = hpBar.sizeDelta.x / maxLen;
        if (Math.Abs(percnet - curPercent) < 0.001)
        {
            return;
        }
        // The last preview and its blink end before this one starts.
        Stop();
        if (curPercent > percnet)
        {
            //尝试强制大小
            float len = maxLen * percnet;
            if (len < 0)
            {
                len = 0;
            }
            redusBar.sizeDelta = redusBar.sizeDelta.SetX(len);
            redusBar.gameObject.SetActive(true);
            SuperTimer.CoroutineStart(Breath(hpBar), this, null);
        }
        else
        {
            if (percnet > 1) {
                percnet = 1;
            }
            plusBar.sizeDelta = plusBar.sizeDelta.SetX(maxLen * percnet);
            plusBar.gameObject.SetActive(true);
            SuperTimer.CoroutineStart(Breath(plusBar), this, null);
        }
    }

    IEnumerator Breath(RectTransform bar, float speed = 3)
    {
        Image img = bar.GetComponent<Image>();
        float alpha = 1;
        // Alpha bounces between 0 and 1 at speed per second; at the default 3, each fade takes a
        // third of a second.
        float changeSpeed = -speed;
        while (true)
        {
            alpha += changeSpeed * SuperTimer.DeltaTime;
            if (alpha < 0)
            {
                alpha = 0;
                changeSpeed *= -1;
            }
            else if (alpha > 1)
            {
                alpha = 1;
                changeSpeed *= -1;
            }
            if (img == null)
            {
                // Ends without error if the bar has no Image.
                yield break;
            }
            img.color = (Color)((Vector4)img.color).SetW(alpha);
            yield return SuperTimer.WaitFrame(1);
        }
    }

    public void Stop()
    {
        SuperTimer.CoroutineStop(this, CoroutineStopMode.Normal);
        plusBar.gameObject.SetActive(false);
        redusBar.gameObject.SetActive(false);
        Image img = hpBar.GetComponent<Image>();
        img.color = (Color)((Vector4)img.color).SetW(1);
    }
}
