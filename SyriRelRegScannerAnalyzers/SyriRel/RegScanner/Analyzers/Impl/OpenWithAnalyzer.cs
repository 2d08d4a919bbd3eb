/*
 * Finds Open With entries that name programs which cannot be located. routine reads the programs
 * registered under App Paths. Then, for every class key in HKCR that has an OpenWithList subkey,
 * it checks each listed program name as given, against that registration and in each folder on
 * PATH. A name found nowhere has its OpenWithList subkey reported through AddKeyError.
 */
using System;
using System.Collections.Generic;
using SyriRel.RegistryUtility;
using SyriRel.Logger;

namespace SyriRel.RegScanner.Analyzers.Impl
{
    public class OpenWithAnalyzer: AbstractAnalyzer
    {
        public OpenWithAnalyzer()
        {
            FixLogModuleName = Modules.FIX_OPENWITH;
            ScanLogModuleName = Modules.SCAN_OPENWITH;
        }

        public override void routine()
        {
            LogManager.Log(Modules.SCAN_OPENWITH, " > routine");
            int count = 0;
            Microsoft.Win32.RegistryKey HKCR = RegistryUtil.GetKey(@"HKCR");

            // Lower-cased App Paths subkey names. If that key cannot be read, the list stays empty
            // and only the file checks apply.
            List<string> exes = new List<string>();
            try
            {
                Microsoft.Win32.RegistryKey appPathsKey = RegistryUtil.GetKey(@"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths");
                foreach (string exe in appPathsKey.GetSubKeyNames())
                {
                    exes.Add(exe.ToLower());
                }
            }
            catch (Exception)
            {
            }

            foreach (string hk in HKCR.GetSubKeyNames())
            {
                try
                {
                    using (Microsoft.Win32.RegistryKey k = HKCR.OpenSubKey(hk))
                    if (k != null)
                    {
                        using (Microsoft.Win32.RegistryKey k2 = k.OpenSubKey("OpenWithList"))
                        if (k2 != null)
                        {
                            foreach (string program in k2.GetSubKeyNames())
                            {
                                string keky = @"%PATH%\" + program;
                                // PATH is split at semicolons. If the variable is unset, Split
                                // throws, and that whole class key is logged and skipped.
                                string[] paths = Environment.GetEnvironmentVariable("PATH").Split(';');
                                count++;
                                if (count % pause == 0)
                                {
                                    Current = keky;
                                }
                                // A bare name such as app.exe is checked relative to the current
                                // folder first, then against App Paths, then as each PATH folder
                                // plus a backslash plus the name. The first two checks end early
                                // with continue.
                                if (!FileExists(program))
                                {
                                    if (exes.Contains(program.ToLower()))
                                        continue;
                                    bool dontDoit = false;
                                    foreach (string path in paths)
                                    {
                                        if (FileExists(path + @"\" + program))
                                        {
                                            dontDoit = true;
                                        }
                                    }
                                    if (dontDoit)
                                        continue;
                                    // Reports the program's subkey under OpenWithList; AddKeyError
                                    // still applies its blackList and keyword filters.
                                    AddKeyError(k2.OpenSubKey(program).Name, "Application not exists");
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Log(Modules.SCAN_OPENWITH, ex);
                }
            }
            LogManager.Log(Modules.SCAN_OPENWITH, " < routine");
        }
        
        public override string Name
        {
            get
            {
                return "Program associations";
            }
        }
    }
}
