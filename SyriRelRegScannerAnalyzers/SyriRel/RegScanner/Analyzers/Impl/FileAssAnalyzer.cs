/*
 * For each file extension under HKCR, follows its default value to a ProgID and then to that
 * ProgID's shell\open\command value. It extracts the quoted program path and reports the extension
 * key when neither that path nor the same path under the system directory exists. ProgIDs for
 * which IsBlocked is true, ProgIDs without their own key, commands not starting with a quote, and
 * extensions with an empty default value are passed over unreported. An exception on one extension
 * is logged and the loop continues.
 */
using System;
using System.Collections.Generic;
using SyriRel.RegistryUtility;
using SyriRel.Logger;
using Microsoft.Win32;

namespace SyriRel.RegScanner.Analyzers.Impl
{
    public class FileAssAnalyzer : AbstractAnalyzer
    {
        public FileAssAnalyzer()
        {
            FixLogModuleName = Modules.FIX_FILE_ASS;
            ScanLogModuleName = Modules.SCAN_FILE_ASS;
        }

        public override void routine()
        {
            LogManager.Log(Modules.SCAN_FILE_ASS, " > routine");
            RegistryKey extentions = RegistryUtil.GetKey("HKCR");
            int count = 0;
            // The block list is cleared before being filled, so running routine again does not add
            // duplicate patterns.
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
            blockListPatterns.Add("mscoree.dll");
            blockListPatterns.Add("m3plugin.dll");
            blockListPatterns.Add("mscqwe.dll");
            foreach (string key in extentions.GetSubKeyNames())
            {
                try
                {
                    // Only names starting with a dot, the extension keys, are examined; every
                    // other HKCR key is skipped.
                    if (key[0] != '.') continue;
                    bool error = false;
                    string progId = (string)extentions.OpenSubKey(key).GetValue("");
                    if (progId != null && progId != "")
                    {
                        try
                        {
                            if (IsBlocked(progId)) continue;
                            if (extentions.OpenSubKey(progId) == null) continue;
                            RegistryKey op = RegistryUtil.GetKey("HKCR\\" + progId + "\\shell\\open\\command");
                            count++;
                            if (count % pause == 0)
                                Current = op.ToString();
                            if (op != null)
                            {
                                string command = (string)op.GetValue("");
                                // Removes the "%1" placeholder and everything after it, trying the
                                // quoted form first. For example, "\"C:\App\a.exe\" \"%1\""
                                // becomes "\"C:\App\a.exe\" ". The text between the first two
                                // quotes, C:\App\a.exe, is then kept.
                                if (command.Contains("\"%1\""))
                                    command = command.Remove(command.IndexOf("\"%1\""));
                                if (command.Contains("%1"))
                                    command = command.Remove(command.IndexOf("%1"));
                                // An unquoted command leaves via continue and is never reported.
                                // An empty command makes command[0] throw into the inner catch, so
                                // it is not reported either.
                                if (command[0] == '\"')
                                {
                                    command = command.Substring(1, command.IndexOf('\"', 1) - 1);
                                }
                                else continue;

                                if (!FileExists(command)
                                    &&
                                    !FileExists(System.Environment.SystemDirectory + "\\" + command))
                                    error = true;
                            }
                        }
                        catch (Exception e)
                        {
                            LogManager.Log(Modules.SCAN_FILE_ASS, e);
                        }
                    }

                    // error is set only when both file lookups fail. The report names the
                    // extension key, not the ProgID.
                    if (error)
                        AddKeyError(extentions.OpenSubKey(key).Name, "Error with program association");
                }
                catch (Exception e)
                {
                    LogManager.Log(Modules.SCAN_FILE_ASS, e);
                }
            }
            LogManager.Log(Modules.SCAN_FILE_ASS, " < routine");
        }

        #region IAnalyzer Members

        public override string Name
        {
            get { return "File Associations"; }
        }
        #endregion
    }
}
