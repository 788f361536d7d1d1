/*
 * Persistent singleton that sets up the app at startup. It caps the frame rate, fixes a 1280x720
 * window on Windows, loads the stored settings, and wipes all PlayerPrefs when the stored save
 * version differs from saveVer. After that it counts play time in ten-second steps and raises
 * onGameViewChange when the screen size changes. BackToLogin and OverflowProcessing work through
 * GameDispatcher and StoreManager.
 */
using LegendWarProConfigCenter;
using System.Collections.Generic;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public bool showFps = true;
    [Range(20, 60)] public int targetFrame = 30;
    public LanguageType languageType;
    public int saveVer;
    public System.Action onGameViewChange;
    float lastW;
    float lastH;
    public bool blackSheepWall;
    public bool skipPlot;
    StoreCore settingCore;
    public StoreUnitSetting setting;

    public static bool IsPhoneDevice { get; private set; }

    #region 单例模式
    private static GameManager _instance;

    public static GameManager Instance
    {
        get { return _instance; }
    }

    private void Awake()
    {
        // A second copy destroys itself before Init, so only the first instance sets the frame
        // rate, resolution and PlayerPrefs.
        if (_instance != null && _instance.gameObject != null)
        {
            Debug.LogWarning("出现多个对象" + "\nError@" + typeof(GameManager));
            Destroy(gameObject);
            return;
        }
        _instance = GetComponent<GameManager>();
        Init();
    }
    #endregion

    /// <summary>
    /// 游戏硬性退回登录界面
    /// </summary>
    /// <param name="clearData">是否清空全局内存</param>
    public void BackToLogin(bool clearData = false)
    {
        // This is ignored while another switch is running, and clearData only clears StoreManager
        // after the Login state's Enter has finished.
        GameDispatcher.Instance.Switch("Login", false, () =>
        {
            if (clearData)
                StoreManager.Instance.Clear();
        });
    }

    void Init()
    {
        SuperTimer.SetFps(targetFrame, showFps, 15);
        // Kept across scene loads, because every GameDispatcher switch loads a new scene.
        DontDestroyOnLoad(this);

        // True on every platform other than the Windows editor and Windows player, so only those
        // two get the fixed window below.
        IsPhoneDevice = Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.WindowsPlayer;
        if (!IsPhoneDevice)
        {
            Screen.SetResolution(1280, 720, false);
        }
        settingCore = new StoreCore("Setting");
        setting = settingCore.Get<StoreUnitSetting>("SettingUnit");
        LegendWarProConfigCenter.c_Language.languageType = languageType;
        //本地存储调整
        if (PlayerPrefs.GetInt("saveVer") != saveVer)
        {
            // GetInt returns 0 for a missing key, so with saveVer 0 a fresh install keeps its
            // prefs; with a stored 3 and a saveVer of 4, every key is deleted and 4 is written
            // back.
            PlayerPrefs.DeleteAll();
            PlayerPrefs.SetInt("saveVer", saveVer);
            PlayerPrefs.Save();
        }
        //数据统计
        DataStatistics.Instance.Commit();
    }

    void Start()
    {
        MessengerBulider bulider = new MessengerBulider(this);
        bulider.AddListener(MSG_StateEffetc.Forget, (Character character) =>
        {
            Tip.Instance.Tips("测试信息：" + character.Name + "无法反击", null);
        });
        bulider.AddListener(MSG_StateEffetc.Shudder, (Character character) =>
        {
            Tip.Instance.Tips("测试信息：" + character.Name + "无法攻击", null);
        });
        SuperTimer.CoroutineStart(GameTime());
    }

    System.Collections.IEnumerator GameTime()
    {
        while (true)
        {
            // WaitForSeconds uses scaled time, so totleTime grows by 10 per ten scaled seconds,
            // and Change marks the recorder as changed.
            yield return new WaitForSeconds(10);
            DataStatistics.Instance.recorder.totleTime += 10;
            DataStatistics.Instance.recorder.Change = true;
        }
    }
    void Update()
    {
    }

    void OnGUI()
    {
        // lastW and lastH start at 0, so the first OnGUI call always fires onGameViewChange once;
        // later calls fire only when the size really changes, even though OnGUI may run several
        // times a frame.
        if (lastW != Screen.width || lastH != Screen.height)
        {
            lastW = Screen.width;
            lastH = Screen.height;
            onGameViewChange?.Invoke();
        }
    }

    /// <summary>
    ///游戏存储内容过多，旧档放弃，读取新档，过渡设置存储，设置存储不做处理
    /// </summary>
    public void OverflowProcessing()
    {
        //内存清空
        StoreManager.Instance.OverflowProcessing();
        // Rewrites the current saveVer so the next Init finds a match and does not wipe
        // PlayerPrefs.
        PlayerPrefs.SetInt("saveVer", Instance.saveVer);
        PlayerPrefs.Save();
    }
}
