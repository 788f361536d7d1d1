/*
 * Builds the rollback menu. Open reads the saved days from Backtracking and creates one button per
 * day. Each button asks for confirmation before rolling back to its day.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BacktrackingButton : MonoBehaviour
{
    public Text[] btText;

    private Action action;

    public void Init(int day, Action action)
    {
        foreach (var bt in btText)
        {
            // %n% becomes how many days ago the save was made and %m% the day itself; with Today
            // 12 and day 9, the text gets 3 and 9.
            bt.text = LegendWarProConfigCenter.c_Language._("text_btn_回溯按钮文本").Replace("%n%", (Daily.Instance.Today - day).ToString()).Replace("%m%", day.ToString());
        }
        this.action = action;
    }

    public void OnClick()
    {
        MsgBox.Instance.Ask("text_ask_时间回溯", () =>
        {
            action();
        });
    }
}

public class BacktrackingUi : MonoBehaviour
{
    #region 单件

    private static BacktrackingUi _instance;

    public static BacktrackingUi Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// A second instance destroys its own GameObject, while the first hides its container at
    /// startup.
    /// </summary>
    private void Awake()
    {
        if (_instance != null && _instance.gameObject != null)
        {
            Debug.LogWarning("出现多个对象\nError@" + typeof(BacktrackingUi));
            Destroy(gameObject);
            return;
        }
        _instance = GetComponent<BacktrackingUi>();
        Close();
    }

    #endregion

    public GameObject container;
    public Transform opPos;
    public GameObject simOps;

    public void Open()
    {
        container.SetActive(true);
        SuperTool.Clear(opPos);
        
        List<int> day;
        List<string> datas;
        Backtracking.Instance.GetStroeData(out day, out datas);
        // Stops one short of the end, so the most recent stored day never gets a button.
        for (int i = 0; i < day.Count - 1; i++)
        {
            var go = Instantiate(simOps);
            var btBack = go.GetComponent<BacktrackingButton>();
            // d copies the day so each closure keeps its own value instead of sharing the loop
            // index.
            var d = day[i];
            btBack.Init(day[i], () =>
            {
                Backtracking.Instance.BacktrackingTo(d);
            });
            go.SetActive(true);
            SuperTool.SetParentReset(go.transform, opPos);
        }
    }

    public void Close()
    {
        container.SetActive(false);
    }
}
