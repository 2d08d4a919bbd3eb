/*
 * Reads and writes program options as values under HKLM\SOFTWARE\SyriRel. Booleans are stored as
 * DWORD 0 or 1, and strings as String values. Each method calls CreateKey on that path first and
 * then works with a key reopened from it.
 */
using System;
using SyriRel.RegistryUtility;

namespace SyriRel.Settings
{
    public class SettingsManager
    {
        /// <summary>
        /// Any stored value whose text parses to a nonzero integer reads as true; for example, 2
        /// gives true. A missing value, unparsable text or any registry failure is caught and reads
        /// as false.
        /// </summary>
        public static bool getBoolOption(string name)
        {
            int val = 0;
            try {
              Microsoft.Win32.RegistryKey rk = RegistryUtil.CreateKey("HKLM\\SOFTWARE\\SyriRel");
              using (Microsoft.Win32.RegistryKey software = RegistryUtil.GetKey("HKLM\\SOFTWARE"))
                rk = software.OpenSubKey("SyriRel");
              using (rk)
                val = int.Parse(rk.GetValue(name).ToString());
            }
            catch (Exception)
            {
              val = 0;
            }
            
            return (val==0)?false:true;
        }

        public static string getStringOption(string name)
        {
            Microsoft.Win32.RegistryKey rk = RegistryUtil.CreateKey("HKLM\\SOFTWARE\\SyriRel");
            using (Microsoft.Win32.RegistryKey software = RegistryUtil.GetKey("HKLM\\SOFTWARE"))
                rk = software.OpenSubKey("SyriRel");
            string val;
            // A value that does not exist yields an empty string rather than null.
            if (rk.GetValue(name) != null)
            {
              val = rk.GetValue(name).ToString();
            }
            else
            {
                val = "";
            }
            rk.Close();

            return val;

        }


        public static void setBoolOption(string name, bool value)
        {
            Microsoft.Win32.RegistryKey rk = RegistryUtil.CreateKey("HKLM\\SOFTWARE\\SyriRel");
            // The key is reopened writable because SetValue needs write access.
            rk = RegistryUtil.GetWritableKey("HKLM\\SOFTWARE\\SyriRel");
           

            if (value)
            {
                rk.SetValue(name, 1, Microsoft.Win32.RegistryValueKind.DWord);
            }
            else
            {
                rk.SetValue(name, 0, Microsoft.Win32.RegistryValueKind.DWord);
            }
            rk.Close();
        }


        public static void setStringOption(string name, string value)
        {
            Microsoft.Win32.RegistryKey rk = RegistryUtil.CreateKey("HKLM\\SOFTWARE\\SyriRel");
            rk = RegistryUtil.GetWritableKey("HKLM\\SOFTWARE\\SyriRel");
            // The value is always stored as RegistryValueKind.String, whatever text it holds.
            rk.SetValue(name, value, Microsoft.Win32.RegistryValueKind.String);
            rk.Close();
        }
    }
}
