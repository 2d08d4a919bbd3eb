using System;
using Microsoft.Win32;

namespace SyriRel.RegistryUtility {
  /// <summary>
  /// Paths are written as "HIVE\sub\key", where HIVE is a short or long hive name accepted by
  /// GetHiveRegistryKey, for example "HKLM\SOFTWARE\SyriRel".
  /// </summary>
  public partial class RegistryUtil {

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
      temp.Close();
      string parentName = parent.Name;

      // The relative name is the full name minus the parent name and its separator. For example
      // "HKEY_CURRENT_USER\A\B" under "HKEY_CURRENT_USER\A" gives "B", and the whole subtree under
      // it is deleted.
      parent.DeleteSubKeyTree(keyName.Substring(parentName.Length + 1));
      parent.Close();
    }
  }
}
