using System;
using System.Data;
using System.Windows.Forms;
using Microsoft.Win32;
using SyriRel.Logger;
using SyriRel.RegistryUtility;

namespace SyriRel.Controls.Pages
{
    /// <summary>
    /// Lists and changes the programs started from the Run keys of HKLM and HKCU. A disabled
    /// program is moved out of its Run key into HKLM\SOFTWARE\SyriRel\Startup\HKLM or ...\HKCU
    /// (one subkey per location, same value name and data), so it can be listed and enabled again.
    /// </summary>
    class StartupFiller
    {
        /// <summary>
        /// The Location column holds one of these paths, and its hive part names the subkey of
        /// disabledKey that keeps the entries disabled from it.
        /// </summary>
        private static string[] locations = new string[] { "HKLM\\Software\\Microsoft\\Windows\\CurrentVersion\\Run",
                                                           "HKCU\\Software\\Microsoft\\Windows\\CurrentVersion\\Run" };

        private const string disabledKey = "HKLM\\SOFTWARE\\SyriRel\\Startup";

        /// <summary>
        /// Rebuilds dt with columns Program (value name), Filename (command), Location (Run key)
        /// and Status, the enabled entries of each location first, then its disabled ones.
        /// </summary>
        public static void Create(DataTable dt)
        {
            dt.Clear();

            try
            {
                foreach (string location in locations)
                {
                    AddRows(dt, location, location, "Enabled");
                    AddRows(dt, DisabledPath(location), location, "Disabled");
                }
            }
            catch (Exception e)
            {
                LogManager.Log(Modules.ERRORS, e);
            }
        }

        public static void DisableItem(DataGridViewRow row)
        {
            string location = row.Cells[2].Value.ToString();
            RegistryUtil.CreateKey(DisabledPath(location));
            Move(row.Cells[0].Value.ToString(), location, DisabledPath(location));
        }

        public static void EnableItem(DataGridViewRow row)
        {
            string location = row.Cells[2].Value.ToString();
            RegistryUtil.CreateKey(location);
            Move(row.Cells[0].Value.ToString(), DisabledPath(location), location);
        }

        /// <summary>
        /// Removes the entry from the key its status says it is in.
        /// </summary>
        public static void DeleteItem(DataGridViewRow row)
        {
            string location = row.Cells[2].Value.ToString();
            string path = (row.Cells[3].Value.ToString() == "Disabled") ? DisabledPath(location) : location;

            try
            {
                RegistryKey rk = RegistryUtil.GetWritableKey(path);
                if (rk != null)
                {
                    rk.DeleteValue(row.Cells[0].Value.ToString(), false);
                    rk.Close();
                }
            }
            catch (Exception e)
            {
                LogManager.Log(Modules.ERRORS, e);
            }
        }

        private static string DisabledPath(string location)
        {
            // "HKLM\Software\...\Run" gives "HKLM\SOFTWARE\SyriRel\Startup\HKLM".
            return disabledKey + "\\" + location.Substring(0, location.IndexOf('\\'));
        }

        private static void AddRows(DataTable dt, string path, string location, string status)
        {
            RegistryKey rk = RegistryUtil.GetKey(path);

            if (rk != null)
            {
                foreach (string name in rk.GetValueNames())
                {
                    DataRow dr = dt.NewRow();
                    dr[0] = name;
                    dr[1] = rk.GetValue(name, "", RegistryValueOptions.DoNotExpandEnvironmentNames).ToString();
                    dr[2] = location;
                    dr[3] = status;
                    dt.Rows.Add(dr);
                }
                rk.Close();
            }
        }

        /// <summary>
        /// Writes the value with its kind under the target key first and only then deletes it
        /// from the source, so a failure never loses the entry.
        /// </summary>
        private static void Move(string name, string from, string to)
        {
            try
            {
                RegistryKey source = RegistryUtil.GetWritableKey(from);
                RegistryKey target = RegistryUtil.GetWritableKey(to);

                if (source != null && target != null && source.GetValue(name) != null)
                {
                    target.SetValue(name, source.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames), source.GetValueKind(name));
                    source.DeleteValue(name);
                }

                if (source != null) source.Close();
                if (target != null) target.Close();
            }
            catch (Exception e)
            {
                LogManager.Log(Modules.ERRORS, e);
            }
        }
    }
}
