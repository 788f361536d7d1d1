/*
 * Plays a plot config as a sequence of frames, each with text and an optional background picture,
 * over a black overlay. Play fades the overlay in and shows frame 0. Each accepted click runs
 * Outro, which fades out the current frame and either shows the next one through Intro or, after
 * the last text, fades the overlay out, hides the container and calls the callback. canClick is
 * true only while a frame is fully shown, and it also drives the click-to-continue hint in Update.
 */
using LegendWarProConfigCenter;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PlotMgr : MonoBehaviour
{
    static PlotMgr _instance;
    public static PlotMgr Instance { get { return _instance; } }
    c_Plot config;

    public GameObject container;
    public Transform bgPos;
    public Image black;
    /// <summary>
    /// Target overlay alpha, taken from the Image colour set in the scene, so fades stop at that
    /// level rather than at full black.
    /// </summary>
    float blackAlphaCeiling;
    const float BlackAlphaDeltaSpeed = 3f;
    public Text text;
    const float TextAlphaDeltaSpeed = 1f;
    Image bgPic;
    const float BgAlphaDeltaSpeed = 2f;
    bool canClick = false;

    /// <summary>
    /// Blocks a second Play while one is opening; it is cleared once the first frame has faded in,
    /// not when the plot ends.
    /// </summary>
    public bool played = false;
    public Text clickToContinue;
    float clickToContinueAlpha;
    float changeSpeed = 1;

    private void Awake()
    {
        if (_instance != null && _instance.gameObject != null)
        {
            Debug.LogWarning("出现多个对象" + "\nError@" + typeof(PlotMgr));
            Destroy(gameObject);
            return;
        }
        _instance = GetComponent<PlotMgr>();
        Init();
    }

    void Init()
    {
        // Must be read before Restores sets the alpha to 0.
        blackAlphaCeiling = black.color.a;
        this.Restores();
        container.SetActive(false);
        clickToContinueAlpha = clickToContinue.color.a;
    }

    void Restores()
    {
        black.color = black.color.SetAlpha(0);
        bgPos.Clear();
        text.text = "";
    }

    private void Update()
    {
        if (canClick)
        {
            // The hint fades in at changeSpeed per second and out five times faster, clamped to
            // the range 0 to 1.
            clickToContinueAlpha += changeSpeed * SuperTimer.DeltaTime;
            if (clickToContinueAlpha > 1)
                clickToContinueAlpha = 1;
        }
        else
        {
            clickToContinueAlpha -= changeSpeed * SuperTimer.DeltaTime * 5;
            if (clickToContinueAlpha < 0)
                clickToContinueAlpha = 0;
        }
        clickToContinue.color = clickToContinue.color.SetAlpha(clickToContinueAlpha);
    }

    public IEnumerator Play(c_Plot config, Action playBack = null)
    {
        // Nothing plays, and playBack is never invoked, when skipPlot is set or a Play is already
        // opening.
        if (GameManager.Instance.skipPlot || played)
            yield break;
        played = true;
        this.config = config;
        container.SetActive(true);
        this.playBack = playBack;

        Restores();
        canClick = false;
        frame = 0;
        float alpha = 0;
        // The alpha rises at 3 per second from 0, so a ceiling of 0.6 takes about 0.2 s; the last
        // step can overshoot the ceiling slightly.
        while (black.color.a < blackAlphaCeiling)
        {
            alpha += BlackAlphaDeltaSpeed * SuperTimer.DeltaTime;
            black.color = black.color.SetAlpha(alpha);
            yield return SuperTimer.WaitFrame(1);
        }

        string texts, pics;
        this.GetFrame(frame, out texts, out pics);
        yield return Intro(texts, pics);
        played = false;
    }

    void GetFrame(int index, out string txt, out string pic)
    {
        // Past the last text, txt is null, which Outro treats as the end of the plot; pics may be
        // missing or shorter than texts.
        if (index >= config.texts.Count)
            txt = null;
        else
            txt = config.texts[index].ToString();
        if (config.pics == null || index >= config.pics.Count)
            pic = null;
        else
            pic = config.pics[index];
    }

    IEnumerator Intro(string txt, string pic)
    {
        canClick = false;

        float picT = 0, textT = 0;

        text.text = txt;
        // Without a picture, the previous background stays as it is.
        if (!string.IsNullOrEmpty(pic))
        {
            bgPos.Clear();
            GameObject picObj = SuperResource.GetInstance(pic);
            bgPic = picObj.GetComponent<Image>();
            picObj.transform.SetParentReset(bgPos);
            // The picture fades in over about 0.5 s, then the text over about 1 s, before clicks
            // are accepted.
            while (picT < 1)
            {
                picT += BgAlphaDeltaSpeed * SuperTimer.DeltaTime;
                bgPic.color = bgPic.color.SetAlpha(picT);
                yield return SuperTimer.WaitFrame(1);
            }
        }
        while (textT < 1)
        {
            textT += TextAlphaDeltaSpeed * SuperTimer.DeltaTime;
            text.color = text.color.SetAlpha(textT);
            yield return SuperTimer.WaitFrame(1);
        }
        canClick = true;
    }

    int frame;
    Action playBack;
    IEnumerator Outro()
    {
        canClick = false;

        float picT = 1, textT = 1;
        string txt, pic;
        // Peeks at the next frame to decide whether the current picture fades out.
        this.GetFrame(frame + 1, out txt, out pic);

        while (textT > 0)
        {
            textT -= TextAlphaDeltaSpeed * SuperTimer.DeltaTime;
            text.color = text.color.SetAlpha(textT);
            yield return SuperTimer.WaitFrame(1);
        }
        // The picture fades only when the next frame brings its own picture or the plot ends, so
        // frames without a picture keep the last one.
        if (!string.IsNullOrEmpty(pic) || txt == null)
        {
            if (bgPic != null)
            {
                while (picT > 0)
                {
                    picT -= BgAlphaDeltaSpeed * SuperTimer.DeltaTime;
                    bgPic.color = bgPic.color.SetAlpha(picT);
                    yield return SuperTimer.WaitFrame(1);
                }
            }
        }
        if (txt == null)
        {
            // The overlay fades from the ceiling to 0, then the container hides and playBack runs.
            float alpha = blackAlphaCeiling;
            while (alpha > 0)
            {
                alpha -= BlackAlphaDeltaSpeed * SuperTimer.DeltaTime;
                black.color = black.color.SetAlpha(alpha);
                yield return SuperTimer.WaitFrame(1);
            }
            container.SetActive(false);
            playBack?.Invoke();
        }
        else
        {
            string nextTxt, nextPic;
            // frame advances only here, so it always points at the frame on screen.
            this.GetFrame(++frame, out nextTxt, out nextPic);
            yield return Intro(nextTxt, nextPic);
        }
    }

    public void OnClick()
    {
        // Ignored during fades, so a click cannot start a second Outro.
        if (!canClick) return;
        SuperTimer.CoroutineStart(Outro());
    }
}
