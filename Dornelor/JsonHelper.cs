/*
 * Converts objects to and from JSON text with Newtonsoft.Json. Each serializer builds its own
 * JsonSerializerSettings on every call, so no settings are shared between calls. The serializers
 * differ only in whether null members are left out or written, and in how DateTime values are
 * formatted. The deserializers read through a JsonTextReader over a StringReader. Malformed text
 * surfaces as a Json.NET exception, while a JSON null literal yields null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.IO;

namespace Dornelor
{
    public class JsonHelper
    {
        #region 序列化

        /// <summary>
        /// 返回数据库NULL值
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static string SerializeObject(object o)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            // Ignore leaves null properties out of the output entirely, so a reader sees the key
            // missing rather than set to null.
            settings.NullValueHandling = NullValueHandling.Ignore;
            return JsonConvert.SerializeObject(o, settings);
        }

        /// <summary>
        /// 返回数据库NULL值
        /// </summary>
        /// <param name="o"></param>
        /// <param name="datetimeformat">DateTime序列化格式</param>
        /// <returns></returns>
        public static string SerializeObject(object o, string datetimeformat)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.NullValueHandling = NullValueHandling.Ignore;
            if (string.IsNullOrEmpty(datetimeformat))
                datetimeformat = "yyyy-MM-dd HH:mm:ss";
            // IsoDateTimeConverter with a custom DateTimeFormat replaces Json.NET's default ISO
            // 8601 output for every DateTime in the graph, nullable ones included.
            settings.Converters.Add(new IsoDateTimeConverter() { DateTimeFormat = datetimeformat });
            return JsonConvert.SerializeObject(o, settings);
        }

        public static string SerializeObjectWithNull(object o)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            // Include writes null members as explicit JSON nulls, unlike both SerializeObject
            // overloads above.
            settings.NullValueHandling = NullValueHandling.Include;
            return JsonConvert.SerializeObject(o, settings);
        }

        #endregion
        #region 反序列化
        public static T DeserializeJsonToObject<T>(string json) where T : class
        {
            JsonSerializer serializer = new JsonSerializer();
            StringReader sr = new StringReader(json);
            // Uses Json.NET's default serializer settings, and the where T : class constraint is
            // what allows the as cast on the result.
            object o = serializer.Deserialize(new JsonTextReader(sr), typeof(T));
            return o as T;
        }


        public static List<T> DeserializeJsonToList<T>(string json) where T : class
        {
            JsonSerializer serializer = new JsonSerializer();
            StringReader sr = new StringReader(json);
            // Expects a top-level JSON array, and a JSON null yields a null list rather than an
            // empty one.
            object o = serializer.Deserialize(new JsonTextReader(sr), typeof(List<T>));
            return o as List<T>;
        }

        /// <summary>
        /// The second argument only tells Json.NET which anonymous type to build; its property
        /// values are not read.
        /// </summary>
        public static T DeserializeAnonymousType<T>(string json, T anonymousTypeObject)
        {
            return JsonConvert.DeserializeAnonymousType(json, anonymousTypeObject);
        }
        #endregion
    }
}
