/*
 * Runs a dialogue box that follows a chain of c_Dialogue entries. Each new line is added below the
 * earlier lines, which turn grey, and the speaker's portrait goes on the side that speaker holds.
 * SetContent renders one entry, and Next fires the entry's battle event and then advances to
 * config.next or closes the box. Update grows the box to fit the text and, after a short delay,
 * reads Space or keypad Enter. Opening through IsShow takes a ClickLimit lock and sets Ai.Pause,
 * and closing releases both.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using LegendWarProConfigCenter;

public class DialogueManager : MonoBehaviour
{
    private static DialogueManager _instance;
    public static DialogueManager Instance => _instance;

    public Transform bg;
    //控制字数显示
    public Text content;
    public Transform p1;
    public Transform p2;
    public Transform diaBg;
    public RectTransform sizeControl;
    public GameObject aniTg;

    private bool isShow;
    public bool IsShow
    {
        get => isShow;
        set
        {
            // Opening resets the box height to the value captured in Init and clears old text and
            // portraits, so each conversation starts empty.
            if (value)
            {
                ClickLimit.AddLock(this);
                bg.gameObject.SetActive(true);
                currentHeight = initHeight;
                sizeControl.sizeDelta = sizeControl.sizeDelta.SetY(initHeight);
                Clear();
                Ai.Pause = true;
            }
            else
            {
                bg.gameObject.SetActive(false);
                // The unlock is deferred through SuperTimer.SetFramer instead of running here.
                // waitCount is set to zero so that the next opening again waits before it accepts
                // keys.
                SuperTimer.SetFramer(()=> { ClickLimit.UnLock(this,false); }, 5);
                Ai.Pause = false;
                waitCount = 0;
            }
            isShow = value;
        }
    }

    float initHeight;
    float currentHeight;
    RectTransform contentRectTransform;
    private readonly List<string> contents = new List<string>();
    private bool showLeft;
    private bool ShowLeft
    {
        get => showLeft;
        set
        {
            // Only the sign of diaBg's x scale changes, which flips the box horizontally. The
            // images on the speaking side turn white and those on the other side turn gray.
            float scale = Mathf.Abs(diaBg.localScale.x);
            diaBg.localScale = diaBg.localScale.SetX(value ? scale : -scale);
            var p1Images = p1.GetComponentsInChildren<Image>();
            var p2Images = p2.GetComponentsInChildren<Image>();
            if (value){
                foreach (var item in p1Images)
                {
                    item.color = Color.white;
                }
                foreach (var item in p2Images)
                {
                    item.color = Color.gray;
                }
            }
            else{
                foreach (var item in p1Images)
                {
                    item.color = Color.gray;
                }
                foreach (var item in p2Images)
                {
                    item.color = Color.white;
                }
            }
            showLeft = value;
        }
    }
    private string lastMark;
    private c_Dialogue config;
    private int waitCount;

    private void Awake()
    {
        if (_instance != null && _instance.gameObject != null) {
            Debug.LogWarning("出现多个对象\nError@" + typeof(DialogueManager));
            Destroy(gameObject);
            return;
        }
        _instance = GetComponent<DialogueManager>();
        Init();
    }

    private void Init()
    {
        contentRectTransform = content.transform as RectTransform;
        initHeight = sizeControl.sizeDelta.y;
        Clear();
        if(IsShow){
            IsShow = false;
        }
    }

    //确定头像区域，并且设置朝向
    private Transform ChangeOrientation(string markStr)
    {
        // After Clear, the first speaker always goes on the left (p1). After that the side flips
        // only when the mark differs from the previous one, so marks a, a, b, a land on p1, p1,
        // p2, p1.
        if (lastMark == null){
            ShowLeft = true;
            lastMark = markStr;
            return p1;
        }
        else{
            if(lastMark!= markStr){
                ShowLeft = !ShowLeft;
            }
            lastMark = markStr;
            return ShowLeft ? p1 : p2;
        }
    }

    //清除
    public void Clear()
    {
        content.text = "";
        contents.Clear();
        SuperTool.Clear(p1);
        SuperTool.Clear(p2);
        ShowLeft = true;
        lastMark = null;
    }

    public void SetContent(c_Dialogue config)
    {
        if(config == null){
            IsShow = false;
            return;
        }
        this.config = config;

        aniTg.SetActive(config.next != null);

        if (!IsShow)
        {
            IsShow = true;
        }
        contents.Add(config.content.ToString());
        var img_p = ChangeOrientation(config.mark);
        SuperTool.Clear(img_p);
        SuperTool.SetParentLocal(SuperResource.GetInstance(config.face).transform, img_p);
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        // For lines A, B and C this builds <color=#808080>A, a blank line, B, a blank line,
        // </color>C. Earlier lines are grey and only the newest line uses the default colour.
        if(contents.Count == 1)
        {
            sb.Append(contents[0]);
        }
        else
        {
            sb.Append("<color=#808080>");
            for (int i = 0; i < contents.Count; i++)
            {
                if (i == contents.Count - 1)
                {
                    sb.Append("</color>");
                }
                sb.Append(contents[i]);
                if (i < contents.Count - 1)
                {
                    sb.Append("\r\n\r\n");
                }
            }
        }

        content.text = sb.ToString();
    }

    public void Next()
    {
        // The battle event is queued before the check on next, so the last entry's event still
        // fires as the box closes.
        if(config.battle_event != null)
        {
            EventManager.Instance.AddEvent(config.battle_event);
        }

        if (config.next == null)
        {
            IsShow = false;
            return;
        }

        SetContent(config.next);
    }

    void Update()
    {
        //对话区域大小同步
        float contentHeight = contentRectTransform.sizeDelta.y;
        // While the box is shown it only grows to match the text. Its height returns to the stored
        // value only when IsShow is set true again.
        if (contentHeight > this.currentHeight)
        {
            this.currentHeight = contentHeight;
            sizeControl.sizeDelta = sizeControl.sizeDelta.SetY(contentHeight);
            sizeControl.anchoredPosition = Vector2.zero;
        }

        if (IsShow){
            waitCount++;
            // waitCount counts frames since the box opened, so keys are ignored for the first 15
            // frames and accepted from the 16th frame on.
            if (waitCount > 15)
            {
                if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.KeypadEnter))
                {
                    Next();
                }
            }
        }
    }

    private void OnDestroy()
    {
        // Closing through the setter releases the click lock and Ai.Pause if the object is
        // destroyed in the middle of a dialogue.
        if (isShow)
        {
            IsShow = false;
        }
    }
}
