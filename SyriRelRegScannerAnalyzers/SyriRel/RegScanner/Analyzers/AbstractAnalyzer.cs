/*
 * Base for the scanners: a subclass's routine walks its part of the registry or disk and reports
 * each problem through the Add*Error helpers. Those helpers filter, log and append an outcome,
 * stamped with Name, to the shared results list. run() executes routine and returns that same
 * list, so the caller can switch Active off on items to keep. fix() backs up each affected key
 * once, then fixes the active items except those whose key could not be backed up; ignoreErrors()
 * afterwards puts the unfixed ones on the ignore list. cleanUp() empties the list before another
 * scan.
 */
using System;
using System.Collections.Generic;
using SyriRel.RegistryUtility;
using Microsoft.Win32;
using SyriRel.Logger;
using System.IO;
using SyriRel.RegScanner.Analyzers.Outcomes;
using SyriRel.Backup;

namespace SyriRel.RegScanner.Analyzers
{
    public abstract class AbstractAnalyzer:IAnalyzer
    {
        #region Working space
        /// <summary>
        /// Case-insensitive substring filter, used only by AddKeyError and AddValueError: a finding
        /// whose key path or value name contains any entry is dropped before it is logged or
        /// stored. For example, a key ending in \Software\FlashTool contains the entry flash, so it
        /// is never reported. Entries are plain substrings, not paths or patterns, so a short entry
        /// matches anywhere in the text.
        /// </summary>
        private readonly string[] blackList =
        {
            "SOFTWARE\\Microsoft\\Money",
            "SOFTWARE\\Hewlett-Packard",
            "Microsoft",
            "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\yourapp.Exe",
            "mcafee",
            "word",
            "adobe",
            "acrobat",
            "powerpoint",
            "excel",
            "office",
            "macromedia",
            "flash",
            "silverlight",
            "quickbooks",
            "intuit",
            "delorme",
            "street atlas",
            "4CEF8135501CFFE4C87E0435430E2135",
            "08234a0d-cf39-4dca-99f0-0c5cb496da81",
            "283C8576-0726-4DBC-9609-3F855162009A",
            "1ec76a37-1762-46ff-9b14-765b3e6793be",
            "003B91A6-61E3-4591-891D-01E94C8CB11E",
            "Outlook\\Journaling\\Microsoft Visio",
            "Microsoft.VbaAddinForOutlook",
            "Outlook.Application",
            "Outlook.Envelope",
            "Outlook.FileAttach",
            "Outlook.MsgAttach",
            "outlspam.SmartScreenFactoryOutlook",
            "treetsOlkShim.StreetsOutlookShim",
            "OutlPOPPH",
            "OutlSMTPPH",
            "MSN\\InstallManager",
            "578596FF-7F65-4767-9F90-37920741148C",
            "MSNMessenger.",
            "MSNMessengerPrivate.",
            "MSNCON.Addin",
            "MSNExplorer.Download.View",
            "MSNMailMapi.PublishPhotoCollection",
            "PIOrganize.MsnPubSend",
            "AcroPDF",
            "AcroIE",
            "AcroExch",
            "AcroBroker",
            "AcroAccess",
            "MSScriptControl",
            "MSDAORA",
            "MSxml2",
            "Microsoft.jet",
            "c7b8fb06-bfe1-4c2e-9217-7a69a95bbac4",
            "OutlookGuardian",
            "VbaAddinForOutlook",
            "otkloadr",
            "Office12.Authz",
            "outlspam.",
            "PDFMOutlook",
            "Microsoft.Live",
            "Microsoft.Photos.Live",
            "WindowsLiveMail.",
            "classes\\MSMail.",
            "MSNIASVC.",
            "MsnInst.",
            "BehaveEngine.",
            "MalwareEngine.",
            "MSVBDataObjGen.",
            "MSVSA.",
            "Visual Basic\\6.0",
            "VisualStudio\\6.0",
            "AudioVBScript",
            "AxCodeAnalyzer",
            "BCSAddin",
            "MSAddnDr",
            "rvbaddin",
            "classes\\VB",
            "Abra_Snc_SyncDriver",
            "AIS2.MMC",
            "ALBICORE.",
            "Alchemex",
            "ALRENDER.",
            "ALRETINC.",
            "Attachments.Attachment",
            "CDIntfEx.",
            "ComCtl3.",
            "DAO.",
            "DirectXFile",
            "Driver.Driver.",
            "DTO.Dto",
            "ehGLID.",
            "Form.Form",
            "IMEPad.",
            "InetCtls.",
            "InternetProducts19.",
            "JRO.",
            "MMCFormsShim.",
            "MSCAL.Calendar",
            "MSComCtl2.",
            "MSComctlLib.",
            "MSComDlg.",
            "MSHierarchicalFlexGridLib.",
            "MSTTSDecWrp.",
            "MSWinsock.Winsock",
            "PAWEncryptATL.",
            "PAWHelp.",
            "Peachtree",
            "Pervasive",
            "PLDONGLE.",
            "PLDRILL.",
            "PLINET.",
            "PLInOut.",
            "PLLIB.",
            "PLPLUG",
            "PLPVSSRV.",
            "PLRESOURCE.",
            "PLSERIAL.",
            "PLUPDATE.",
            "Pocket.HTTP",
            "PocketHTTP.",
            "pocketSOAP",
            "Port.Port",
            "Printer.Printer",
            "PrintMaster.PrintMaster",
            "ptWEB12",
            "RICHTEXT.",
            "ScriptControl",
            "Search.MAPI2Handler",
            "SQLPARSE.vbSQLParser",
            "VsaVbRT",
            "ZLibCom.",
            "CRLOV.",
            "CrystalClientDoc.",
            "CrystalDecisions.",
            "CrystalEnterprise",
            "CrystalReports",
            "ExportModeller",
            "QueryEngine",
            "QueryPanel",
            "GeoWebService.com.msn.search",
            "GeoWebService.MSNSearch",
            "ResultsCollection.MSNSearchResultsCol",
            "MSMail",
            "MSN",
            "Hotmail"
        };

        #endregion

        #region Fields

        /// <summary>
        /// Progress interval: scanners count the items they visit and set Current when count %
        /// pause == 0, that is on every tenth item, instead of on every one.
        /// </summary>
        protected const int pause = 10;
        /// <summary>
        /// Findings of the scan, in the order they were reported. run() and getResults() hand out
        /// this same list rather than a copy, and fix() and ignoreErrors() walk it.
        /// </summary>
        protected List<AnalyserOutcome> results;
        /// <summary>
        /// Serializes the Add*Error helpers, so filtering, logging and the append to results happen
        /// as one step for each finding.
        /// </summary>
        private object addLocker = new object();
        /// <summary>
        /// Substrings that make IsBlocked skip a path; subclasses refill it at the start of a scan.
        /// IsBlocked lower-cases only the path, so entries must be lower case to ever match.
        /// </summary>
        protected List<String> blockListPatterns = new List<string>();
        /// <summary>
        /// Progress text of the running scan, read and written only through Current under
        /// lockString.
        /// </summary>
        private string current;
        private bool enabled = true;
        /// <summary>
        /// Count exposed through Ignored; this class itself only resets it, in cleanUp.
        /// </summary>
        private int ignored;
        private object lockString = new object();
        /// <summary>
        /// Held while ErrorCount and ActiveErrorCount read results.
        /// </summary>
        private object lockResults = new Object();
        private string logModule;
        private string scanLogModule;

        #endregion

        #region Constructors

        public AbstractAnalyzer()
        {
            results = new List<AnalyserOutcome>();
            enabled = true;
        }


        #endregion

        #region General Methods

        /// <summary>
        /// Scan body supplied by each subclass. It adds findings through the Add*Error helpers and
        /// updates Current as progress; run() calls it.
        /// </summary>
        public abstract void routine();

        public abstract string Name { get; }

        /// <summary>
        /// True when the path names an existing file or folder, so a target that is a folder counts
        /// as present. Both framework checks return false for null or empty input, so an unset
        /// target counts as missing.
        /// </summary>
        protected bool FileExists(string f)
        {
            return (File.Exists(f) || Directory.Exists(f));
        }

        protected bool IsBlocked(string path)
        {
            foreach (string blocker in blockListPatterns)
                if (path.ToLower().Contains(blocker))
                    return true;
            return false;
        }

        /// <summary>
        /// Records a file finding with a null Value. Unlike key and value findings, it skips the
        /// blackList and keyword filters and does not check that anything exists.
        /// </summary>
        protected void AddFileError(string key, string description)
        {
            lock (addLocker)
            {
                LogManager.Log(ScanLogModuleName, "   ");
                LogManager.Log(ScanLogModuleName, " Add File Error:");
                LogManager.Log(ScanLogModuleName, "k:   " + key);
                LogManager.Log(ScanLogModuleName, "d:   " + description);
                LogManager.Log(ScanLogModuleName, "   ");
                AnalyserOutcome res = new FileOutcome();
                res.Active = true;
                res.Description = description;
                res.Key = key;
                res.Value = null;
                addResult(res);
            }
        }

        /// <summary>
        /// Filters, logs, then records a value finding. The finding is dropped if the key or the
        /// value name contains a blackList entry or an ignore keyword, or if the key no longer
        /// opens.
        /// </summary>
        protected void AddValueError(string key, string value, string description)
        {
            // An empty value name stands for the key itself, so it is reported as a key error
            // only.
            if (value == "")
            {
                AddKeyError(key, description);
                return;
            }

            // Ignore keywords are fetched before the lock is taken and compared the same way as
            // blackList: as case-insensitive substrings of both strings.
            string[] keywords = SyriRel.Ignore.Ignores.get_keywords();

            lock (addLocker)
            {
                for (int i = 0; i < blackList.Length; i++)
                {
                    if (key.ToLower().Contains(blackList[i].ToLower()))
                        return;
                    if (value.ToLower().Contains(blackList[i].ToLower()))
                        return;
                }
                for (int i = 0; i < keywords.Length; i++)
                {
                    if (key.ToLower().Contains(keywords[i].ToLower()))
                        return;
                    if (value.ToLower().Contains(keywords[i].ToLower()))
                        return;
                }

                // Logging comes before the existence check, so the scan log can list a value whose
                // key has since vanished and was never recorded.
                LogManager.Log(ScanLogModuleName, "   ");
                LogManager.Log(ScanLogModuleName, " Add Value Error:");
                LogManager.Log(ScanLogModuleName, "k:   " + key);
                LogManager.Log(ScanLogModuleName, "v:   " + value);
                LogManager.Log(ScanLogModuleName, "d:   " + description);
                LogManager.Log(ScanLogModuleName, "   ");
                RegistryKey k = RegistryUtil.GetKey(key);
                if (k != null)
                {
                    AnalyserOutcome res = new ValueOutcome();
                    res.Active = true;
                    res.Description = description;
                    res.Key = key;
                    res.Value = value;
                    res.IsFixed = false;
                    addResult(res);
                }
            }
        }

        /// <summary>
        /// Records a key finding and then expands it: every named value becomes a value finding,
        /// and every subkey becomes a key finding of its own, recursively. For example, key K with
        /// values a and b and a subkey S holding value c yields K, K/a, K/b, K\S and K\S/c. The
        /// filters run first; a key that does not open adds nothing and is not logged.
        /// </summary>
        protected void AddKeyError(string key, string description)
        {
            string[] keywords = SyriRel.Ignore.Ignores.get_keywords();

            // The recursive calls to AddValueError and AddKeyError take addLocker again on the
            // same thread. C# locks are reentrant, so this does not block.
            lock (addLocker)
            {
                for (int i = 0; i < blackList.Length; i++)
                {
                    if (key.ToLower().Contains(blackList[i].ToLower()))
                        return;
                }
                for (int i = 0; i < keywords.Length; i++)
                {
                    if (key.ToLower().Contains(keywords[i].ToLower()))
                        return;
                }

                RegistryKey k = RegistryUtil.GetKey(key);
                if (k != null)
                {
                    LogManager.Log(ScanLogModuleName, "   ");
                    LogManager.Log(ScanLogModuleName, " Add Key Error:");
                    LogManager.Log(ScanLogModuleName, "k:   " + key);
                    LogManager.Log(ScanLogModuleName, "d:   " + description);
                    LogManager.Log(ScanLogModuleName, "   ");
                    AnalyserOutcome res = new KeyOutcome();
                    res.Active = true;
                    res.Description = description;
                    res.Key = key;
                    res.Value = null;
                    res.IsFixed = false;
                    addResult(res);

                    foreach (string subValue in k.GetValueNames())
                    {
                        // The default value (empty name) is skipped, because AddValueError would
                        // turn it into another AddKeyError on this same key and recurse without
                        // end.
                        if (subValue != "")
                            AddValueError(key, subValue, description);
                    }

                    foreach (string subKey in k.GetSubKeyNames())
                    {
                        // Subkey paths are built by appending a backslash and the subkey name to
                        // the path given, so nested findings keep the caller's spelling of the
                        // root.
                        AddKeyError(key + "\\" + subKey, description);
                    }
                }
            }
        }

        /// <summary>
        /// Records a history-list finding whose Value holds the letters of the entries that point
        /// nowhere. No blackList or keyword filter applies, and logging comes before the check that
        /// the key still opens.
        /// </summary>
        protected void AddMRUError(string key, string value, string description)
        {
            lock (addLocker)
            {
                LogManager.Log(ScanLogModuleName, "   ");
                LogManager.Log(ScanLogModuleName, " Add MRU Error:");
                LogManager.Log(ScanLogModuleName, "k:   " + key);
                LogManager.Log(ScanLogModuleName, "v:   " + value);
                LogManager.Log(ScanLogModuleName, "d:   " + description);
                LogManager.Log(ScanLogModuleName, "   ");
                RegistryKey k = RegistryUtil.GetKey(key);
                if (k != null)
                {
                    AnalyserOutcome res = new MRUOutcome();
                    res.Active = true;
                    res.Description = description;
                    res.Key = key;
                    res.Value = value;
                    res.IsFixed = false;
                    addResult(res);
                }
            }
        }


        public void enable()
        {
            enabled = true;
        }

        public void disable()
        {
            enabled = false;
        }
        #endregion

        #region Getters & Setters

        /// <summary>
        /// Counts every finding, active or not.
        /// </summary>
        public int ErrorCount
        {
            get
            {
                int result;
                lock (lockResults)
                {
                    result = results.Count;
                }
                return result;
            }
        }

        /// <summary>
        /// Counts only the findings still marked Active, which are the ones fix() will try.
        /// </summary>
        public int ActiveErrorCount
        {
            get
            {
                int result;
                lock (lockResults)
                {
                    result = 0;
                    foreach (AnalyserOutcome item in results)
                    {
                        if (item.Active) result++;
                    }
                }
                return result;
            }
        }

        public int Ignored
        {
            get { return ignored; }
            set { ignored = value; }
        }

        /// <summary>
        /// Returns the live list, so a caller sees later additions, and sees the list emptied after
        /// cleanUp.
        /// </summary>
        public List<AnalyserOutcome> getResults()
        {
            return results;
        }

        /// <summary>
        /// Runs the subclass scan synchronously and returns the same results list. Findings from an
        /// earlier run remain unless cleanUp was called first.
        /// </summary>
        public List<AnalyserOutcome> run()
        {
            routine();
            return results;
        }

        /// <summary>
        /// Tags the outcome with this analyzer's Name and keeps it only if the outcome does not
        /// report itself as ignored. It is called only from the Add*Error helpers, inside
        /// addLocker.
        /// </summary>
        protected void addResult(AnalyserOutcome res)
        {
            res.Analyzer = this.Name;
            if (!res.IsIgnored())
                results.Add(res);
        }

        public void setEnabled(bool e)
        {
            this.enabled = e;
        }

        public void swapEnabled()
        {
            this.enabled = !this.enabled;
        }

        /// <summary>
        /// Set by scanners on every pause-th item; both accessors take lockString.
        /// </summary>
        public string Current
        {
            get
            {
                string result;
                lock (lockString)
                {
                    result = current;
                }
                return result;
            }
            set
            {
                lock (lockString)
                {
                    current = value;
                }
            }
        }
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        protected string FixLogModuleName
        {
            get { return logModule; }
            set { logModule = value; }
        }

        protected string ScanLogModuleName
        {
            get { return scanLogModule; }
            set { scanLogModule = value; }
        }
        #endregion


        /// <summary>
        /// Empties results and resets Ignored before a new scan; Enabled is left as it is.
        /// </summary>
        public void cleanUp()
        {
            results.Clear();
            ignored = 0;
        }

        /// <summary>
        /// Makes three passes over results. The first collects the distinct keys of active non-file
        /// findings, the second backs up each key once, and the third fixes each active finding
        /// unless its key failed to back up. Every finding, fixed or not, is logged with its key
        /// and value under the fix log module.
        /// </summary>
        public void fix()
        {
            // One try covers the whole method, so an exception from FixItem or from logging stops
            // the remaining work; it is logged under the errors module.
            try
            {
                LogManager.Log(FixLogModuleName, " > fix");

                // Only the keys are used; the counts are never read, and the dictionary just
                // removes duplicates so each key is backed up once. A file finding names no key.
                Dictionary<string, int> toBackup = new Dictionary<string, int>();
                foreach (AnalyserOutcome res in results)
                {
                    // File findings carry a file path, not a registry key, so they are left out of
                    // the backup.
                    if (res.Active && !(res is FileOutcome))
                    {
                        // A finding with a null Key makes ContainsKey throw; the empty catch skips
                        // that finding so the rest are still collected.
                        try
                        {
                            if (!toBackup.ContainsKey(res.Key))
                            {
                                toBackup.Add(res.Key, 1);
                            }
                            else
                            {
                                toBackup[res.Key]++;
                            }
                        }
                        catch (Exception)
                        { }
                    }
                }

                List<string> notBackedUp = new List<string>();
                foreach (KeyValuePair<string, int> kvp in toBackup)
                {
                    // A failed backup is logged and the items of a key that still exists are
                    // left unfixed; a vanished key has nothing to back up.
                    try
                    {
                        Backuper.backup(kvp.Key);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Log(FixLogModuleName, ex);
                        using (RegistryKey k = RegistryUtil.GetKey(kvp.Key))
                            if (k != null) notBackedUp.Add(kvp.Key);
                    }
                }
                
                // Findings are fixed in result order, only after every backup attempt has
                // finished.
                foreach (AnalyserOutcome res in results)
                {
                    if (res.Active)
                    {
                        // The && keeps FixItem from running for a key in notBackedUp. Those
                        // findings, and any whose FixItem returns false, are logged as NOT Fixed.
                        if (!notBackedUp.Contains(res.Key) && res.FixItem())
                            LogManager.Log(FixLogModuleName, "Fixed:");
                        else
                            LogManager.Log(FixLogModuleName, "NOT Fixed:");
                    }
                    else
                    {
                        LogManager.Log(FixLogModuleName, "Not Selected:");
                    }
                    LogManager.Log(FixLogModuleName, "  Key: " + res.Key);
                    LogManager.Log(FixLogModuleName, "  Value: " + res.Value);
                    LogManager.Log(FixLogModuleName, "-----------------------------------------------");
                    
                }
                LogManager.Log(FixLogModuleName, " < fix");
            }
            catch (Exception ex)
            {
                LogManager.Log(Logger.Modules.ERRORS, ex);
            }
        }

        /// <summary>
        /// Runs after fix(): what was not fixed (left unselected) goes to the ignore list, so it is
        /// not reported again.
        /// </summary>
        public void ignoreErrors()
        {
            foreach (AnalyserOutcome res in results)
            {
                if (!res.IsFixed)
                    res.Ignore();
            }
        }
    }
}
