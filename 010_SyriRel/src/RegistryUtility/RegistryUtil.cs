using System;
using Microsoft.Win32;

namespace SyriRel.RegistryUtility {
  /// <summary>
  /// Paths are written as "HIVE\sub\key", where HIVE is a short or long hive name accepted by
  /// GetHiveRegistryKey, for example "HKLM\SOFTWARE\SyriRel".
  /// </summary>
  public class RegistryUtil {

    /// <summary>
    /// Gets the registry key.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    public static RegistryKey GetKey(string path) {
      string subPath;

      //Get the hive
      RegistryKey hive = GetHive(path, out subPath);
      try {
        // A path with no subkey returns the shared hive object itself, so callers must not assume
        // they own it in that case. OpenSubKey returns null when the subkey does not exist.
        return subPath == String.Empty ? hive : hive.OpenSubKey(subPath);
      } catch (Exception exc) {
        throw new Exception("Error occurs while accessing the registry.", exc);
      } finally {
        // The hive is closed only when a subkey was opened from it. The key that was opened stays
        // usable after its parent hive object is closed.
        if(subPath != String.Empty) {
          hive.Close();
        }
      }
    }

    /// <summary>
    /// Gets the writable key
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    public static RegistryKey GetWritableKey(string path) {
      string subPath;

      //Get the hive
      RegistryKey hive = GetHive(path, out subPath);
      try {
        //Return the hive if there is no subpath
        return subPath == String.Empty ? hive : hive.OpenSubKey(subPath, true);
      }
      catch (Exception exc) {
        throw new Exception("Error occurs while accessing the registry.", exc);
      }
      finally {
        if (subPath != String.Empty) {
          hive.Close();
        }
      }
    }

    /// <summary>
    /// Gets the registry hive.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="subPath">The sub path.</param>
    /// <returns></returns>
    public static RegistryKey GetHive(string path, out string subPath) {
      string hiveName;
      int pos;

      // A null or empty path is rejected here with the same message as the trailing backslash
      // case.
      if(path == null || path == "") {
        throw new ArgumentException("The path can not end with '\\'", path);
      }

      if (path.EndsWith("\\")) {
        throw new ArgumentException("The path can not end with '\\'", path);
      }

      hiveName = null;
      // The text before the first backslash is the hive name and the rest is the subpath. For
      // example "HKCU\A\B" splits into hive "HKCU" and subPath "A\B", while "HKCU" alone gives an
      // empty subPath.
      if ((pos = path.IndexOf('\\')) < 0) {
        hiveName = path;
        subPath = String.Empty;
      }
      else {
        hiveName = path.Substring(0, pos);
        subPath = path.Substring(pos + 1);
      }

      return GetHiveRegistryKey(hiveName);
    }

    /// <summary>
    /// Gets the parent key.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns></returns>
    public static RegistryKey GetParent(RegistryKey value) {
      // Key names use long hive names, for example "HKEY_LOCAL_MACHINE\X\Y". Everything up to the
      // last backslash, "HKEY_LOCAL_MACHINE\X", is reopened as a writable parent.
      int rootIndex = value.Name.IndexOf("\\");
      int subRoot = value.Name.LastIndexOf("\\");
      string parentName = value.Name.Substring(0, subRoot);
      RegistryKey parentKey = GetWritableKey(parentName);

      if (parentKey != null) {
        return parentKey;
      }

      return null;
    }

    /// <summary>
    /// Gets the hive registry key.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns></returns>
    public static RegistryKey GetHiveRegistryKey(string name) {
      switch (name) {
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
          // Any name not listed here, including a lowercase form of a listed name, throws an
          // exception.
          throw new ArgumentException(name, String.Format("The {0} is a unknown hive name.", name));
      }
    }

    /// <summary>
    /// Creates a new registry key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns></returns>
    public static RegistryKey CreateKey(string key) {

      string subKey=null;

      RegistryKey created = null;
      RegistryKey hive = RegistryUtil.GetHive(key, out subKey);

      try {
        // An existing key is returned as it is rather than created again.
        created = hive.OpenSubKey(subKey);

        if (created != null) {
          return created;
        }

        created = hive.CreateSubKey(subKey);

        return created;
      } catch (Exception) {
        // Any failure, including a missing hive permission, yields null instead of an exception.
        return null;
      }
      finally {
        // The returned key is closed here before the caller receives it. Callers should reopen the
        // path instead of using the returned object.
        if (created != null) {
          created.Close();
        }
        
        hive.Close();
      }
    }

    /// <summary>
    /// Deletes the key.
    /// </summary>
    /// <param name="k">The key.</param>
    public static void DeleteKey(string k) {
      // DeleteKey does nothing when the key does not exist or cannot be opened.
      RegistryKey temp = RegistryUtil.GetWritableKey(k);
      if (temp == null) {
        return;
      }
      string keyName = temp.Name;
      RegistryKey parent = RegistryUtil.GetParent(temp);
      string parentName = parent.Name;

      // The relative name is the full name minus the parent name and its separator. For example
      // "HKEY_CURRENT_USER\A\B" under "HKEY_CURRENT_USER\A" gives "B", and the whole subtree under
      // it is deleted.
      parent.DeleteSubKeyTree(keyName.Substring(parentName.Length + 1));
    }
  }
}
