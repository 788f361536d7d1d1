/*
 * Keeps one cloud row per device in a Bmob table and pushes the locally stored GameDataRecorder
 * into it. On first access the singleton creates a persistent helper object and starts fetching
 * this device's row, creating the row if it is absent. It also loads the recorder from local
 * storage. Commit throttles, waits for the row fetch, serializes the recorder into the container's
 * LoginInf and submits it, while OnGetDone and OnCommit each retry a bounded number of times.
 * GameDataContainer caches the row's strings and stores them as gzip-compressed UTF-16 bytes, and
 * UpdateNotice copies a notice string into PlayerPrefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.SharpZipLib.GZip;
using UnityEngine;
using LitJson;
using cn.bmob.api;
using cn.bmob.io;
using cn.bmob.response;
using cn.bmob.http;
using cn.bmob.exception;

public class DataStatistics
{
    static DataStatistics _instance;

    /// <summary>
    /// Created lazily on first read; the protected constructor throws if a second instance is
    /// attempted.
    /// </summary>
    public static DataStatistics Instance
    {
        get { return _instance ?? (_instance = new DataStatistics()); }
    }
    public BmobUnity bmobUnity;
    public const string TableName = "UserData";//表名 控制台 创建表

    private const string AppKey = "YOUR_BMOB_APP_KEY"; //在控制台获取的应用秘钥
    private const string RestKey = "YOUR_BMOB_REST_KEY";   // 在控制台获取的应用秘钥

    private GameDataContainer dataContainer;
    private StoreCore storeCore;
    public GameDataRecorder recorder;

    public readonly string deviceId = SystemInfo.deviceUniqueIdentifier;//设备唯一标识
    protected DataStatistics()
    {
        if (_instance != null)
        {
            throw new ArgumentException("单利模式不能使用new，使用Instance访问唯一对象\nError@" + typeof(DataStatistics));
        }
        Init();
    }

    /// <summary>
    /// commiting is true from the start of an accepted AsyncCommit until OnCommit succeeds or gives
    /// up, so Commit calls arriving meanwhile end immediately.
    /// </summary>
    bool commiting ;
    int commitCount;
    bool commitSuccess;
    /// <summary>
    /// getCount counts failed row fetches; at 10 or more the fetch counts as abandoned, and
    /// AsyncCommit restarts it from zero.
    /// </summary>
    int getCount;
    bool initSuccess;
    const int ShortestInterval = 30;
    /// <summary>
    /// lastTime starts at DateTime's default value, so the first Commit always passes the 30-second
    /// throttle.
    /// </summary>
    DateTime lastTime;

    void Init()
    {
        // The helper GameObject survives scene loads, so the BmobUnity component that makes every
        // request stays alive.
        GameObject go = new GameObject("DataStatisticsHelper");
        UnityEngine.Object.DontDestroyOnLoad(go);
        bmobUnity = go.AddComponent<BmobUnity>();
        bmobUnity.initialize(AppKey, RestKey);
        // 获取当前用户的id的数据
        SuperTimer.CoroutineStart(GetTableData(OnGetDone));

        // The recorder is loaded from local storage regardless of the cloud fetch, so it is
        // assigned even if that fetch fails.
        storeCore = new StoreCore("LegendWarDataStatistics");
        recorder = storeCore.Get<GameDataRecorder>("GameDataRecorder");
    }

    /// <summary>
    /// Queries the GameNotice table for one row, making up to 10 attempts one second apart, and
    /// stops at the first attempt that returns a row. That row's text is saved under the
    /// PlayerPrefs key GameNotice. Both an error and an empty result count as failure, so done
    /// receives false after the tenth miss.
    /// </summary>
    public IEnumerator UpdateNotice(Action<bool> done = null)
    {
        bool s;
        bool wait;
        int count = 0;
        updatingNotice = true;
        while (true)
        {
            wait = true;
            s = false;
            var bq = new BmobQuery();
            bq.Limit(1);
            bmobUnity.Find<GameNoticeTable>("GameNotice", bq, (resp, ex) =>
            {
                if (ex == null)
                {
                    if (resp.results.Count > 0)
                    {
                        PlayerPrefs.SetString("GameNotice", resp.results.First().notice);
                        s = true;
                    }
                    wait = false;
                }
                else
                {
                    s = false;
                    wait = false;
                }
            });
            // Waits on the flag cleared inside the Bmob callback, which turns the asynchronous
            // callback into a coroutine step.
            yield return SuperTimer.WaitUntil(_ => !wait);
            if (s)
                break;
            // count rises only after a failed attempt, so at most 10 attempts run and the loop
            // ends without a final one-second wait.
            if (++count >= 10)
                break;
            yield return SuperTimer.WaitTime(1);
        }
        updatingNotice = false;
        done?.Invoke(s);
    }

    /// <summary>
    /// getCount is read and then incremented, so failures 1 through 10 each start another fetch and
    /// the 11th gives up with getCount at 11. A success leaves getCount unchanged.
    /// </summary>
    void OnGetDone(bool s)
    {
        initSuccess = s;
        if (initSuccess)
        {
            Debug.Log("<color=green>数据初始化成功！</color>");
        }
        else if (getCount++ < 10)
        {
            Debug.Log("<color=yellow>数据初始化失败，再次提交！</color>");
            SuperTimer.CoroutineStart(GetTableData(OnGetDone));
        }
        else
        {
            Debug.Log("<color=red>数据初始化失败，放弃提交</color>");
        }
    }

    /// <summary>
    /// force skips only the 30-second throttle; a commit already in progress still swallows the
    /// call.
    /// </summary>
    public void Commit(bool force = false)
    {
        recorder.Change = true;
        SuperTimer.CoroutineStart(AsyncCommit(force));
    }

    IEnumerator AsyncCommit(bool force)
    {
        if (commiting) yield break;
        commiting = true;
        // Example: a non-forced call 12 seconds after the last accepted one returns here without
        // submitting and without moving lastTime.
        if ((DateTime.Now - lastTime).TotalSeconds < ShortestInterval && !force)
        {
            commiting = false;
            yield break;
        }
        lastTime = DateTime.Now;
        // An abandoned fetch is restarted with a fresh counter, so a later commit can still reach
        // the cloud.
        if (getCount >= 10)
        {
            getCount = 0;
            SuperTimer.CoroutineStart(GetTableData(OnGetDone));
        }
        // Resumes once the row is loaded or the failure count reaches 10; the second case ends the
        // commit without submitting.
        yield return SuperTimer.WaitUntil(_ => initSuccess || getCount >= 10);
        if (getCount >= 10) 
        {
            commiting = false;
            yield break;
        }
        commitSuccess = false;
        commitCount = 0;
        // The serialized recorder becomes the row's loginInf bytes through the container's
        // compressing setter. dataContainer is set here because initSuccess only becomes true
        // after GetTableData or Create has assigned it.
        dataContainer.LoginInf = recorder.Serialization(false);
        yield return Submit(OnCommit);
    }

    /// <summary>
    /// Counts the same way as OnGetDone: up to 10 resubmissions follow the first failure, and
    /// commiting stays true throughout the retries.
    /// </summary>
    void OnCommit(bool s)
    {
        commitSuccess = s;
        if (commitSuccess)
        {
            Debug.Log("<color=green>提交数据成功！</color>");
            commiting = false;
        }
        else if (commitCount++ < 10)
        {
            Debug.Log("<color=yellow>提交数据失败，再次提交！</color>");
            SuperTimer.CoroutineStart(Submit(OnCommit));
        }
        else
        {
            Debug.Log("<color=red>提交数据失败，放弃提交</color>");
            commiting = false;
        }
    }

    /// <summary>
    /// Runs the container's Update and passes its result to success once the cloud call has
    /// answered.
    /// </summary>
    IEnumerator Submit(Action<bool> success)
    {
        var wait = true;
        var su = false;
        SuperTimer.CoroutineStart(dataContainer.Update(s =>
        {
            su = s;
            wait = false;
        }));

        yield return SuperTimer.WaitUntil(_ => !wait);
        success(su);
    }

    bool updatingNotice;
    /// <summary>
    /// Looks up this device's row by deviceId. A found row is wrapped in a new container, a missing
    /// row leads to Create, and an error reports false.
    /// </summary>
    IEnumerator GetTableData(Action<bool> success)
    {
        var wait = true;
        var s = false;
        var bq = new BmobQuery();
        bq.WhereEqualTo("deviceId", SystemInfo.deviceUniqueIdentifier);
        bmobUnity.Find<GameDataTable>(TableName, bq, (resp, ex) =>
        {
            if (ex == null)
            {
                if (resp.results.Count <= 0)
                {
                    // wait is cleared by the callback passed alongside Create rather than here, so
                    // s is read only after Create has finished and set it.
                    SuperTimer.CoroutineStart(Create(b => s = b), this, () => wait = false);
                }
                else
                {
                    dataContainer = new GameDataContainer(resp.results.First());
                    s = true;
                    wait = false;
                }
            }
            else
            {
                s = false;
                wait = false;
            }
        });
        yield return SuperTimer.WaitUntil(_ => !wait);
        success(s);
    }

    /// <summary>
    /// Inserts a row that holds only deviceId. The objectId returned by the server is copied onto
    /// the local object so that later Update calls address this row.
    /// </summary>
    IEnumerator Create(Action<bool> success)
    {
        var wait = true;
        var s = false;
        GameDataTable data = new GameDataTable {deviceId = deviceId};
        bmobUnity.Create(TableName, data, (res, ex) =>
        {
            if (ex == null)
            {
                s = true;
                data.objectId = res.objectId;
            }
            else
            {
                s = false;
            }
            wait = false;
        });
        yield return SuperTimer.WaitUntil(_ => !wait);
        if (s) dataContainer = new GameDataContainer(data);
        success(s);
    }
}

// 云端数据储存结构
// 第一列:第一行是标题行，之后的每一行是每个玩家的数据
public class GameDataTable : BmobTable
{
    /// <summary>
    /// fTable is initialized from the table-name constant, so table returns it unless fTable has
    /// been set to null.
    /// </summary>
    string fTable = DataStatistics.TableName;
    public override string table
    {
        get { return fTable ?? base.table; }
    }
    //第二列:用户deviceId 唯一标识
    public string deviceId { get; set; }
    //第三列:玩家数据
    public List<byte> gameData { get; set; }
    //第四列:登录信息
    public List<byte> loginInf { get; set; }

    /// <summary>
    /// The byte columns come back as integer lists and are narrowed to bytes one at a time; a
    /// missing column leaves its property unchanged.
    /// </summary>
    public override void readFields(BmobInput input)
    {
        base.readFields(input);
        //第二列:用户deviceId 唯一标识
        deviceId = input.getString("deviceId");
        //第三列:玩家数据
        var tempGameData = input.getList<int>("gameData");
        if (tempGameData != null)
        {
            gameData = new List<byte>();
            foreach (var b in tempGameData)
            {
                gameData.Add((byte)b);
            }
        }
        //第四列:登录信息
        var tempLoginInf = input.getList<int>("loginInf");
        if (tempLoginInf != null)
        {
            loginInf = new List<byte>();
            foreach (var b in tempLoginInf)
            {
                loginInf.Add((byte)b);
            }
        }
    }
    public override void write(BmobOutput output, bool all)
    {
        base.write(output, all);
        //第二列:用户deviceId 唯一标识
        output.Put("deviceId", deviceId);
        //第三列:玩家数据
        output.Put("gameData", gameData);
        //第四列:登录信息
        output.Put("loginInf", loginInf);
    }
}

//数据容器
public class GameDataContainer
{
    /// <summary>
    /// _data is the caller's row object: the setters below replace its byte lists directly, so
    /// Update sends whatever was assigned last.
    /// </summary>
    private readonly GameDataTable _data;

    public GameDataContainer(GameDataTable table)
    {
        _data = table;
    }

    private string gameData;

    /// <summary>
    /// Decoded lazily from the row's bytes on first read and then cached. An empty decoded string
    /// is not cached, so it is decoded again on every read. The setter compresses the new value
    /// into the row.
    /// </summary>
    public string GameData
    {
        get
        {
            if (string.IsNullOrEmpty(gameData))
            {
                gameData = UnZip(_data.gameData.ToArray());
            }
            return gameData;
        }
        set
        {
            gameData = value;
            _data.gameData = new List<byte>(Zip(gameData));
        }
    }

    private string logInf;

    public string LoginInf
    {
        get
        {
            if (string.IsNullOrEmpty(logInf))
            {
                logInf = UnZip(_data.loginInf.ToArray());
            }
            return logInf;
        }
        set
        {
            logInf = value;
            _data.loginInf = new List<byte>(Zip(logInf));
        }
    }

    //上传组数据
    public IEnumerator Update(Action<bool> success)
    {
        // Sends the whole row by its objectId; success receives true when the Bmob callback
        // reports no exception.
        var wait = true;
        var s = false;
        DataStatistics.Instance.bmobUnity.Update(DataStatistics.TableName, _data.objectId, _data, (res, ex) =>
        {
            s = ex == null;
            wait = false;
        });
        yield return SuperTimer.WaitUntil(_ => !wait);
        success(s);
    }

    /// <summary>
    /// Strings are encoded as UTF-16 before gzip, so "ab" becomes 4 bytes before compression.
    /// </summary>
    static byte[] Zip(string str)
    {
        return CompressGZip(System.Text.Encoding.Unicode.GetBytes(str));
    }

    static string UnZip(byte[] byteArray)
    {
        return System.Text.Encoding.Unicode.GetString(UnGZip(byteArray));
    }

    /// <summary>
    /// Closing the gzip stream writes its trailer into ms. ToArray is called afterwards, which
    /// MemoryStream allows even after it has been closed.
    /// </summary>
    static byte[] CompressGZip(byte[] rawData)
    {
        var ms = new System.IO.MemoryStream();
        var compressedzipStream = new GZipOutputStream(ms);
        compressedzipStream.Write(rawData, 0, rawData.Length);
        compressedzipStream.Close();
        return ms.ToArray();
    }

    /// <summary>
    /// Decompresses in 50000-byte chunks until Read returns 0, so output of any length is
    /// collected.
    /// </summary>
    static byte[] UnGZip(byte[] byteArray)
    {
        var zipStream = new GZipInputStream(new System.IO.MemoryStream(byteArray));
        var resultStream = new System.IO.MemoryStream(50000);
        int count;
        var buffer = new byte[50000];
        while ((count = zipStream.Read(buffer, 0, buffer.Length)) != 0)
        {
            resultStream.Write(buffer, 0, count);
        }
        return resultStream.ToArray();
    }
}

//第一列:第一行是标题行，之后的每一行是每个玩家的数据
public class GameNoticeTable : BmobTable
{
    string fTable = DataStatistics.TableName;
    public override string table
    {
        get { return fTable ?? base.table; }
    }
    //第二列:公共
    public string notice { get; set; }

    public override void readFields(BmobInput input)
    {
        base.readFields(input);
        notice = input.getString("notice");
    }
    public override void write(BmobOutput output, bool all)
    {
        base.write(output, all);
        output.Put("notice", notice);
    }
}


/// <summary>
/// Per-device statistics that AsyncCommit serializes into the cloud row. Each mutator sets Change,
/// the same flag that Commit sets.
/// </summary>
[StoreEnableAttribute]
public class GameDataRecorder : StoreUnit<GameDataRecorder>
{
    public string deviceId;//设备唯一标识
    public string firstGame;//首次游戏时间
    public int winCount;
    public int loseCount;
    public long totleTime;
    public int passAttack;
    public int dayNun;
    public int restartCount;
    public List<string> playHistory = new List<string>();
    public List<string> missions = new List<string>();
    public List<string> keyEvent = new List<string>();

    /// <summary>
    /// Keeps only the newest 20 timestamps; if there are 22 entries after the add, the two oldest
    /// are removed from the front.
    /// </summary>
    public void AddHistory(DateTime time)
    {
        playHistory.Add(time.ToString());
        if (playHistory.Count > 20)
        {
            var count = playHistory.Count - 20;
            for (int i = 0; i < count; i++)
            {
                playHistory.RemoveAt(0);
            }
        }
        Change = true;
    }

    /// <summary>
    /// Forces a commit that bypasses the 30-second throttle, but the commit is still dropped if
    /// another is already running.
    /// </summary>
    public void AddKeyEvent(string e)
    {
        keyEvent.Add(e);
        Change = true;
        DataStatistics.Instance.Commit(true);
    }

    /// <summary>
    /// Records e only if it is not already present, so repeated calls commit at most once per
    /// event.
    /// </summary>
    public void AddKeyOnce(string e)
    {
        if (!keyEvent.Contains(e))
        {
            AddKeyEvent(e);
        }
    }
}
