using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Callator.Huiwu.Core.AppService
{
    /// <summary>
    /// 本地键值存储: {ApplicationData}/Callator.Huiwu/globaldata.json, 重启后仍在
    /// </summary>
    public class GlobalDataService : BaseService<GlobalDataService>
    {
        private static readonly string FilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Callator.Huiwu", "globaldata.json");

        private static readonly object FileLock = new object();

        /// <summary>取值, 没有时返回默认值</summary>
        public T Query<T>(string key)
        {
            return Load().TryGetValue(key, out var token) ? token.ToObject<T>() : default(T);
        }

        /// <summary>新增或更新并写回文件</summary>
        public void InsertOrUpdate<T>(string key, T value)
        {
            lock (FileLock)
            {
                var data = Load();
                data[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(data, Formatting.Indented));
            }
        }

        private static Dictionary<string, JToken> Load()
        {
            lock (FileLock)
            {
                return File.Exists(FilePath)
                    ? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, JToken>()
                    : new Dictionary<string, JToken>();
            }
        }
    }
}
