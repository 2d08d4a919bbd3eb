/*
 * Turns text paths such as "HKLM\SOFTWARE\SyriRel" into RegistryKey objects. GetHive splits the
 * path and maps the hive name to a static root key, and the open, create and delete helpers build
 * on it. When a subkey is opened, the root is closed and the caller owns the returned key. A path
 * naming only a hive returns the shared root itself.
 */
using Microsoft.Win32;
using System;

namespace RSListener
{
    public class RegistryUtil
    {
        public static RegistryKey GetKey(string path)
        {
            string subPath;
            RegistryKey registryKey = GetHive(path, out subPath);
            try
            {
                // OpenSubKey gives null for a missing subkey, so callers must check the result.
                return (subPath == string.Empty) ? registryKey : registryKey.OpenSubKey(subPath);
            }
            catch (Exception e)
            {
                throw new Exception("Error occurs while accessing the registry.", e);
            }
            finally
            {
                // The root is closed only after a subkey was opened, so a bare hive path hands
                // back the root unclosed.
                if (subPath != string.Empty)
                {
                    registryKey.Close();
                }
            }
        }

        public static RegistryKey GetWritableKey(string path)
        {
            string subPath;
            RegistryKey registryKey = GetHive(path, out subPath);
            try
            {
                // The key opens with write access, which lets DeleteKey remove subtrees beneath
                // the key's parent.
                return (subPath == string.Empty) ? registryKey : registryKey.OpenSubKey(subPath, true);
            }
            catch (Exception e)
            {
                throw new Exception("Error occurs while accessing the registry.", e);
            }
            finally
            {
                if (subPath != string.Empty)
                {
                    registryKey.Close();
                }
            }
        }
        /// <summary>
        /// Splits at the first backslash, so "HKLM\SOFTWARE\SyriRel" gives hive "HKLM" and subPath
        /// "SOFTWARE\SyriRel".
        /// </summary>
        public static RegistryKey GetHive(string path, out string subPath)
        {
            String hive = null;
            subPath = null;
            if (path == null || path == "")
            {
                // A null or empty path is rejected with the same message as a trailing backslash.
                throw new ArgumentException("The path can not end with '\\'", path);
            }
            if (path.EndsWith("\\"))
            {
                throw new ArgumentException("The path can not end with '\\'", path);

            }
            int offset = path.IndexOf('\\');
            if (offset < 0)
            {
                hive = path;
                subPath = String.Empty;
            }
            else
            {
                hive = path.Substring(0, offset);
                subPath = path.Substring(offset + 1);
            }
            return GetHiveRegistryKey(hive);
        }

        public static RegistryKey GetParent(RegistryKey value)
        {
            int startingOfParentName = value.Name.IndexOf("\\");
            int endingOfParentName = value.Name.LastIndexOf("\\");

            // For a Name of "HKEY_LOCAL_MACHINE\SOFTWARE\SyriRel" this gives
            // "HKEY_LOCAL_MACHINE\SOFTWARE". That string can be reopened because the full hive
            // names are accepted alongside the short forms.
            string parentName = value.Name.Substring(0, endingOfParentName);
            RegistryKey parentRegistryKey = GetWritableKey(parentName);

            if (parentRegistryKey != null)
            {
                return parentRegistryKey;
            }
            else
            {
                return null;
            }
        }

        public static RegistryKey GetHiveRegistryKey(string name)
        {
            // Matching is exact and case-sensitive, so "hklm" falls to the default case and
            // throws.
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

        public static RegistryKey CreateKey(string key)
        {
            RegistryKey result = null;
            string subKey = null;
            RegistryKey hive = GetHive(key, out subKey);
            try
            {
                // The key is first opened read-only, and CreateSubKey runs only when it does not
                // exist yet.
                result = hive.OpenSubKey(subKey);
                if (result != null)
                {
                    return result;
                }
                result = hive.CreateSubKey(subKey);
                return result;

            }
            catch (Exception ex)
            {
                //Do nothing.
                return null;
            }
            finally
            {
                // Only the hive is closed here; the key returned stays open for the caller.
                hive.Close();
            }
        }
        public static void DeleteKey(string k)
        {
            // If the key does not exist, currentKey is null and reading Name throws.
            RegistryKey currentKey = GetWritableKey(k);
            String currName = currentKey.Name;
            currentKey = RegistryUtil.GetParent(currentKey);
            String parentName = currentKey.Name;
            // With currName "HKEY_LOCAL_MACHINE\SOFTWARE\A\B" and parentName
            // "HKEY_LOCAL_MACHINE\SOFTWARE\A", skipping the parent and its backslash leaves "B",
            // whose whole subtree is deleted.
            currentKey.DeleteSubKeyTree(currName.Substring(parentName.Length + 1));
        }
    }
}
