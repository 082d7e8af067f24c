/*
 * Wraps RegistryKey calls for the product's settings, removing any leading backslashes from subkey
 * paths before opening or creating them.
 */
using Microsoft.Win32;

namespace Configuration
{
    /// <summary>
    /// Registry reads and writes for the product's settings. Paths may start with a backslash.
    /// </summary>
    public static class RegistryAccess
    {
        public static void SetNamedValue(RegistryKey key, string name, object value)
        {
            key.SetValue(name, value);
        }

        public static object GetValue(RegistryKey key, string name)
        {
            return key.GetValue(name);
        }

        public static object GetValue(RegistryKey key, string name, object defaultValue)
        {
            // The default comes back only when the value is missing from the key.
            return key.GetValue(name, defaultValue);
        }

        public static RegistryKey CreateSubKey(RegistryKey root, string path)
        {
            // TrimStart drops every leading backslash, so "\\SOFTWARE\X" becomes "SOFTWARE\X"; a
            // root-relative path must not begin with one.
            return root.CreateSubKey(path.TrimStart('\\'));
        }

        public static RegistryKey OpenSubKey(RegistryKey root, string path, bool writable)
        {
            return root.OpenSubKey(path.TrimStart('\\'), writable);
        }
    }
}
