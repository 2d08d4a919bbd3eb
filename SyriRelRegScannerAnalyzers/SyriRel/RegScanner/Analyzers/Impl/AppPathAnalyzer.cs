/*
 * Scans the App Paths registry key for entries whose default value names a file that cannot be
 * found, and records each such subkey as a key error through the base class. Each subkey is
 * opened, read and closed inside its own try, so an exception on one entry is logged and the loop
 * goes on to the next.
 */
using System;
using SyriRel.Logger;
using SyriRel.RegistryUtility;
using Microsoft.Win32;

namespace SyriRel.RegScanner.Analyzers.Impl
{
    public class AppPathAnalyzer : AbstractAnalyzer
    {
        public AppPathAnalyzer()
        {
            FixLogModuleName = Modules.FIX_APPPATH;
            ScanLogModuleName = Modules.SCAN_APPPATH;
        }

        public override void routine()
        {
            LogManager.Log(Modules.SCAN_APPPATH, " > routine");
            RegistryKey apppathkey = RegistryUtil.GetKey("HKLM\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths");
            int count = 0;
            foreach (string key in apppathkey.GetSubKeyNames())
            {
                count++;
                // Only every pause-th subkey updates Current for progress display. For example,
                // with a pause of 50, the 50th, 100th and later entries are shown. Current is the
                // parent key's text joined directly to the subkey name.
                if (count % pause == 0)
                    Current = apppathkey.ToString() + key;
                try
                {
                    RegistryKey item = apppathkey.OpenSubKey(key);
                    // GetValue("") reads the key's default value. A subkey without one yields null
                    // and is passed over without a report.
                    String pat = (string)item.GetValue("");
                    if (pat != null)
                    {
                        // The value is checked as stored (fileExists takes a quoted path and drops
                        // arguments), so one with environment variables may be reported as missing.
                        if (!FileUtil.fileExists(pat))
                        {
                            AddKeyError(item.Name,"Referenced file doesn't exist:");
                        }
                    }
                    item.Close();
                }
                catch (Exception e)
                {
                    LogManager.Log(Modules.SCAN_APPPATH, e);
                }
            }
            apppathkey.Close();
            LogManager.Log(Modules.SCAN_APPPATH, " < routine");
        }

        #region IAnalyzer Members

        public override String Name { get { return "Application Paths"; } }

        #endregion
    }
}
