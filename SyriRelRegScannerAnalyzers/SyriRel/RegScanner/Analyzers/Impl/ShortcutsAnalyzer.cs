/*
 * Looks for .lnk shortcuts on the system drive whose target on a fixed drive no longer exists.
 * routine finds the root of the drive that holds the system folder and passes it to process.
 * process walks the folder tree breadth-first with a queue, skipping blocked folders and their
 * whole subtree. Each shortcut is opened through the Windows Script Host shortcut object, and a
 * missing target is reported with AddFileError, naming the shortcut file.
 */
using System;
using System.Collections.Generic;
using SyriRel.Logger;
using System.IO;
using IWshRuntimeLibrary;

namespace SyriRel.RegScanner.Analyzers.Impl
{
    public class ShortcutsAnalyzer: AbstractAnalyzer
    {

        public ShortcutsAnalyzer()
        {
            FixLogModuleName = Modules.FIX_SHORTCUTS;
            ScanLogModuleName = Modules.SCAN_SHORTCUTS;
        }

        public void process(string p)
        {
            // The patterns are reset on every call. A folder whose path contains quicklaunch,
            // quick launch, desktop or sendto, in any case, is not searched.
            blockListPatterns.Clear();
            blockListPatterns.Add("quicklaunch");
            blockListPatterns.Add("quick launch");
            blockListPatterns.Add("desktop");
            blockListPatterns.Add("sendto");
            LogManager.Log(Modules.SCAN_SHORTCUTS, " > process");
            int count = 0;
            try
            {
                Queue<string> folders = new Queue<string>();
                folders.Enqueue(p);

                // Only unblocked folders enqueue their subfolders, so a blocked folder also hides
                // everything below it.
                while (folders.Count > 0)
                {
                    string folder = folders.Dequeue();
                    if (!IsBlocked(folder))
                    {
                        // count covers visited folders, not shortcuts, so Current shows every
                        // tenth folder.
                        count++;
                        if (count % pause == 0)
                        {
                            Current = folder;
                        }
                        try
                        {
                            // If a folder cannot be listed, for example for lack of access, the
                            // catch logs it and neither its shortcuts nor its subfolders are
                            // visited. The walk then goes on with the queue.
                            string[] subfolders = Directory.GetDirectories(folder);
                            string[] shortcuts = Directory.GetFiles(folder, "*.lnk");

                            foreach (string dir in subfolders)
                            {
                                folders.Enqueue(dir);
                            }

                            foreach (string f in shortcuts)
                            {
                                // One shortcut that cannot be read is logged and the rest of
                                // the folder is still checked.
                                try
                                {
                                    WshShell shell = new WshShellClass();

                                    IWshShortcut link = (IWshShortcut)shell.CreateShortcut(f);
                                    bool linkEqualFixed = false;
                                    // The target is checked only when it starts with the root of a
                                    // fixed drive, compared case-insensitively. So targets on
                                    // removable or network drives, and empty targets, are never
                                    // reported; for example, D:\tools\x.exe is checked only if D:
                                    // is fixed.
                                    foreach (DriveInfo di in DriveInfo.GetDrives())
                                    {
                                        if (link.TargetPath.ToLower().StartsWith(di.RootDirectory.ToString().ToLower()) && (di.DriveType == DriveType.Fixed))
                                        {
                                            linkEqualFixed = true;
                                        }
                                    }
                                    if (linkEqualFixed)
                                    {
                                        if (!FileExists(link.TargetPath))
                                        {
                                            // The finding names the shortcut file itself, not its
                                            // target.
                                            AddFileError(link.FullName, "Link to nowhere:");
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogManager.Log(Modules.SCAN_SHORTCUTS, ex);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.Log(Modules.SCAN_SHORTCUTS, ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(Modules.SCAN_SHORTCUTS, ex);
            }
            LogManager.Log(Modules.SCAN_SHORTCUTS, " < process");
        }

        public override void routine()
        {
            LogManager.Log(Modules.SCAN_SHORTCUTS, " > routine");
            try
            {
                DriveInfo[] IDI = DriveInfo.GetDrives();
                string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System);
                // The scan starts at the root of the drive that holds the system folder, for
                // example C:\. Without a system folder (Mono gives "") the lookup throws and is
                // logged, and the scan goes on with the next analyzer.
                path = Directory.GetDirectoryRoot(path);

                process(path);
            }
            catch (Exception ex)
            {
                LogManager.Log(Modules.SCAN_SHORTCUTS, ex);
            }
            LogManager.Log(Modules.SCAN_SHORTCUTS, " < routine");
        }

        public override string Name
        {
            get
            {
                return "Program Shortcuts";
            }
        }
    }
}
