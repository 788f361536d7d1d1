using System;
using System.Collections.Generic;
using System.Linq;


namespace SuperConfig
{
    /// <summary>
    /// 支持List、Dictionary
    /// </summary>
    /// <typeparam name="T">派生类的名字</typeparam>
    public abstract class ConfigDataBase<T> : ConfigDataBase where T : ConfigDataBase
    {
        protected ConfigDataBase(int id, string key)
        {
            this.id = id;
            this.key = key;
        }

        /// <summary>
        /// 必须执行的Init方法
        /// </summary>
        /// <param name="child"></param>
        protected void Init(T child)
        {
            Data.Add(child);
            DataWithId.Add(id, child);
            DataWithKey.Add(key, child);
        }

        /// <summary>
        /// 根据id查找
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static T Get(int id)
        {
            return DataWithId[id];
        }

        /// <summary>
        /// 根据key查找
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static T Get(string key)
        {
            return DataWithKey[key];
        }

        /// <summary>
        /// 获取第一个
        /// </summary>
        public static T First
        {
            get { return Data.First(); }
        }

        /// <summary>
        /// 获取最后一个
        /// </summary>
        public static T Last
        {
            get { return Data.Last(); }
        }

        /// <summary>
        /// 获取全部
        /// </summary>
        public static List<T> All
        {
            get { return Data; }
        }

        /// <summary>
        /// 多个项查找
        /// </summary>
        /// <param name="match"></param>
        /// <returns></returns>
        public static List<T> FindAll(Predicate<T> match)
        {
            return Data.FindAll(match);
        }

        /// <summary>
        /// 单项查找
        /// </summary>
        /// <param name="match"></param>
        /// <returns></returns>
        public static T Find(Predicate<T> match)
        {
            return Data.Find(match);
        }

        /// <summary>
        /// 查找是否存在
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool Contains(int id)
        {
            return DataWithId.ContainsKey(id);
        }

        /// <summary>
        /// 查找是否存在
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool Contains(string key)
        {
            return DataWithKey.ContainsKey(key);
        }

        /// <summary>
        /// 查找是否存在
        /// </summary>
        /// <param name="match"></param>
        /// <returns></returns>
        public static bool Exists(Predicate<T> match)
        {
            return Data.Exists(match);
        }

        /// <summary>
        /// 释放
        /// </summary>
        public static void Dispose()
        {
            Data.Clear();
            DataWithId.Clear();
            DataWithKey.Clear();
            GC.Collect();
        }

        /// <summary>
        /// 数据列表
        /// </summary>
        private static readonly List<T> Data = new List<T>();
        /// <summary>
        /// 数据字典，以Id为键值
        /// </summary>
        private static readonly Dictionary<int, T> DataWithId = new Dictionary<int, T>();
        /// <summary>
        /// 数据字典，以Key为键值
        /// </summary>
        private static readonly Dictionary<string, T> DataWithKey = new Dictionary<string, T>();
    }

    /// <summary>
    /// 最基类
    /// </summary>
    public abstract class ConfigDataBase
    {
        /// <summary>
        /// 配置数据Id
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 配置数据键值
        /// </summary>
        public string key { get; set; }

        protected bool Equals(ConfigDataBase other)
        {
            return id == other.id && string.Equals(key, other.key);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (id.GetHashCode() * 397) ^ (key != null ? key.GetHashCode() : 0);
            }
        }

        public override string ToString()
        {
            return base.ToString() + "@" + key;
        }

        /// <summary>
        /// 在Load后执行的方法
        /// </summary>
        public virtual void OnLoad()
        {
        }
    }
}
