/*
 * Checks service entries under ControlSet001\Services whose ImagePath contains "system32". A
 * service key is reported when the .sys or .exe file it names is not found under the system
 * directory. Each service key is opened in a using block, so it is disposed even when reading it
 * throws; the exception is logged and the loop continues.
 */
using System;
using SyriRel.RegistryUtility;
using SyriRel.Logger;
using Microsoft.Win32;

namespace SyriRel.RegScanner.Analyzers.Impl
{
    public class DriversAnalyzer : AbstractAnalyzer
    {
        public DriversAnalyzer()
        {
            FixLogModuleName = Modules.FIX_DRIVERS;
            ScanLogModuleName = Modules.SCAN_DRIVERS;
        }

        public override void routine()
        {
            LogManager.Log(Modules.SCAN_DRIVERS, " > routine");
            int count = 0;
            RegistryKey services = RegistryUtil.GetKey("HKLM\\SYSTEM\\ControlSet001\\Services");
            // GetKey returning null skips the whole scan, leaving only the enter and leave log
            // lines.
            if (services != null)
            {
                foreach (string name in services.GetSubKeyNames())
                {
                    try
                    {
                        using (RegistryKey service = services.OpenSubKey(name))
                        if (service != null)
                        {
                            String image = (string)service.GetValue("ImagePath");
                            if (image != null && image.Contains("system32"))
                            {
                                // Keeps the text after the last "system32", including its leading
                                // backslash, then cuts at the first space to drop arguments. For
                                // example, "\SystemRoot\system32\drivers\x.sys -a" becomes
                                // "\drivers\x.sys". The Contains and LastIndexOf matches are
                                // case-sensitive, so an ImagePath spelled "System32" is not
                                // examined.
                                image = image.Substring(image.LastIndexOf("system32") + "system32".Length);
                                if (image.Contains(" "))
                                    image = image.Substring(0, image.IndexOf(" "));
                                // Only images that reach this point advance the progress counter.
                                count++;
                                if (count % pause == 0)
                                    Current = image;
                                if (image.EndsWith(".sys") || image.EndsWith(".exe"))
                                {
                                    // SystemDirectory has no trailing backslash and image keeps
                                    // its leading one, so the two join into a full path such as
                                    // C:\Windows\system32\drivers\x.sys.
                                    if (!FileExists(Environment.SystemDirectory + image))
                                    {
                                        AddKeyError(service.Name, "Driver file do not exists");
                                    }
                                }
                                else
                                {
                                    LogManager.Log(Modules.SCAN_DRIVERS, " > routine");
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        LogManager.Log(Modules.SCAN_DRIVERS, e);
                    }
                }
                services.Close();
            }
            LogManager.Log(Modules.SCAN_DRIVERS, " < routine");
        }

        #region IAnalyzer Members

        public override string Name
        {
            get { return "Drivers"; }
        }

        #endregion
    }
}
