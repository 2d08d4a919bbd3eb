using Microsoft.Win32;
using System;
using System.Security.AccessControl;

namespace SyriRel.RegistryUtility
{
    /// <summary>
    /// The RegistryUtil class provides some useful utilities to access system registry.
    /// </summary>
    public partial class RegistryUtil
    {

        /// <summary>
        /// Opens a new RegistryKey that represents the requested key with read-only access.
        /// </summary>
        /// <param name="path">
        /// The path of the registry key to be opened. The hive section of the path must
        /// be one of the following items:
        ///  - HKCR, HKEY_CLASSES_ROOT
        ///  - HKCU, HKEY_CURRENT_USER
        ///  - HKLM, HKEY_LOCAL_MACHINE
        ///  - HKU,  HKEY_USERS
        ///  - HKCC
        ///  - HKPD
        ///  - HKDD
        /// </param>
        /// <returns>A RegistryKey that represents the requested key.</returns>
        /// <exception cref="ArgumentException">the path is not valid. It might be that:
        ///  - The hive section is wrong.
        ///  - The path is empty or ends with '\\'.</exception>
        public static RegistryKey GetKey(string path)
        {
            string subKey = null;
            RegistryKey key = GetHive(path, out subKey);
            try
            {
                // A path of only a hive, such as "HKLM", returns the shared hive object itself.
                // OpenSubKey returns null for a missing subkey rather than throwing.
                return (subKey == string.Empty) ? key : key.OpenSubKey(subKey);
            }
            catch (Exception e)
            {
                throw new Exception("Error occurs while accessing the registry.", e);
            }
            finally
            {
                // The hive is closed only when a subkey was opened, so the hive object is never
                // handed back already closed.
                if (subKey != string.Empty) key.Close();
            }
        }

        /// <summary>
        /// Opens a new RegistryKey that represents the requested key with write access.
        /// </summary>
        /// <param name="path">
        /// The path of the registry key to be opened. The hive section of the path must
        /// be one of the following items:
        ///  - HKCR, HKEY_CLASSES_ROOT
        ///  - HKCU, HKEY_CURRENT_USER
        ///  - HKLM, HKEY_LOCAL_MACHINE
        ///  - HKU,  HKEY_USERS
        ///  - HKCC
        ///  - HKPD
        ///  - HKDD
        /// </param>
        /// <returns>A RegistryKey that represents the requested key.</returns>
        /// <exception cref="ArgumentException">the path is not valid. It might be that:
        ///  - The hive section is wrong.
        ///  - The path is empty or ends with '\\'.</exception>
        public static RegistryKey GetWritableKey(string path)
        {
            string subKey = null;
            RegistryKey key = GetHive(path, out subKey);
            try
            {
                // Same as GetKey but writable. Failing access rights surface as the wrapped
                // exception.
                return (subKey == string.Empty) ? key : key.OpenSubKey(subKey, true);
            }
            catch (Exception e)
            {
                throw new Exception("Error occurs while accessing the registry.", e);
            }
            finally
            {
                if (subKey != string.Empty) key.Close();
            }
        }

        /// <summary>
        /// Extracts a hive section of a registry path.
        /// </summary>
        /// <param name="path">
        /// The path of the registry key to be opened. The hive section of the path must
        /// be one of the following items:
        ///  - HKCR, HKEY_CLASSES_ROOT
        ///  - HKCU, HKEY_CURRENT_USER
        ///  - HKLM, HKEY_LOCAL_MACHINE
        ///  - HKU,  HKEY_USERS
        ///  - HKCC
        ///  - HKPD
        ///  - HKDD
        /// </param>
        /// <param name="subPath">
        /// The rest of path except the hive section of the path.</param>
        /// <returns>A hive part of the registry key</returns>
        /// <exception cref="ArgumentException">the path is not valid</exception>
        public static RegistryKey GetHive(string path, out string subPath)
        {
            // validate the path
            if (path == null || path == "") { throw new ArgumentException("The path can not end with '\\'", path); }
            // Example: "HKLM\\SOFTWARE" yields hive "HKLM" and subPath "SOFTWARE"; the
            // trailing-separator check prevents an empty final segment.
            if (path.EndsWith("\\")) { throw new ArgumentException("The path can not end with '\\'", path); }

            // get the hive item
            string hiveName = null;
            int k = path.IndexOf('\\');
            if (k < 0)
            {
                // only has hive item in the path
                hiveName = path;
                subPath = string.Empty;
            }
            else
            {
                // hive item is the first part of the path
                hiveName = path.Substring(0, k);
                subPath = path.Substring(k + 1);
            }

            // get the registry key
            return GetHiveRegistryKey(hiveName);
        }

        /// <summary>
        /// Opens a new RegistryKey that represents the parent key of the given key.
        /// </summary>
        /// <param name="value">RegistryKey of the child of the parent key to be opened.</param>
        /// <returns>A RegistryKey that represents the parent key.</returns>
        public static RegistryKey GetParent(RegistryKey value)
        {
            // Example: "HKEY_LOCAL_MACHINE\\SOFTWARE\\X" gives the parent
            // "HKEY_LOCAL_MACHINE\\SOFTWARE", which resolves because full hive names are accepted.
            // Passing a hive itself makes k2 -1, and Substring throws.
            string name = value.Name;
            int k2 = name.LastIndexOf('\\');
            string parentRegPath = name.Substring(0, k2);
            RegistryKey parentKey = RegistryUtil.GetWritableKey(parentRegPath);

            if(parentKey!=null)
            return parentKey;

            return null;
        }

        /// <summary>
        /// Maps a registry hive name to a RegistryKey instance.
        /// The supported hive names are:
        /// <list>
        /// <item>HKCR, HKEY_CLASSES_ROOT</item>
        /// <item>HKCU, HKEY_CURRENT_USER</item>
        /// <item>HKLM, HKEY_LOCAL_MACHINE</item>
        /// <item>HKU,  HKEY_USERS</item>
        /// <item>HKCC</item>
        /// <item>HKPD</item>
        /// <item>HKDD</item>
        /// </list></summary>
        /// <param name="name">the name of a hive.</param>
        /// <returns>the RegistryKey instance that represents the specified hive.</returns>
        public static RegistryKey GetHiveRegistryKey(string name)
        {
            // Matching is case-sensitive, so "hklm" is rejected.
            switch (name)
            {
                case @"HKCR": case @"HKEY_CLASSES_ROOT":
                    return Registry.ClassesRoot;
                case @"HKCU": case @"HKEY_CURRENT_USER":
                    return Registry.CurrentUser;
                case @"HKLM": case @"HKEY_LOCAL_MACHINE":
                    return Registry.LocalMachine;
                case @"HKU": case @"HKEY_USERS":
                    return Registry.Users;
                case @"HKCC":
                    return Registry.CurrentConfig;
                case @"HKPD":
                    return Registry.PerformanceData;
                case @"HKDD":
                    return Registry.DynData;
                default:
                    throw new ArgumentException(name, string.Format("The {0} is a unknown hive name.", name));
            }
        }

        /// <summary>
        /// Creates a new registry key
        /// </summary>
        /// <param name="key"> the key that must be created</param>
        /// <returns>Returns the registry key that represents the newly created
        /// registry key</returns>
        public static RegistryKey CreateKey(string key)
        {
            // The returned key has already been closed in finally. Callers can use it only as a
            // success check and must reopen the key to read or write.
            string subKey = null;
            RegistryKey newKey = null;
            RegistryKey h = GetHive(key, out subKey);
            try
            {
                newKey = h.OpenSubKey(subKey);
                if (newKey != null)
                    return newKey;

                newKey = h.CreateSubKey(subKey);
                return newKey;
            }
            catch (Exception e)
            {
                // Any failure, such as access denied, yields null instead of an exception.
                return null;
            }
            finally
            {
                if (newKey != null) { newKey.Close(); }
                // This closes the hive object; later registry calls reopen hives by path.
                h.Close();
            }
        }

    }
}
