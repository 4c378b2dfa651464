/*
 * Registry reads that give null (or the type's default) where a key or value is absent.
 */
using System;
using Microsoft.Win32;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public static class RegistryUtils
    {
        /// <summary>
        /// OpenSubKey gives null when the path does not exist, so each caller here accepts a null
        /// key. The caller owns the returned key and must dispose it.
        /// </summary>
        public static RegistryKey OpenRegistry(RegistryHive hive, RegistryView view, string path)
        {
            return RegistryKey.OpenBaseKey(hive, view).OpenSubKey(path);
        }

        /// <summary>
        /// A null key gives null rather than an exception. That lets OpenRegistry's result for an
        /// absent path go straight in.
        /// </summary>
        public static string[] GetSubKeyNames(RegistryKey key) => key?.GetSubKeyNames();

        public static string[] GetSubKeyNames(RegistryHive hive, RegistryView view, string path)
        {
            using (var key = OpenRegistry(hive, view, path))
            {
                return GetSubKeyNames(key);
            }
        }

        /// <summary>
        /// The root must not be null. The subkey is opened only to test for it and is disposed at
        /// once.
        /// </summary>
        public static bool SubKeyExists(RegistryKey root, string path)
        {
            using (var key = root.OpenSubKey(path))
            {
                return key != null;
            }
        }

        public static string ReadValue(RegistryKey key, string name) => key?.GetValue(name)?.ToString();

        public static string ReadValue(RegistryKey root, string path, string name)
        {
            using (var key = root.OpenSubKey(path))
            {
                return ReadValue(key, name);
            }
        }

        /// <summary>
        /// Example: a DWORD value comes back boxed as int. ReadValue&lt;long&gt; finds it is not a
        /// long and converts 5 to 5L. For T = int?, the target is int, because ChangeType cannot
        /// target Nullable.
        /// </summary>
        public static T ReadValue<T>(RegistryKey key, string name)
        {
            var value = key?.GetValue(name);
            // An absent key or value gives default(T): null for strings and nullables, 0 for int.
            if (value == null)
            {
                return default(T);
            }
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return value is T typed ? typed : (T)Convert.ChangeType(value, type);
        }

        /// <summary>
        /// This overload always opens the Default view, unlike GetSubKeyNames, which takes one.
        /// </summary>
        public static T ReadValue<T>(RegistryHive hive, string path, string name)
        {
            using (var key = OpenRegistry(hive, RegistryView.Default, path))
            {
                return ReadValue<T>(key, name);
            }
        }
    }
}
