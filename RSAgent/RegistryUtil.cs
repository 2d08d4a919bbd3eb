using System;
using Microsoft.Win32;

namespace RSAgent
{
    public class RegistryUtil
    {
        /// <summary>
        /// Returns null when the subkey is missing. A bare hive path returns the hive itself, which
        /// is then left open.
        /// </summary>
        public static RegistryKey GetKey(string path)
        {
            string subPath = null;
            var hive = GetHive(path, out subPath);
            try
            {
                // The hive is closed only when a subkey was opened from it, so the caller never
                // receives a closed hive.
                return subPath == string.Empty ? hive : hive.OpenSubKey(subPath);
            }
            catch (Exception e)
            {
                throw new Exception("Error occurs while accessing the registry.", e);
            }
            finally { if (subPath != string.Empty) hive.Close(); }
        }

        public static RegistryKey GetWritableKey(string path)
        {
            string subPath = null;
            var hive = GetHive(path, out subPath);
            try
            {
                return subPath == string.Empty ? hive : hive.OpenSubKey(subPath, true);
            }
            catch (Exception e)
            {
                throw new Exception("Error occurs while accessing the registry.", e);
            }
            finally { if (subPath != string.Empty) hive.Close(); }
        }

        /// <summary>
        /// Splits at the first backslash. "HKLM\A\B" gives hive HKLM and subPath "A\B"; "HKLM"
        /// alone gives an empty subPath. An empty path or one ending in a backslash throws.
        /// </summary>
        public static RegistryKey GetHive(string path, out string subPath)
        {
            if (path == null || path == "")
                throw new ArgumentException("The path can not end with '\\'", path);
            if (path.EndsWith(@"\"))
                throw new ArgumentException("The path can not end with '\\'", path);

            string hiveName = null;

            // fetch first segment as hive path
            int offset = path.IndexOf('\\');
            if (offset < 0)
            {
                hiveName = path;
                subPath = string.Empty;
            }
            else
            {
                hiveName = path.Substring(0, offset);
                subPath = path.Substring(offset + 1);
            }

            return GetHiveRegistryKey(hiveName);
        }

        public static RegistryKey GetParent(RegistryKey value)
        {
            // RegistryKey.Name starts with the long hive name, such as HKEY_LOCAL_MACHINE, which
            // GetHiveRegistryKey also accepts.
            bool check = value.Name.Contains(@"\");
            int startindexoflastnode = value.Name.LastIndexOf(@"\");
            // For "HKEY_LOCAL_MACHINE\A\B" the parent is "HKEY_LOCAL_MACHINE\A".
            string parent = value.Name.Substring(0, startindexoflastnode);
            RegistryKey pk = GetWritableKey(parent);

            // check for null before returning.
            if (pk != null)
                return pk;
            return null;
        }

        public static RegistryKey GetHiveRegistryKey(string name)
        {
            switch (name)
            {
                case "HKCR":
                case "HKEY_CLASSES_ROOT":
                    return Registry.ClassesRoot;

                case "HKCU":
                case "HKEY_CURRENT_USER":
                    return Registry.CurrentUser;

                case "HKLM":
                case "HKEY_LOCAL_MACHINE":
                    return Registry.LocalMachine;

                case "HKU":
                case "HKEY_USERS":
                    return Registry.Users;

                case "HKCC":
                    return Registry.CurrentConfig;

                case "HKPD":
                    return Registry.PerformanceData;

                case "HKDD":
                    return Registry.DynData;

                default:
                    throw new ArgumentException(name, string.Format("The {0} is a unknown hive name.", name));
            }
        }

        /// <summary>
        /// Opens the key if it exists and creates it otherwise. Any failure returns null instead of
        /// throwing.
        /// </summary>
        public static RegistryKey CreateKey(string key)
        {
            string subPath = null;
            RegistryKey result = null;

            var hive = GetHive(key, out subPath);
            try
            {
                result = hive.OpenSubKey(subPath);
                if (result != null)
                    return result;
                result = hive.CreateSubKey(subPath);
                return result;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                hive.Close();
            }
        }

        /// <summary>
        /// Deletes the key and everything under it through a writable handle to its parent.
        /// </summary>
        public static void DeleteKey(string k)
        {
            RegistryKey rk1 = RegistryUtil.GetWritableKey(k);
            string name = rk1.Name;
            
            rk1 = RegistryUtil.GetParent(rk1);
            string parentname = rk1.Name;

            // The name relative to the parent; "HKEY_LOCAL_MACHINE\A\B" under parent
            // "HKEY_LOCAL_MACHINE\A" gives "B".
            string remaining = name.Substring(parentname.Length+1);

            rk1.DeleteSubKeyTree(remaining);
        }
    }
}
