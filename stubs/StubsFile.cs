// Shared by the stand-ins in stubs/: reads the stand-in file that EVRITRA_STUBS_FILE names.
// Each stand-in links this file and reads its own section; none holds an answer of its own.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evritra.Stubs
{
    internal static class StubsFile
    {
        public static JToken Section(string name)
        {
            var path = Environment.GetEnvironmentVariable("EVRITRA_STUBS_FILE");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;
            using (var reader = new JsonTextReader(new StringReader(File.ReadAllText(path))) { DateParseHandling = DateParseHandling.None })
                return JObject.Load(reader)[name];
        }
    }
}
