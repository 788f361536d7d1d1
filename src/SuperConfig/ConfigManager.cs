/*
 * Loads gzip-compressed JSON config tables listed in an index asset under Resources, either in one
 * call or through a coroutine that reports ResProgress. Each table is decompressed, parsed with
 * LitJSON and turned into one object per row of the type named by the table's file name. Property
 * assignments are queued in Postpones and OnLoad calls in LoadComplete. Setting IsDone to true
 * runs every queued assignment and then every OnLoad, so all rows of all tables exist before any
 * property is filled. From the second load on, each type's base-class Dispose runs before its rows
 * are rebuilt.
 */
using ICSharpCode.SharpZipLib.GZip;
using LitJson;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace SuperConfig
{
    /// <summary>
    /// 配置管理器
    /// </summary>
    public static class ConfigManager
    {
        /// <summary>
        /// 是否首次加载
        /// </summary>
        private static bool _firstLoad = true;
        private static readonly List<Action> Postpones = new List<Action>();//延期操作
        private static readonly List<Action> LoadComplete = new List<Action>();//加载完成回调
        /// <summary>
        /// 资源加载进度
        /// </summary>
        public static float ResProgress { get; private set; }
        /// <summary>
        /// 资源是否加载完成
        /// </summary>
        public static bool IsDone
        {
            get { return _isDone; }
            private set
            {
                // Assignments run before the OnLoad callbacks, and both queues are cleared so the
                // next load starts empty. _firstLoad becomes false only here.
                if (value)
                {
                    Postpones.ForEach(p => p());
                    Postpones.Clear();
                    LoadComplete.ForEach(c => c());
                    LoadComplete.Clear();
                    ResProgress = 1;
                    _firstLoad = false;
                }
                else
                {
                    ResProgress = 0;
                }
                _isDone = value;
                GC.Collect();
            }
        }
        private static bool _isDone;

        /// <summary>
        /// 同步配置表读取
        /// </summary>
        /// <param name="pathLogFile">索引文件路径</param>
        public static void LoadInUnity(string pathLogFile)
        {
            // Setting IsDone to false resets ResProgress to 0.
            IsDone = false;
            // The index asset is JSON whose "path" array lists the Resources paths of the tables.
            foreach (var pathStr in JsonMapper.ToObject<JsonData>(Resources.Load<TextAsset>(pathLogFile).text)["path"])
            {
                var path = pathStr.ToString();
                // The file name part of each path is used as the type name, so it must resolve
                // through Type.GetType.
                ParseFormJson(JsonMapper.ToObject(UnGZip(Resources.Load<TextAsset>(path).bytes)), Path.GetFileName(path));
            }
            IsDone = true;
        }
        /// <summary>
        /// 异步配置表读取
        /// 请判断读取进度
        /// 不要通过加载资源的协程来判断加载是否完成
        /// </summary>
        /// <param name="pathLogFile"></param>
        public static void LoadInUnityAsync(string pathLogFile, Action callBack = null)
        {
            IsDone = false;
            // A second call before completion replaces the stored callback.
            _onLoadDone = callBack;
            _request = Resources.LoadAsync<TextAsset>(pathLogFile);
            _request.completed += OnPathComplete;
        }

        private static ResourceRequest _request;
        private static Action _onLoadDone;
        private static void OnPathComplete(AsyncOperation obj)
        {
            // TextAsset.ToString returns the asset's text.
            var jsonData = JsonMapper.ToObject<JsonData>(_request.asset.ToString());
            // The static class cannot run a coroutine, so a temporary GameObject hosts it. That
            // object survives scene loads and destroys itself when the load finishes.
            var go = new GameObject("ConfigHelper");
            go.AddComponent<ConfigHelper>().LoadAsync(jsonData, () =>
            {
                IsDone = true;
                _onLoadDone?.Invoke();
            });
            _request = null;
        }

        private const int Step = 10;
        /// <summary>
        /// 异步加载辅助组件
        /// </summary>
        private class ConfigHelper : MonoBehaviour
        {
            void Awake()
            {
                DontDestroyOnLoad(this);
            }

            public void LoadAsync(JsonData data, Action callBack)
            {
                StartCoroutine(LoadExecute(data, callBack));
            }

            System.Collections.IEnumerator LoadExecute(JsonData data, Action callBack)
            {
                // counter counts finished loads and index counts started ones. When more than Step
                // loads are in flight, the loop waits until fewer than Step remain; for example,
                // after the 11th start it waits until only 9 are pending.
                int counter = 0, index = 0;
                foreach (var jp in data["path"])
                {
                    var rr = Resources.LoadAsync<TextAsset>(jp.ToString());
                    if (rr == null) throw new ConfigException("指定了路径，却不存在配置文件：\r\n" + jp);
                    rr.completed += _ =>
                    {
                        // Tables are parsed in completion order, and ResProgress reaches 1 with
                        // the last one.
                        ResProgress = (float)(++counter) / data["path"].Count;
                        if (rr.asset == null) throw new ConfigException("指定了路径，却不存在配置文件：\r\n" + jp);
                        ParseFormJson(JsonMapper.ToObject(UnGZip(((TextAsset)rr.asset).bytes)), (Path.GetFileName(jp.ToString())).ToString());
                    };
                    if (++index - counter > Step)
                        yield return new WaitUntil(() => index - counter < Step);
                }
                // callBack sets IsDone, which runs the queued assignments and OnLoad calls after
                // every table has been parsed.
                yield return new WaitUntil(() => ResProgress >= 1);
                callBack();
                Destroy(gameObject);
            }
        }




        /// <summary>
        /// 读取gz文件并返回字符串
        /// </summary>
        /// <param name="byteArray">gz文件读取内容</param>
        /// <returns></returns>
        static string UnGZip(byte[] byteArray)
        {
            // Decompresses through a 50000-byte buffer and decodes the result as UTF-16
            // little-endian (Encoding.Unicode), so tables must be stored in that encoding before
            // compression.
            Stream stream = new GZipInputStream(new MemoryStream(byteArray));
            MemoryStream ms = new MemoryStream(50000);
            int count;
            byte[] data = new byte[50000];
            while ((count = stream.Read(data, 0, data.Length)) != 0)
                ms.Write(data, 0, count);
            
            return System.Text.Encoding.Unicode.GetString(ms.ToArray());
        }

        static void ParseFormJson(JsonData jd, string fullName)
        {
            int counter = 0;
            // Without an assembly name, Type.GetType finds only types in the calling assembly or
            // the core library.
            var type = Type.GetType(fullName);
            if (type == null)
                throw new ConfigException("正在创建一个未知的类型：" + fullName + "，如果是修改了配置表命名空间后引发此异常，请删除旧的json文件\r\n");

            // On reloads the static, parameterless Dispose on the type's base class is invoked
            // before the new rows are created.
            if (!_firstLoad)
                type.BaseType.GetMethod("Dispose").Invoke(null, null); //执行清理方法

            foreach (JsonData data in jd)
            {
                #region id和key的设置
                // Rows without an id take counter++, and rows with an id raise counter past that
                // id. Example: rows {}, {}, {id:7}, {} get ids 0, 1, 7 and 8.
                if (!data.ContainsKey("id"))
                    data["id"] = counter++;
                else
                    counter = Math.Max((int)data["id"] + 1, counter);
                if (!data.ContainsKey("key"))
                    data["key"] = data["id"].ToString();
                #endregion

                var cons = type.GetConstructors(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                // The type needs an (int, string) constructor, public or not, and must derive from
                // ConfigDataBase. The id is parsed again from its trimmed string form.
                var newConfig = cons.First(info => info.GetParameters().Length == 2).Invoke(new object[] { int.Parse(data["id"].ToString().Trim()), data["key"].ToString().Trim() }) as ConfigDataBase;

                //遍历所有的字段
                foreach (var info in type.GetProperties())
                {
                    // Only properties marked with Assignment are filled, and not now:
                    // data[info.Name] is read when IsDone turns true.
                    var ass = info.GetCustomAttribute<Assignment>();
                    if (ass == null) continue;
                    Postpones.Add(() =>
                    {
                        // Any failure is rethrown as ConfigException naming the table, the row key
                        // and the property, wrapped in Unity rich-text color tags.
                        try { ass.Assign(info, newConfig, data[info.Name]); }
                        catch (Exception) { throw new ConfigException($"配置表赋值异常\r\n<color=red>表→<{fullName}>\r\n行→({data["key"]})\r\n列→({info.Name})</color>\r\n"); }//字符串赋值异常或其他异常。。仅提示那个字段异常
                    });
                }

                // OnLoad runs only after every queued assignment for every table.
                LoadComplete.Add(newConfig.OnLoad);
            }
        }
    }
}
