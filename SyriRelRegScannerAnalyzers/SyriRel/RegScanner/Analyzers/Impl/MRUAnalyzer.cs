/*
 * Checks the open/save dialog history lists in the current user's hive for entries whose target no
 * longer exists. routine hands each list root to visit. visit reads the MRUList string of every
 * subkey, looks up the value named by each of its letters, and records one MRU finding per list
 * that names the missing letters.
 */
using System;
using SyriRel.Logger;
using Microsoft.Win32;
using SyriRel.RegistryUtility;

namespace SyriRel.RegScanner.Analyzers.Impl
{
    public class MRUAnalyzer: AbstractAnalyzer
    {
        public MRUAnalyzer()
        {
            FixLogModuleName = Modules.FIX_MRU;
            ScanLogModuleName = Modules.SCAN_MRU;
        }

        private void visit(RegistryKey root)
        {
            int count = 0;
            // If the root key is null, GetSubKeyNames throws, and the outer catch drops that whole
            // root without logging.
            try
            {
            foreach (string name in root.GetSubKeyNames())
            {
                try
                {
                    using (RegistryKey list = root.OpenSubKey(name))
                    if (list != null)
                    {
                        count++;
                        if (count % pause == 0)
                        {
                            Current = list.Name;
                        }
                        // A list without a string MRUList throws on the cast or at mru.Length; the
                        // per-list catch logs it, and no finding is added.
                        string mru = (string)list.GetValue(@"MRUList");
                        string missing = "";
                        for (int j = 0; j < mru.Length; j++)
                        {
                            // A letter with no matching value reads as null, and FileExists(null)
                            // is false, so that letter counts as missing.
                            string target = (string)list.GetValue(mru[j].ToString());
                            // For example, if only a and b are missing, missing is "ab" and a single
                            // finding covers both letters.
                            if (!FileExists(target)) missing += mru[j].ToString();
                        }
                        if (missing != "")
                        {
                            AddMRUError(list.Name, missing, "History record links nowhere");
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Log(Modules.SCAN_MRU, ex);
                }
            }
            }
            catch (Exception) { }
        }

        public override void routine()
        {
            LogManager.Log(Modules.SCAN_MRU, " > routine");
            visit(RegistryUtil.GetKey(@"HKCU\Software\Microsoft\Windows\CurrentVersion\Explorer\ComDlg32\OpenSaveMRU"));
            visit(RegistryUtil.GetKey(@"HKCU\Software\Microsoft\Windows\CurrentVersion\Explorer\ComDlg32\OpenSavePIDlMRU"));
            LogManager.Log(Modules.SCAN_MRU, " < routine");
        }
        

        public override string Name
        {
            get { return "History"; }
        }
    }
}
