using Microsoft.Win32;
using SyriRel.RegistryUtility;
using System;


namespace SyriRel.Settings
{
    /// <summary>
    /// Options are stored as values under HKLM\SOFTWARE\SyriRel. Writing there normally needs
    /// administrative rights.
    /// </summary>
    public class SettingsManager
    {
        /// <summary>
        /// Any failure, such as a missing key, a missing value or a value that is not an integer,
        /// reads as false. Only a value that parses to a non-zero integer is true.
        /// </summary>
        public static bool getBoolOption(string name)
        {
            int intResult = 0;

            try
            {
                // Creates the key if it is missing so that the open below can find it. The
                // returned key is not used.
                RegistryKey key = RegistryUtil.CreateKey(@"HKLM\SOFTWARE\SyriRel");
                key = RegistryUtil.GetKey(@"HKLM\SOFTWARE");
                key = key.OpenSubKey("SyriRel");
                intResult = int.Parse(key.GetValue(name).ToString());
            }
            catch (Exception e)
            {
                intResult = 0;
            }
            
            return !(intResult == 0);
        }

        /// <summary>
        /// Returns "" when the value is absent. Unlike getBoolOption, it throws if the SyriRel key
        /// cannot be opened.
        /// </summary>
        public static string getStringOption(string name)
        {
            RegistryKey key = RegistryUtil.CreateKey(@"HKLM\SOFTWARE\SyriRel");
            key = RegistryUtil.GetKey(@"HKLM\SOFTWARE");
            key = key.OpenSubKey("SyriRel");
            if (key.GetValue(name)!=null)
                return key.GetValue(name).ToString();
            else
                return "";
        }

        /// <summary>
        /// Booleans are stored as DWORD 1 or 0, which matches what getBoolOption parses.
        /// </summary>
        public static void setBoolOption(string name, bool value)
        {
            RegistryKey key = RegistryUtil.CreateKey(@"HKLM\SOFTWARE\SyriRel");
            key = RegistryUtil.GetWritableKey(@"HKLM\SOFTWARE\SyriRel");
            if (value)
                key.SetValue(name, 1, RegistryValueKind.DWord);
            else
                key.SetValue(name, 0, RegistryValueKind.DWord);
            key.Close();
        }

        public static void setStringOption(string name, string value)
        {

            RegistryKey key = RegistryUtil.CreateKey(@"HKLM\SOFTWARE\SyriRel");
            key = RegistryUtil.GetWritableKey(@"HKLM\SOFTWARE\SyriRel");
            key.SetValue(name, value, RegistryValueKind.String);
            key.Close();
        }
    }
}
