using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Runtime.Serialization.Json;

namespace Evritra.Vantage.Snapshot.Core.Helper
{
    /// <summary>
    /// JsonHelper. This class provides helper functionality for json serialization
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// This method convert an object to a json string
        /// </summary>
        /// <typeparam name="T">The type of the object</typeparam>
        /// <param name="obj">Th object to convert</param>
        /// <returns>Returns the json string</returns>
        public static string ToJson<T>(this T obj)
        {
            string json = null;
            if (obj != null)
            {
                // Uses the runtime type, so members of a derived type are written too; data
                // contract rules of that type apply.
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
                using (var stream = new MemoryStream())
                {
                    serializer.WriteObject(stream, obj);
                    json = Encoding.UTF8.GetString(stream.ToArray());
                }
            }
            else
            {
                // The literal "null" is written, which FromJson maps back to default(T).
                json = "null";
            }

            return json;
        }

        /// <summary>
        /// This method conver a json string to a generic object
        /// </summary>
        /// <typeparam name="T">The type of the generic object</typeparam>
        /// <param name="json">The json string</param>
        /// <returns>Returns the generic object deserialized from the json string</returns>
        public static T FromJson<T>(string json)
        {
            // StringHelper.Equals ignores case, so "NULL" also yields default(T), as do null and
            // empty input.
            if (!StringHelper.Equals(json, "null") && !string.IsNullOrEmpty(json))
            {
                // T needs a public parameterless constructor. This instance only supplies the type
                // for the serializer and is then replaced.
                T obj = Activator.CreateInstance<T>();
                using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                    obj = (T)new DataContractJsonSerializer(obj.GetType()).ReadObject(ms);
                }

                return obj;
            }

            return default(T);
        }

        /// <summary>
        /// This method deserialize a json string to a Hashtable
        /// </summary>
        /// <param name="args">Empty Hashtable with expected elements</param>
        /// <param name="jsonInput">The json to deserialize</param>
        /// <returns>Returns the hashtable</returns>
        public static Hashtable DeserializeJson(Hashtable args, string jsonInput)
        {
            // Throws when the input is not valid JSON or its root is not an object.
            JObject jsonObject = JObject.Parse(jsonInput);
            Hashtable argsDeserialized = new Hashtable();

            // Only keys present in args are read; extra JSON properties are ignored, and a missing
            // one gives a null string and so default.
            foreach (string key in args.Keys)
            {
                Object valueJsonObject = jsonObject.GetValue(key);
                string argString = valueJsonObject?.ToString();
                // The dynamic cast binds T to the runtime type of the placeholder value, so each
                // entry is read as that type.
                object argsDeserializedObject = DeserializeObject((dynamic)args[key], argString);
                argsDeserialized.Add(key, argsDeserializedObject);
            }

            return argsDeserialized;
        }

        /// <summary>
        /// This method conver a json string to a generic object
        /// </summary>
        /// <typeparam name="T">The type of the generic object</typeparam>
        /// <param name="arg">The object</param>
        /// <param name="argString">The json string</param>
        /// <returns>Returns the generic object deserialized from the json string</returns>
        public static T DeserializeObject<T>(T arg, string argString)
        {
            // arg is never read; it only fixes T.
            return FromJson<T>(argString);
        }

        /// <summary>
        /// This method says if your input is a json
        /// </summary>
        /// <param name="stringJson">The input to verify</param>
        /// <returns>Returns true if the input is a json, othwerwise false</returns>
        public static bool IsJson(string stringJson)
        {
            bool isJson = false;
            try
            {
                // Only a JSON object counts; "[1]", "42" or null throw and give false.
                var temp = JObject.Parse(stringJson);
                if (temp != null)
                {
                    isJson = true;
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Handle(ex);
            }

            return isJson;
        }
    }
}
