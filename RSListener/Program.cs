/*
 * Polls the running processes every 30 seconds. When a process named RSStarter is present and none
 * named SyriRel is, it starts SyriRel.exe with a scan argument. The folder comes from the Path
 * value under the HKLM SyriRel key, read through RegistryUtil.GetKey. A failed launch is swallowed
 * and retried on a later pass, while any other exception ends Main.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace RSListener
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            try
            {
                while (true)
                {
                    // Both flags are reset on each pass, so they reflect only the current
                    // snapshot.
                    Process[] processes = Process.GetProcesses();
                    bool rsStarter = false;
                    bool scanner = false;
                    // Matches on process name without extension, so any process named RSStarter or
                    // SyriRel counts.
                    foreach(Process process in processes)
                    {
                        if (process.ProcessName == "RSStarter")
                        {
                            rsStarter = true;
                        }
                        if (process.ProcessName == "SyriRel")
                        {
                            scanner = true; 
                        }
                    }

                    if (rsStarter)
                    {
                        if (!scanner)
                        {
                            try
                            {
                                // If the key or value is missing, GetKey returns null or GetValue
                                // does, the next call throws, and the inner catch lets the loop
                                // try again after the sleep.
                                string syriRelPath = Path.Combine(RegistryUtil.GetKey(@"HKLM\SOFTWARE\SyriRel").GetValue("Path").ToString(), "SyriRel.exe");
                                Process pr = new Process();
                                pr.StartInfo.FileName = syriRelPath;
                                pr.StartInfo.Arguments = " -scan";
                                pr.Start();
                            }
                            catch(Exception ex)
                            {

                            }

                        }
                    }
                    // Once a launched SyriRel is running, the next pass sees it and does not start
                    // another copy.
                    Thread.Sleep(30000);
                }
            }
            catch(Exception ex)
            {
            }
        }

        
    }
}
