/*
 * Wraps Newtonsoft.Json: ToJson serializes, Json maps blank text to default(T) before
 * deserializing, and JsonList builds on Json for lists.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Callator.Huiwu.Core.Helper
{
    public static class JsonHelper
    {
        /// <summary>对象转 JSON, indented 为 true 时带缩进</summary>
        public static string ToJson(object obj, bool indented = true)
        {
            return JsonConvert.SerializeObject(obj, indented ? Formatting.Indented : Formatting.None);
        }

        /// <summary>JSON 转对象, 空串得 null</summary>
        public static T Json<T>(string json)
        {
            return string.IsNullOrWhiteSpace(json) ? default(T) : JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>JSON 数组转列表, 空串得空列表</summary>
        public static IEnumerable<T> JsonList<T>(string json)
        {
            // The fallback also covers the literal JSON text null, which deserializes to a null
            // list.
            return Json<List<T>>(json) ?? Enumerable.Empty<T>();
        }
    }
}
