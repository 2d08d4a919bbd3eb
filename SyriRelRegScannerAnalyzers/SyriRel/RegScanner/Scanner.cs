/*
 * Singleton holding a fixed, ordered list of analyzers. It runs a scan or a fix of every enabled
 * analyzer on a background thread. Finished and CurrentAnalyzer are written by that thread and
 * read by others under one lock to show progress; CurrentAnalyzer equal to the list's count marks
 * the end of a run. Fix starts a backup when active errors exist, and the fixing thread backs up
 * the blacklist key first and archives at the end. Pause, Resume and Stop act on the thread
 * started by the latest Scan or Fix.
 */
using System;
using System.Collections.Generic;
using SyriRel.RegScanner.Analyzers;
using SyriRel.RegScanner.Analyzers.Impl;
using SyriRel.Logger;

namespace SyriRel.RegScanner
{
    public class Scanner
    {
        IList<IAnalyzer> analyzers;
        static Scanner instance;
        System.Threading.Thread thread;
        public bool ran;
        int finished;
        int currentAnalyzer;

        /// <summary>
        /// Created on first access and reused after that.
        /// </summary>
        public static Scanner Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Scanner();
                }
                return instance;
            }
        }

        private object lockStatus = new object();

        /// <summary>
        /// This order sets both the run order and the numeric ids used by SetScanningItem,
        /// SwapScanningItem and GetScanningItem. Inserting or reordering analyzers shifts those
        /// ids.
        /// </summary>
        protected Scanner()
        {
            analyzers = new List<IAnalyzer>();
            analyzers.Add(new ComActiveXEntriesAnalyzer());
            analyzers.Add(new UninstallAnalyzer());
            analyzers.Add(new FontsAnalyzer());
            analyzers.Add(new SharedDLLAnalyzer());
            analyzers.Add(new AppPathAnalyzer());
            analyzers.Add(new HelpFileAnalyzer());
            analyzers.Add(new StartMenuItemsAnalyzer());
            analyzers.Add(new FilePathRefAnalyzer());
            analyzers.Add(new ShortcutsAnalyzer());
            analyzers.Add(new EmptyKeysAnalyzer());
            analyzers.Add(new FileAssAnalyzer());
            analyzers.Add(new MRUAnalyzer());
            analyzers.Add(new OpenWithAnalyzer());
            analyzers.Add(new DriversAnalyzer());
            analyzers.Add(new FirewallAnalyzer());
        }

        /// <summary>
        /// Index of the last analyzer that completed in the current run, or -1 before any has.
        /// Disabled analyzers are skipped, so the value can jump, for example from 2 to 5.
        /// </summary>
        public int Finished
        {
            get
            {
                int toreturn;
                lock (lockStatus)
                {
                    toreturn = finished;
                }
                return toreturn;
            }
            set
            {
                lock (lockStatus)
                {
                    finished = value;
                }
            }
        }

        public int CurrentAnalyzer
        {
            get
            {
                int toreturn;
                lock (lockStatus)
                {
                    toreturn = currentAnalyzer;
                }
                return toreturn;
            }
            set
            {
                lock (lockStatus)
                {
                    currentAnalyzer = value;
                }
            }
        }

        public IList<IAnalyzer> Analyzers
        {
            get { return analyzers; }
        }
        public string CurrentScan
        {
            get
            {
                // After a run CurrentAnalyzer equals Count, so this returns "" instead of indexing
                // past the end.
                if (analyzers.Count > CurrentAnalyzer)
                    return analyzers[CurrentAnalyzer].Current;
                else return "";
            }
        }
        public int TotalErrors
        {
            get
            {
                // Sums every analyzer's count, enabled or not.
                int count = 0;
                for (int i = 0; i < analyzers.Count; ++i)
                    count += analyzers[i].ErrorCount;
                return count;
            }
        }
        public int TotalActiveErrors
        {
            get
            {
                int count = 0;
                for (int i = 0; i < analyzers.Count; ++i)
                    count += analyzers[i].ActiveErrorCount;
                return count;
            }
        }

        /// <summary>
        /// Uses the same bound test as CurrentScan, giving "" once a run has ended.
        /// </summary>
        public string ErrorsFound { get { return analyzers.Count > CurrentAnalyzer ? analyzers[CurrentAnalyzer].ErrorCount.ToString() : ""; } }

        public void SetScanningItem(string id, bool scan)
        {
            // id must be a decimal index string. Non-numeric text throws from int.Parse, and an
            // out-of-range index throws from the list.
            int i = int.Parse(id);
            analyzers[i].setEnabled(scan);
        }
        public void SwapScanningItem(string id)
        {
            int i = int.Parse(id);
            analyzers[i].swapEnabled();
        }
        public bool GetScanningItem(int i)
        {
            return analyzers[i].Enabled;
        }

        #region Methods
        public void Scan()
        {
            ran = true;
            // Reset before the thread starts, as Fix does, so a poller never sees the previous
            // run's end as this one's.
            CurrentAnalyzer = 0;
            thread = new System.Threading.Thread(ThreadRoutine);
            thread.Start();
        }
        public void Pause()
        {
            // Suspends the thread held by the field; with no Scan or Fix started, thread is null
            // and this throws.
            thread.Suspend();
        }

        public void Resume()
        {
            thread.Resume();
        }

        public void Stop()
        {
            // Aborting ends the run without setting CurrentAnalyzer to Count, so progress stays at
            // the analyzer that was running.
            if (thread != null)
                thread.Abort();
            thread = null;
        }

        private void ThreadRoutine()
        {
            // Reset first so pollers can tell that no analyzer has completed yet in this run.
            Finished = -1;
            for (int index = 0; index < analyzers.Count; index++)
            {
                if (analyzers[index].Enabled)
                {
                    CurrentAnalyzer = index;
                    analyzers[index].run();
                    Finished = index;
                }
            }
            // Setting CurrentAnalyzer to Count signals the end of the scan to pollers.
            CurrentAnalyzer = analyzers.Count;
        }

        public void Fix()
        {
            try
            {
                CurrentAnalyzer = 0;
                // The backup is started on the calling thread, before any fix runs, and only when
                // at least one active error exists.
                if (TotalActiveErrors > 0)
                {
                    Backup.Backuper.newBackup();
                }
                thread = new System.Threading.Thread(FixingRoutine);
                thread.Start();
            }
            catch (Exception e)
            {
                LogManager.Log(Modules.ERRORS, e);
            }
        }
        #endregion

        private void FixingRoutine()
        {
            try
            {
                // The blacklist key is created if needed and handed to the backup before any
                // analyzer fixes, so additions made by failed fixes in this run come after it.
                RegistryUtility.RegistryUtil.CreateKey("HKLM\\SOFTWARE\\SyriRel\\BlackList");
                Backup.Backuper.backup("HKLM\\SOFTWARE\\SyriRel\\BlackList");

                Finished = -1;
                for (int index = 0; index < Analyzers.Count; index++)
                {
                    if (Analyzers[index].Enabled)
                    {
                        CurrentAnalyzer = index;
                        // Each enabled analyzer is fixed and then has ignoreErrors called, before
                        // Finished records it.
                        Analyzers[index].fix();
                        Analyzers[index].ignoreErrors();
                        Finished = index;
                    }
                }
                Backup.Backuper.archive();
                CurrentAnalyzer = Analyzers.Count;
            }
            catch (Exception e)
            {
                LogManager.Log(Modules.ERRORS, e);
            }
            finally
            {
                // Runs after success or an exception, so a poller waiting for CurrentAnalyzer to
                // reach Count sees the end of the fix either way.
                CurrentAnalyzer = Analyzers.Count;
            }
        }
    }
}
