/*
 * Checks the shared DLL register under HKLM, whose value names are file paths, and reports each
 * path that is neither a file nor a folder. Paths containing a blocked pattern are skipped and are
 * not counted for progress.
 */
using System;
using SyriRel.Logger;
using SyriRel.RegistryUtility;

namespace SyriRel.RegScanner.Analyzers.Impl
{
    public class SharedDLLAnalyzer: AbstractAnalyzer
    {
        public SharedDLLAnalyzer()
        {
            FixLogModuleName = Modules.FIX_SHARED_DLL;
            ScanLogModuleName = Modules.SCAN_SHARED_DLL;
        }

        public override void routine()
        {
            LogManager.Log(Modules.SCAN_SHARED_DLL, " > routine");
            // The patterns are rebuilt on each run, replacing whatever another scan left. They
            // match anywhere in the path, so system32 skips every DLL under any folder of that
            // name.
            blockListPatterns.Clear();
            blockListPatterns.Add("bttray");
            blockListPatterns.Add("bluetooth");
            blockListPatterns.Add("norton");
            blockListPatterns.Add("mcafee");
            blockListPatterns.Add("system32");
            blockListPatterns.Add("quicktime");
            blockListPatterns.Add("flash");
            blockListPatterns.Add("quickbooks");
            blockListPatterns.Add("outlook.pst");
            blockListPatterns.Add("symantec");

            try
            {
                int count = 0;
                Microsoft.Win32.RegistryKey k = RegistryUtil.GetKey(@"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\SharedDLLs");
                // If the key is null, GetValueNames throws and the outer catch logs it, so the
                // scan ends with no findings.
                foreach (string value in k.GetValueNames())
                {
                    try
                    {
                        if (IsBlocked(value))
                            continue;
                        count++;
                        if (count % pause == 0)
                        {
                            Current = k.ToString() + value;
                        }
                        if (!FileExists(value))
                        {
                            // Reported with the register key as Key and the missing path as Value;
                            // AddValueError may still drop it through its filters.
                            AddValueError(k.Name, value, "DLL doesn't exist:");
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.Log(Modules.SCAN_SHARED_DLL, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(Modules.SCAN_SHARED_DLL, ex);
            }
            LogManager.Log(Modules.SCAN_SHARED_DLL, " < routine");
        }

        public override string Name
        {
            get
            {
                return "Shared DLLs";
            }
        }

    }
}
