/*
 * Runs the in-battle settings panel as a scene singleton that starts hidden. Opening it syncs the
 * sound toggle with the saved setting, shows the backtrack or retreat button depending on whether
 * the battle is an attack and on the matching unlock, and writes the active win and lose
 * conditions. The sound toggle writes to the shared setting and mutes both audio managers. Retreat
 * asks for confirmation and, when the battle bag holds smoke bombs, spends all of them before
 * returning to the city.
 */
using SuperUI;

using UnityEngine;
using UnityEngine.UI;

public class BattleSetting : MonoBehaviour
{
    private static BattleSetting _instance;
    public static BattleSetting Instance
    {
        get
        {
            return _instance;
        }
    }

    public GameObject settingBroad;
    public SuperTrigger soundTrigger;
    public Text victoryFailureCondition;
    public GameObject fallBackBt;
    public GameObject backBt;

    /// <summary>
    /// A second copy destroys its own GameObject and keeps the first instance, so Instance always
    /// points at the earliest one.
    /// </summary>
    private void Awake()
    {
        if (_instance != null && _instance.gameObject != null)
        {
            Debug.LogWarning(string.Format("出现多个对象\nError@{0}", typeof(BattleSetting)));
            Destroy(this.gameObject);
            return;
        }
        _instance = this.GetComponent<BattleSetting>();
        // The panel begins hidden whenever the singleton is first set up.
        Close();
    }

    public bool IsShow
    {
        get { return settingBroad.activeSelf; }
    }

    public void Open()
    {
        settingBroad.SetActive(true);
        // The toggle shows sound on as the inverse of the stored soundOff flag.
        soundTrigger.IsOn = !GameManager.Instance.setting.soundOff;
        SetCondition();
        // In an attack battle only backtracking can be offered, unless it is locked; otherwise
        // only retreat can, unless fallBack is locked.
        if (StoreManager.Instance.storeAttackData.isAttack)
        {
            backBt.gameObject.SetActive(!Locker.Instance.IsLock("backtracking"));
            this.fallBackBt.gameObject.SetActive(false);
        }
        else
        {
            backBt.gameObject.SetActive(false);
            fallBackBt.gameObject.SetActive(!Locker.Instance.IsLock("fallBack"));
        }
    }

    private void SetCondition()
    {
        // Conditions come from the currently active events, split by event type into win and lose
        // lists.
        var events = EventManager.Instance.GetActiveEvent();
        var winList = events.FindAll(e => e.config.event_type == LegendWarProConfigCenter.e_EventType.Win);
        var loseList = events.FindAll(e => e.config.event_type == LegendWarProConfigCenter.e_EventType.Lose);
        var sb = new System.Text.StringBuilder();
        // Output is rich text: an orange win heading, then its numbered lines in size 30, then the
        // same in red for losing.
        sb.AppendLine(string.Format("<color=orange>{0}</color>", SuperConfig.ConfigDataBase<LegendWarProConfigCenter.c_Language>.Get("text_胜利")));
        sb.Append("<size=30>");
        // With no active events of a kind, a single ??? line stands in for the list.
        if (winList.Count <= 0)
        {
            sb.AppendLine("???");
        }
        else
        {
            for (int i = 0; i < winList.Count; i++)
            {
                // Lines are numbered from 1, so two win events give "1. …" and "2. …".
                sb.AppendLine(string.Format("{0}. {1}", i + 1, winList[i].config.arg_lag2));
            }
        }
        sb.AppendLine("</size>");
        sb.AppendLine(string.Format("<color=red>{0}</color>", SuperConfig.ConfigDataBase<LegendWarProConfigCenter.c_Language>.Get("text_失败")));
        sb.Append("<size=30>");
        if (loseList.Count <= 0)
        {
            sb.AppendLine("???");
        }
        else
        {
            for (int i = 0; i < loseList.Count; i++)
            {
                sb.AppendLine(string.Format("{0}. {1}", i + 1, loseList[i].config.arg_lag2));
            }
        }
        sb.AppendLine("</size>");
        victoryFailureCondition.text = sb.ToString();
    }

    public void Close()
    {
        SuperTimer.SetFramer(() => settingBroad.SetActive(false), 2);
    }

    /// <summary>
    /// Stores the inverse of isOn, flags the setting as changed, then applies the same mute to
    /// music and sound effects.
    /// </summary>
    public void OnSound(bool isOn)
    {
        var setting = GameManager.Instance.setting;
        setting.soundOff = !isOn;
        setting.Change = true;
        BGMMgr.Instance.Mute = setting.soundOff;
        SoundMgr.Instance.Mute = setting.soundOff;
    }

    public void FallBack()
    {
        Close();
        var bag = BagManager.Instance.GetBag("battle");
        // The smoke-bomb prompt takes priority, and confirming it removes every smoke bomb in the
        // battle bag before leaving.
        if (bag.GetAllItem(false).Exists(it => it.GetConfig().item_type == LegendWarProConfigCenter.e_ItemType.SmokeBomb))
        {
            MsgBox.Instance.Ask("text_撤退提示3", () =>
            {
                bag.GetAllItem(false).FindAll(it => it.GetConfig().item_type == LegendWarProConfigCenter.e_ItemType.SmokeBomb).ForEach(r =>
                {
                    bag.RemoveItem(r, true);
                });
                ExploreManager.BackToCity(true);
            });
            // Returning here keeps the plain retreat prompt from also being shown.
            return;
        }
        MsgBox.Instance.Ask("text_撤退提示2", () =>
         {
             ExploreManager.BackToCity(true);
         });
    }
    public void OnBacktracking()
    {
        BacktrackingUi.Instance.Open();
    }
    public void OnRestart()
    {
    }

}
