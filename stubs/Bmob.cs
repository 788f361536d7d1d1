// Stand-in for the Bmob cloud table service and its Unity SDK (cn.bmob.*, BmobUnity): a small
// working replacement that keeps each table as a JSON file (<table>.json, an array of rows) in a
// local folder, BmobUnity.DataFolder (the BMOB_DATA environment variable, or "bmob" beside the
// PlayerPrefs). It creates rows with object ids, updates them by id and finds rows by equality
// with a limit, answering each callback on a later frame, as the network would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using cn.bmob.exception;
using cn.bmob.io;
using cn.bmob.response;
using UnityEngine;

namespace cn.bmob.exception
{
    public class BmobException : Exception
    {
        public BmobException(string message) : base(message) { }
    }
}

namespace cn.bmob.http
{
    public delegate void BmobCallback<T>(T resp, BmobException exception);
}

namespace cn.bmob.response
{
    public class CreateCallbackData
    {
        public string objectId { get; internal set; }
    }

    public class UpdateCallbackData
    {
    }

    public class QueryCallbackData<T>
    {
        public List<T> results { get; internal set; }
    }
}

namespace cn.bmob.io
{
    public class BmobInput
    {
        readonly JsonObject row;
        internal BmobInput(JsonObject row) { this.row = row; }

        public string getString(string name)
        {
            return row[name] is JsonValue v && v.TryGetValue(out string s) ? s : null;
        }

        public List<T> getList<T>(string name)
        {
            return row[name] is JsonArray a ? a.Select(x => x.GetValue<T>()).ToList() : null;
        }
    }

    public class BmobOutput
    {
        internal readonly JsonObject row = new JsonObject();

        public void Put(string name, object value)
        {
            row[name] = value == null ? null : JsonSerializer.SerializeToNode(value, value.GetType());
        }
    }

    public abstract class BmobTable
    {
        public virtual string table { get { return GetType().Name; } }
        public string objectId { get; set; }

        public virtual void readFields(BmobInput input)
        {
            objectId = input.getString("objectId");
        }

        public virtual void write(BmobOutput output, bool all) { }
    }

    public class BmobQuery
    {
        internal int limit = 100;
        internal readonly List<KeyValuePair<string, object>> equalTo = new List<KeyValuePair<string, object>>();

        public BmobQuery Limit(int size)
        {
            limit = size;
            return this;
        }

        public BmobQuery WhereEqualTo(string column, object value)
        {
            equalTo.Add(new KeyValuePair<string, object>(column, value));
            return this;
        }
    }
}

namespace cn.bmob.api
{
    public class BmobUnity : MonoBehaviour
    {
        static string dataFolder;
        readonly Queue<Action> answers = new Queue<Action>();
        bool initialized;

        /// <summary>The folder the tables are kept in.</summary>
        public static string DataFolder
        {
            get { return dataFolder ?? Environment.GetEnvironmentVariable("BMOB_DATA") ?? Path.Combine(PlayerPrefs.Folder, "bmob"); }
            set { dataFolder = value; }
        }

        static string TableFile(string table) { return Path.Combine(DataFolder, table + ".json"); }

        /// <summary>The rows of a table, as the service keeps them.</summary>
        public static JsonArray ReadTable(string table)
        {
            var file = TableFile(table);
            return File.Exists(file) ? (JsonArray)JsonNode.Parse(File.ReadAllText(file)) : new JsonArray();
        }

        static void WriteTable(string table, JsonArray rows)
        {
            Directory.CreateDirectory(DataFolder);
            File.WriteAllText(TableFile(table), rows.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }

        /// <summary>
        /// Both keys are ignored. The real SDK uses them to identify the application to the
        /// service.
        /// </summary>
        public void initialize(string appKey, string restKey) { initialized = true; }

        void Update()
        {
            var n = answers.Count;
            for (var i = 0; i < n; i++) answers.Dequeue()();
        }

        void Answer<T>(cn.bmob.http.BmobCallback<T> callback, Func<T> work)
        {
            answers.Enqueue(() =>
            {
                T result;
                try
                {
                    if (!initialized) throw new BmobException("not initialized");
                    result = work();
                }
                catch (BmobException e)
                {
                    callback(default(T), e);
                    return;
                }
                callback(result, null);
            });
        }

        public void Create(string tableName, BmobTable data, cn.bmob.http.BmobCallback<CreateCallbackData> callback)
        {
            Answer(callback, () =>
            {
                var output = new BmobOutput();
                data.write(output, true);
                var row = output.row;
                var id = Guid.NewGuid().ToString("N").Substring(0, 10);
                // Only objectId is added to the new row, whereas the service also gives each row
                // createdAt and updatedAt.
                row["objectId"] = id;
                var rows = ReadTable(tableName);
                rows.Add(row);
                WriteTable(tableName, rows);
                return new CreateCallbackData { objectId = id };
            });
        }

        public void Update(string tableName, string objectId, BmobTable data, cn.bmob.http.BmobCallback<UpdateCallbackData> callback)
        {
            Answer(callback, () =>
            {
                var rows = ReadTable(tableName);
                var row = rows.OfType<JsonObject>().FirstOrDefault(r => (string)r["objectId"] == objectId);
                if (row == null) throw new BmobException("object not found for " + objectId);
                var output = new BmobOutput();
                data.write(output, false);
                foreach (var p in output.row.ToList())
                {
                    output.row.Remove(p.Key);
                    row[p.Key] = p.Value;
                }
                // updatedAt is left as it was, unlike on the service, which refreshes it on each
                // update.
                WriteTable(tableName, rows);
                return new UpdateCallbackData();
            });
        }

        public void Find<T>(string tableName, BmobQuery query, cn.bmob.http.BmobCallback<QueryCallbackData<T>> callback) where T : BmobTable, new()
        {
            Answer(callback, () =>
            {
                var found = ReadTable(tableName).OfType<JsonObject>()
                    .Where(r => query.equalTo.All(w => r[w.Key] != null && JsonNode.DeepEquals(r[w.Key], JsonSerializer.SerializeToNode(w.Value))))
                    .Take(query.limit)
                    .Select(r =>
                    {
                        var t = new T();
                        t.readFields(new BmobInput(r));
                        return t;
                    }).ToList();
                return new QueryCallbackData<T> { results = found };
            });
        }
    }
}
