using System;
using System.IO;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evritra.Vantage.Tests
{
    /// <summary>
    /// The machine a test runs on: a registry folder of its own (HKLM, HKU, HKCR; Mono keeps HKCU under HOME),
    /// a stand-in file of the test's own, and the parts as the host loads them, through MEF.
    /// </summary>
    public static class TestMachine
    {
        /// <summary>
        /// A fresh GUID per run keeps leftover folders from earlier runs apart.
        /// </summary>
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "evritra-tests-" + Guid.NewGuid().ToString("N"));

        static TestMachine()
        {
            Directory.CreateDirectory(Folder);
            // The static constructor sets this before the first use of TestMachine, so registry
            // access made after that call lands in this folder.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Folder, "registry"));
        }

        /// <summary>Makes the JSON the stand-ins answer from.</summary>
        public static void Stubs(string json)
        {
            // Each call gets a new file, and the variable points only at the latest one.
            var path = Path.Combine(Folder, Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, json);
            Environment.SetEnvironmentVariable("EVRITRA_STUBS_FILE", path);
        }

        /// <summary>The exported values of T in the assembly that holds the type, as the host composes them.</summary>
        public static T Export<T>(Type inAssembly)
        {
            // Throws unless exactly one export of T is found.
            return new CompositionContainer(new AssemblyCatalog(inAssembly.Assembly)).GetExportedValue<T>();
        }
    }
}
