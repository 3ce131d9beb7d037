using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using Common.Core.Comparison;
using Microsoft.Win32;

namespace Common.WinInterop.Helpers
{
    /// <summary>
    /// Registry access that answers null or the given default instead of throwing.
    /// </summary>
    public static class RegistryHelper
    {
        /// <summary>
        /// Value key that stands for the subkey's own name (its last path segment) in FindSubKey filters.
        /// </summary>
        private const string SubKeyNameValueKey = "This|>Default";

        /// <summary>
        /// Registry view to open a hive in; the values are the KEY_WOW64_* access flags.
        /// </summary>
        public enum RegistryView
        {
            Default = 0,
            Registry64 = 0x0100,
        }

        /// <summary>
        /// An open key reached through SafeOpenSubKeyWithView; invalid once closed.
        /// </summary>
        public sealed class RegistryHandle
        {
            private RegistryKey key;

            internal RegistryHandle(RegistryKey key)
            {
                this.key = key;
            }

            internal RegistryKey Key { get { return key; } }

            public bool IsInvalid { get { return key == null; } }

            public void Close()
            {
                if (key != null)
                    key.Close();
                key = null;
            }
        }

        public static RegistryKey SafeOpenSubKey(RegistryKey parent, string name, bool writable)
        {
            try
            {
                return parent == null ? null : parent.OpenSubKey(name, writable);
            }
            catch { return null; }
        }

        public static RegistryKey SafeOpenSubKey(RegistryKey parent, string name, RegistryKeyPermissionCheck permissionCheck, RegistryRights rights)
        {
            try
            {
                return parent == null ? null : parent.OpenSubKey(name, permissionCheck, rights);
            }
            catch { return null; }
        }

        /// <summary>
        /// Opens a subkey of the hive in the given view (e.g. the 64-bit view from a 32-bit process);
        /// null when it cannot be opened.
        /// </summary>
        public static RegistryHandle SafeOpenSubKeyWithView(RegistryHive hive, RegistryView view, string name, bool writable)
        {
            try
            {
                var netView = view == RegistryView.Registry64 ? Microsoft.Win32.RegistryView.Registry64
                    : Microsoft.Win32.RegistryView.Default;
                using (var baseKey = RegistryKey.OpenBaseKey(hive, netView))
                {
                    var key = baseKey.OpenSubKey(name, writable);
                    return key == null ? null : new RegistryHandle(key);
                }
            }
            catch { return null; }
        }

        public static object SafeGetValue(RegistryKey key, string name, object defaultValue, RegistryValueOptions options)
        {
            try
            {
                return key == null ? defaultValue : key.GetValue(name, defaultValue, options);
            }
            catch { return defaultValue; }
        }

        public static object SafeGetValue(RegistryHandle handle, string name, object defaultValue)
        {
            return handle == null || handle.IsInvalid ? defaultValue : SafeGetValue(handle.Key, name, defaultValue, RegistryValueOptions.None);
        }

        /// <summary>
        /// Returns the first subkey (searching below each subkey too when recursive) whose values match
        /// the filter, or null. The returned key stays open and belongs to the caller.
        /// </summary>
        public static RegistryKey FindSubKey(RegistryKey key, bool recursive, CompareExpression filter)
        {
            foreach (var subKey in OpenSubKeys(key))
            {
                if (filter.Compare(ValuesOf(subKey)))
                    return subKey;

                var found = recursive ? FindSubKey(subKey, true, filter) : null;
                if (found != null)
                    return found;

                subKey.Close();
            }
            return null;
        }

        /// <summary>
        /// Opens every subkey (and, when recursive, every key below them) read-only; the caller closes them.
        /// </summary>
        public static List<RegistryKey> FindAllSubKeys(RegistryKey key, bool recursive)
        {
            var result = new List<RegistryKey>();
            foreach (var subKey in OpenSubKeys(key))
            {
                result.Add(subKey);
                if (recursive)
                    result.AddRange(FindAllSubKeys(subKey, true));
            }
            return result;
        }

        private static IEnumerable<RegistryKey> OpenSubKeys(RegistryKey key)
        {
            string[] names;
            try { names = key.GetSubKeyNames(); }
            catch { yield break; }

            foreach (var name in names)
            {
                var subKey = SafeOpenSubKey(key, name, false);
                if (subKey != null)
                    yield return subKey;
            }
        }

        private static Transformer ValuesOf(RegistryKey subKey)
        {
            return valueKey =>
            {
                var name = valueKey as string;
                if (name == SubKeyNameValueKey)
                    return subKey.Name.Substring(subKey.Name.LastIndexOf('\\') + 1);
                return SafeGetValue(subKey, name, null, RegistryValueOptions.None);
            };
        }
    }
}
