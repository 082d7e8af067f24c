/*
 * Reads the profiler names and class IDs from the XML config file beside this assembly, and writes
 * the chosen one and the link switch into the product's key under HKLM. The constructor loads the
 * list once. ProfilerNames and SelectByName both read it through Shown, so setting
 * ShowOnlyAvailableProfilers first limits both to profilers whose class ID is registered. Each
 * write opens the product key afresh and closes it right after.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Win32;

namespace Configuration
{
    /// <summary>
    /// The coverage profilers known from typemockconfig.xml, which of them is linked with the
    /// engine, and whether linking is enabled. The selection is kept under the product's registry
    /// key, so a later start or stop sees it.
    /// </summary>
    public class ProfilersModel
    {
        const string LinkEnabledValue = "LinkEnabled";
        const string LinkedProfilerValue = "LinkedProfiler";
        const string LinkedProfilerClsidValue = "LinkedProfilerClsid";

        /// <summary>
        /// Name and class ID pairs, in the order the Profiler elements appear in the file;
        /// duplicates are kept.
        /// </summary>
        readonly List<KeyValuePair<string, string>> known = new List<KeyValuePair<string, string>>();

        public ProfilersModel()
        {
            XmlDocument config = new XmlDocument();
            // The file is looked up in the directory of this assembly's own file, not the working
            // directory.
            config.Load(Path.Combine(Path.GetDirectoryName(typeof(ProfilersModel).Assembly.Location), "typemockconfig.xml"));
            foreach (XmlElement profiler in config.SelectNodes("/TypemockConfig/Profilers/Profiler"))
            {
                // GetAttribute returns an empty string for a missing attribute, so a Key is never
                // null here; SelectByName relies on that to detect "not found".
                known.Add(new KeyValuePair<string, string>(profiler.GetAttribute("Name"), profiler.GetAttribute("Clsid")));
            }
        }

        public bool ShowOnlyAvailableProfilers { get; set; }

        public bool Enabled
        {
            set
            {
                using (RegistryKey key = ProductKey())
                {
                    // Stored as a DWORD, 1 or 0.
                    key.SetValue(LinkEnabledValue, value ? 1 : 0);
                }
            }
        }

        public string[] ProfilerNames
        {
            // The names come back in file order, after the same filter SelectByName uses.
            get { return Shown().ConvertAll(p => p.Key).ToArray(); }
        }

        public bool SelectByName(string name)
        {
            // The comparison ignores case, so "partcover" matches "PartCover"; with duplicate
            // names the first in file order wins.
            KeyValuePair<string, string> profiler = Shown().Find(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase));
            // Find returns default(KeyValuePair) when nothing matches, whose Key is null, and no
            // registry value is written.
            if (profiler.Key == null)
                return false;
            using (RegistryKey key = ProductKey())
            {
                // The stored name is the one from the config file, not the caller's spelling.
                key.SetValue(LinkedProfilerValue, profiler.Key);
                key.SetValue(LinkedProfilerClsidValue, profiler.Value);
            }
            return true;
        }

        List<KeyValuePair<string, string>> Shown()
        {
            // When the flag is off, the shared list itself is returned, so callers must not change
            // it.
            return ShowOnlyAvailableProfilers ? known.FindAll(p => IsRegistered(p.Value)) : known;
        }

        static bool IsRegistered(string clsid)
        {
            // A class ID counts as available when HKEY_CLASSES_ROOT\CLSID\<clsid> exists; no check
            // is made on its contents.
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + clsid))
            {
                return key != null;
            }
        }

        static RegistryKey ProductKey()
        {
            // If the Wow6432Node key exists, the product key is written under it instead.
            using (RegistryKey wow = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node"))
            {
                // CreateSubKey makes the key if it is missing and opens it writable; the caller
                // disposes it.
                return Registry.LocalMachine.CreateSubKey(wow != null ? @"SOFTWARE\Wow6432Node\TypeMock\TypeMock.NET" : @"SOFTWARE\TypeMock\TypeMock.NET");
            }
        }
    }
}
