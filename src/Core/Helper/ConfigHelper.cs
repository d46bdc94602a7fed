using System;
using System.Collections.Generic;
using System.IO;
using Callator.Huiwu.Core.Dtos.Design;
using Newtonsoft.Json.Linq;

namespace Callator.Huiwu.Core.Helper
{
    /// <summary>
    /// 读程序目录下的 appsettings.json
    /// </summary>
    public static class ConfigHelper
    {
        private static readonly Lazy<JObject> Settings = new Lazy<JObject>(() =>
            JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "appsettings.json"))));

        /// <summary>读一个键, 没有时得默认值</summary>
        public static T Read<T>(string key)
        {
            var token = Settings.Value[key];
            return token == null ? default(T) : token.ToObject<T>();
        }

        /// <summary>读一个列表键, 没有时得空列表</summary>
        public static List<T> ReadList<T>(string key)
        {
            return Read<List<T>>(key) ?? new List<T>();
        }

        /// <summary>
        /// 版式: "plates" 是按打印区尺寸("85*54")分组的版式列表, 每个版式是一组控件.
        /// 每次返回新对象(会加入设计并被编辑); 没有时得 null.
        /// </summary>
        public static IEnumerable<CardControlDto> GetPlate(string key, int index)
        {
            var plates = Settings.Value["plates"]?[key] as JArray;
            return plates != null && index >= 0 && index < plates.Count
                ? plates[index].ToObject<List<CardControlDto>>()
                : null;
        }
    }
}
