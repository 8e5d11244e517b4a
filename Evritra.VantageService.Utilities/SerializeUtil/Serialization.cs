/*
 * Gives JSON round trips through Json.NET. A derived class serializes itself by its runtime type,
 * and the static FromJson builds a T. SerializationReflect does the same for a type known only at
 * run time.
 */
using System;
using Newtonsoft.Json;

namespace Evritra.VantageService.Utilities.SerializeUtil
{
    public abstract class Serialization<T>
    {
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public string ToIndentedJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        public static T FromJson(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }

    public static class SerializationReflect
    {
        public static string ToJson(object value, Type type)
        {
            return JsonConvert.SerializeObject(value, type, null);
        }

        public static object FromJson(string json, Type type)
        {
            return JsonConvert.DeserializeObject(json, type);
        }
    }
}
