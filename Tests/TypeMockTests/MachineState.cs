/*
 * Base class for the engine tests: before each test it records the listed environment variables,
 * the product key and two class keys, then points the GAC root at a fresh temp folder, puts a
 * stubs folder first on PATH and starts collecting log output. After each test it stops
 * collecting, puts every variable and key back and deletes the temp GAC. Subclasses read results
 * through GetValue and Logged and seed keys with SetValues.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TypeMock.CLI.Common;

namespace TypeMockTests
{
    /// <summary>
    /// Keeps the registry keys, environment variables and GAC that the engine's jobs change, and
    /// puts them back after each test. Deploys go to a private GAC; the stand-in regsvr32 is put
    /// on PATH.
    /// </summary>
    public class MachineState
    {
        protected const string ProductKey = @"SOFTWARE\TypeMock\TypeMock.NET";
        protected const string EngineServerKey = @"CLSID\{E1A6A8C8-C7FA-4F97-843F-83F638EA4248}\InprocServer32";
        protected const string PartCoverKey = @"CLSID\{717FF691-2ADF-4AC0-985F-1DD3C42FDF90}";
        /// <summary>
        /// Every variable a job may set must be listed, or its value leaks into later tests.
        /// </summary>
        static readonly string[] Variables = { "Cor_Enable_Profiling", "COR_PROFILER", "COMPLUS_Version", "TMOCK_BUILD", "TMOCK_VERBOSE", "TMOCK_LOGPATH", "GAC_ROOT", "PATH", "TMOCK_NO_REGISTRY", "EnableLicensePopUp" };
        static readonly string[] ClassKeys = { EngineServerKey, PartCoverKey };

        /// <summary>
        /// Values are recorded as read, null included; setting a variable back to null deletes it.
        /// </summary>
        readonly Dictionary<string, string> variables = new Dictionary<string, string>();
        readonly Dictionary<string, object> saved = new Dictionary<string, object>();
        /// <summary>
        /// Messages and errors land here in the order they are logged; tests index it from 0.
        /// </summary>
        protected readonly List<string> Logged = new List<string>();
        protected string Output = AppDomain.CurrentDomain.BaseDirectory;
        protected string Gac;

        [TestInitialize]
        public void SaveMachineState()
        {
            foreach (string name in Variables) variables[name] = Environment.GetEnvironmentVariable(name);
            Save(Registry.LocalMachine, ProductKey);
            foreach (string key in ClassKeys) Save(Registry.ClassesRoot, key);
            // A new folder per test, so one test's deploy cannot be seen by another.
            Gac = Path.Combine(Path.GetTempPath(), "gac-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("GAC_ROOT", Gac);
            // The stubs folder is found five levels above the output folder.
            string stubs = Path.GetFullPath(Path.Combine(Output, "../../../../../stubs/system32"));
            Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + variables["PATH"]);
            Log.OnLogMessage += LogMessage;
            Log.OnLogError += Logged.Add;
        }

        [TestCleanup]
        public void RestoreMachineState()
        {
            // The log events are static, so handlers are removed first; a finished test's list
            // would otherwise keep collecting.
            Log.OnLogMessage -= LogMessage;
            Log.OnLogError -= Logged.Add;
            foreach (var variable in variables) Environment.SetEnvironmentVariable(variable.Key, variable.Value);
            Restore(Registry.LocalMachine, ProductKey);
            foreach (string key in ClassKeys) Restore(Registry.ClassesRoot, key);
            // The folder exists only if a test deployed into it.
            if (Directory.Exists(Gac)) Directory.Delete(Gac, true);
        }

        void LogMessage(object importance, string text) { Logged.Add(text); }

        protected static void SetValues(RegistryKey root, string path, params object[] nameValuePairs)
        {
            using (RegistryKey key = root.CreateSubKey(path))
            {
                // Names and values alternate, so an even count is expected; with none the key is
                // only created.
                for (int i = 0; i < nameValuePairs.Length; i += 2) key.SetValue((string)nameValuePairs[i], nameValuePairs[i + 1]);
            }
        }

        protected static object GetValue(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ProductKey))
            {
                // A missing product key reads as null, the same as a missing value.
                return key == null ? null : key.GetValue(name);
            }
        }

        /// <summary>Keeps the key's values, or the name of its first ancestor that is missing.</summary>
        void Save(RegistryKey root, string path)
        {
            // For "SOFTWARE\TypeMock\TypeMock.NET" the prefixes tried are "SOFTWARE", then
            // "SOFTWARE\TypeMock", then the full path.
            string[] parts = path.Split('\\');
            for (int depth = 1; depth <= parts.Length; depth++)
            {
                string prefix = string.Join("\\", parts, 0, depth);
                using (RegistryKey key = root.OpenSubKey(prefix))
                {
                    // The first missing prefix is stored as a string; Restore deletes that whole
                    // subtree, so anything a test created below it goes too.
                    if (key == null) { saved[path] = prefix; return; }
                    if (depth < parts.Length) continue;
                    var values = new Dictionary<string, object>();
                    foreach (string name in key.GetValueNames()) values[name] = key.GetValue(name);
                    // Only values are kept; subkeys are not.
                    saved[path] = values;
                }
            }
        }

        void Restore(RegistryKey root, string path)
        {
            // A string saved means the key did not exist; a dictionary means it did.
            var values = saved[path] as Dictionary<string, object>;
            // Either the created ancestor or the key itself is deleted with its subtree; false
            // keeps it from throwing when nothing is there.
            root.DeleteSubKeyTree(values == null ? (string)saved[path] : path, false);
            if (values == null) return;
            using (RegistryKey key = root.CreateSubKey(path))
            {
                // The key is recreated holding only the saved values, so values a test added are
                // gone.
                foreach (var value in values) key.SetValue(value.Key, value.Value);
            }
        }
    }
}
