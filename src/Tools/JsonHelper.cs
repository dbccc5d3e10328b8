/*
 * Reads a value from a JSON object by trying several candidate keys in order.
 */
using Newtonsoft.Json.Linq;

namespace RenviRo.Tools
{
    public static class JsonHelper
    {
        /// <summary>
        /// 按顺序找第一个存在的键,返回它的值文本(对象为 json 文本);都没有返回 null
        /// </summary>
        public static string GetFirstJsonValue(JObject jObject, string[] keys)
        {
            foreach (string key in keys)
            {
                JToken value = jObject[key];
                // A key that is present with a JSON null value still gives a token, not null, so
                // it ends the search.
                if (value != null)
                {
                    return value.ToString();
                }
            }
            return null;
        }
    }
}
