/*
 * Walks the whole HKLM and HKU trees breadth-first and reports string values that look like a
 * local drive path to a file that does not exist. A value is first cut at its first comma, so
 * "C:\a.dll,0" becomes "C:\a.dll". It is then cut after its first ".exe" or ".dll", and must pass
 * isPath before and after that trim. A named value is reported as a value error, the default value
 * as a key error. Each dequeued key is closed in finally, and exceptions on one key or subkey are
 * logged without ending the walk.
 */
using System;
using Microsoft.Win32;
using SyriRel.RegistryUtility;
using System.Collections.Generic;
using SyriRel.Logger;

namespace SyriRel.RegScanner.Analyzers.Impl
{
    public class FilePathRefAnalyzer: AbstractAnalyzer
    {
        public FilePathRefAnalyzer()
        {
            FixLogModuleName = Modules.FIX_FILE_PATH;
            ScanLogModuleName = Modules.SCAN_FILE_PATH;
        }

        /// <summary>
        /// Cuts the string right after the first ".exe", ignoring case; only if there is none does
        /// it look for ".dll". For example, "C:\App\run.EXE /s" becomes "C:\App\run.EXE". An ".exe"
        /// later in the string wins over an earlier ".dll".
        /// </summary>
        string RemoveAfterExtention(string s)
        {
            int pos = s.ToLower().IndexOf(".exe");
            if (pos >= 0 && pos < s.Length)
            {
                return s.Substring(0, pos + 4);
            }
            
            pos = s.ToLower().IndexOf(".dll");
            if (pos >= 0 && pos < s.Length)
            {
                return s.Substring(0, pos + 4);
            }

            return s;
        }

        /// <summary>
        /// Accepts strings of at least five characters whose second and third characters are ":\"
        /// and whose remainder contains none of the listed characters. The first character is not
        /// checked. "C:\Windows\x.exe" passes, while "C:\a" fails on length, "C:\PROGRA~1\x.exe"
        /// fails on the tilde, and "\\server\share" fails the prefix test.
        /// </summary>
        bool isPath(string s)
        {
            if (s == null) return false;
            if (s.Length < 5) return false;
            if (s.Substring(1, 2) != ":\\") return false;
            s = s.Substring(3);
            string forbidden = "~?*<>|:\"/;";
            foreach (char c in forbidden)
            {
                if (s.Contains(new string(c, 1))) return false;
            }
            return true;
        }

        public void process(RegistryKey key)
        {
            LogManager.Log(Modules.SCAN_FILE_PATH, " > process");
            int count = 0;
            try
            {
                // The queue holds opened keys not yet visited. Every key, the root included, is
                // closed in the finally after its turn.
                Queue<RegistryKey> queue = new Queue<RegistryKey>();
                queue.Enqueue(key);
                while (queue.Count > 0)
                {
                    RegistryKey item = queue.Dequeue();
                    count++;
                    // Progress is updated on every pause-th key visited, not on every value.
                    if (count % pause == 0)
                        Current = item.ToString();
                    try
                    {
                        // Keys of this program's own are skipped along with their whole subtree;
                        // the match ignores case, as Mono gives key names in lower case.
                        if (item.Name.ToLower().Contains("syrirel")) continue;
                        // Names are read before enqueuing children, and the continue above still
                        // runs the finally, so a skipped key is closed too.
                        String[] childs = item.GetSubKeyNames();
                        String[] values = item.GetValueNames();
                        foreach (String act in childs)
                        {
                            try
                            {
                                queue.Enqueue(item.OpenSubKey(act));
                            }
                            catch (Exception e)
                            {
                                LogManager.Log(Modules.SCAN_FILE_PATH, e);
                            }
                        }
                        foreach (string value in values)
                        {
                            // Only REG_SZ values are tested. Expandable strings with environment
                            // variables, and multi-strings, are not examined.
                            if (item.GetValueKind(value) == RegistryValueKind.String)
                            {
                                String pat = (string)item.GetValue(value);
                                if (pat != null)
                                {
                                    if (pat.Contains(","))
                                        pat = pat.Substring(0, pat.IndexOf(","));
                                    if (isPath(pat))
                                    {
                                        pat = RemoveAfterExtention(pat);
                                        if(isPath(pat))
                                        if (!FileExists(pat))
                                        {
                                            // An empty value name is the key's default value, so
                                            // that case is reported against the key itself.
                                            if (value != "")
                                            {
                                                AddValueError(item.Name, value, "File not exists: " + pat);
                                            }
                                            else AddKeyError(item.Name, "File not exists: " + pat);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        LogManager.Log(Modules.SCAN_FILE_PATH, e);
                    }
                    finally
                    {
                        item.Close();
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Log(Modules.SCAN_FILE_PATH, e);
            }
            LogManager.Log(Modules.SCAN_FILE_PATH, " < process");
        }

        public override void routine()
        {
            LogManager.Log(Modules.SCAN_FILE_PATH, " > routine");
            // Only these two hives are walked; per-user settings are reached through HKU.
            string[] entry = { "HKLM", "HKU"};
            foreach (string parent in entry)
            {
                process(RegistryUtil.GetKey(parent));
            }
            LogManager.Log(Modules.SCAN_FILE_PATH, " < routine");
        }

        #region IAnalyzer Members

        public override String Name
        {
            get { return "File/Path References"; }
        }

        #endregion
    }
}
