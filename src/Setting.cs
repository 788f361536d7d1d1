/*
 * Runs the main settings panel as a scene singleton; it syncs the sound toggle, shows backtracking
 * only when unlocked, and handles sound, restart, help and backtrack buttons.
 */
using SuperUI;

using UnityEngine;
using UnityEngine.UI;

public class Setting : MonoBehaviour
{
    private static Setting _instance;
    public static Setting Instance
    {
        get
        {
            return _instance;
        }
    }

    public GameObject settingBroad;
    public SuperTrigger soundTrigger;
    public SuperButton backtracking;
    /// <summary>
    /// A duplicate destroys its own GameObject; unlike the battle panel, this one is not hidden at
    /// startup.
    /// </summary>
    private void Awake()
    {
        if (_instance != null && _instance.gameObject != null)
        {
            Debug.LogWarning(string.Format("出现多个对象\nError@{0}", typeof(Setting)));
            Destroy(this.gameObject);
            return;
        }
        _instance = this.GetComponent<Setting>();
    }

    /// <summary>
    /// The toggle shows the inverse of the saved soundOff flag, and backtracking is shown only if
    /// "backtracking" is not locked.
    /// </summary>
    public void Open()
    {
        settingBroad.SetActive(true);
        soundTrigger.IsOn = !GameManager.Instance.setting.soundOff;
        backtracking.gameObject.SetActive(!Locker.Instance.IsLock("backtracking"));
    }

    public void Close()
    {
        settingBroad.SetActive(false);
    }

    public void OnSound(bool isOn)
    {
        var setting = GameManager.Instance.setting;
        setting.soundOff = !isOn;
        setting.Change = true;
        BGMMgr.Instance.Mute = setting.soundOff;
        SoundMgr.Instance.Mute = setting.soundOff;
    }

    /// <summary>
    /// The panel closes first, then the restart only happens if the warning prompt is confirmed.
    /// </summary>
    public void OnRestart()
    {
        Close();
        // On confirmation, returns to login, clears backtracking, adds one to the restart count
        // and commits the statistics.
        MsgBox.Instance.AskWithWarning("text_重新开始提示", () =>
        {
            GameManager.Instance.BackToLogin(true);
            Backtracking.Instance.Clear();
            DataStatistics.Instance.recorder.restartCount++;
            DataStatistics.Instance.Commit(false);
        });
    }

    public void OnHelpBtn()
    {
        HelpMgr.Instance.Open();
    }

    public void OnBacktracking()
    {
        BacktrackingUi.Instance.Open();
    }
}
