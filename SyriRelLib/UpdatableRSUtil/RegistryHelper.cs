/*
 * Turns a textual registry path into an open RegistryKey: a static table maps full and abbreviated
 * hive names to the .NET root keys, and OpenPath splits the path at its first backslash, looks the
 * hive up there and opens the rest beneath that root.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UpdatableRSUtil
{

    public class RegistryHelper
    {
        /// <summary>
        /// OrdinalIgnoreCase lets hklm, HKLM and HKEY_LOCAL_MACHINE all resolve to
        /// Registry.LocalMachine.
        /// </summary>
        private static Dictionary<string, RegistryKey> Hives = new Dictionary<string, RegistryKey>(StringComparer.OrdinalIgnoreCase);
        private const string CLASSES_ROOT = "HKEY_CLASSES_ROOT";
        private const string CURRENT_USER = "HKEY_CURRENT_USER";
        private const string LOCAL_MACHINE = "HKEY_LOCAL_MACHINE";
        private const string USERS = "HKEY_USERS";
        private const string CURRENT_CONFIG = "HKEY_CURRENT_CONFIG";
        private const string CLASSES_ROOT_SHORT = "HKCR";
        private const string CURRENT_USER_SHORT = "HKCU";
        private const string LOCAL_MACHINE_SHORT = "HKLM";
        private const string USERS_SHORT = "HKU";
        private const string CURRENT_CONFIG_SHORT = "HKCC";

        static RegistryHelper()
        {
            Hives.Add(RegistryHelper.CLASSES_ROOT, Registry.ClassesRoot);
            Hives.Add(RegistryHelper.CURRENT_USER, Registry.CurrentUser);
            Hives.Add(RegistryHelper.LOCAL_MACHINE, Registry.LocalMachine);
            Hives.Add(RegistryHelper.USERS, Registry.Users);
            Hives.Add(RegistryHelper.CURRENT_CONFIG, Registry.CurrentConfig);
            Hives.Add(RegistryHelper.CLASSES_ROOT_SHORT, Registry.ClassesRoot);
            Hives.Add(RegistryHelper.CURRENT_USER_SHORT, Registry.CurrentUser);
            Hives.Add(RegistryHelper.LOCAL_MACHINE_SHORT, Registry.LocalMachine);
            Hives.Add(RegistryHelper.USERS_SHORT, Registry.Users);
            Hives.Add(RegistryHelper.CURRENT_CONFIG_SHORT, Registry.CurrentConfig);
        }

        /// <summary>
        /// Opens a <see cref="RegistryKey"/> for reading.
        /// </summary>
        /// <param name="path">The hive and path to open</param>
        /// <returns>The open <see cref="RegistryKey"/></returns>
        public static RegistryKey OpenPath(string path)
        {
            // Read-only; writes need the overload with writable set to true.
            return RegistryHelper.OpenPath(path, false);
        }

        /// <summary>
        /// Opens a <see cref="RegistryKey"/>.
        /// </summary>
        /// <param name="path">The hive and path to open</param>
        /// <param name="writable">Indicates if the key needs write access</param>
        /// <returns>The open <see cref="RegistryKey"/></returns>
        public static RegistryKey OpenPath(string path, bool writable)
        {
            // For HKLM\Software\X the pattern gives hive HKLM and key Software\X; a path with no
            // backslash, such as HKLM alone, does not match, leaves both groups empty and ends in
            // the ArgumentException below.
            Match pattern = Regex.Match(path, @"(?<hive>\w*)\\(?<key>.*)");
            string hive = pattern.Groups["hive"].Value;
            string key = pattern.Groups["key"].Value;
            if ( Hives.ContainsKey(hive) )
            {
                var topKey = Hives[hive];
                // OpenSubKey returns null rather than throwing when the key does not exist, so
                // callers can receive null.
                return topKey.OpenSubKey(key, writable);
            }
            else
            {
                throw new ArgumentException("Cannot find specified path: " + path, "path");
            }
        }
    }
}
