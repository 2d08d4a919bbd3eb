/*
 * Checks the machine-wide Help registry key, where each value name is a help file name and its
 * data is a folder. It records a value error when the file is not in that folder. Failures are
 * logged at two levels: for each entry, and around opening and enumerating the key.
 */
using System;
using Microsoft.Win32;
using SyriRel.RegistryUtility;
using SyriRel.Logger;

namespace SyriRel.RegScanner.Analyzers.Impl {
	public class HelpFileAnalyzer : AbstractAnalyzer {

		public HelpFileAnalyzer() {
			this.FixLogModuleName = Logger.Modules.FIX_HELP;
			this.ScanLogModuleName = Logger.Modules.SCAN_HELP;
		}

		public override void routine() {
			LogManager.Log(Modules.SCAN_HELP, " > routine");
			
			int count = 0;
			
			// A failure opening or enumerating the key ends the scan with only a log entry.
			try {
			    
				RegistryKey helpKey = RegistryUtil.GetKey(@"HKLM\SOFTWARE\Microsoft\Windows\Help");
			    foreach (String hid in helpKey.GetValueNames()) {
                    try {
                        count++;
                        if (count % pause == 0) //refresh every 10 items
                            this.Current = helpKey.ToString() + hid;

                        String path = (String)helpKey.GetValue(hid);
                        // The path is the folder, a backslash and the value name, so data C:\Help
                        // and name app.hlp give C:\Help\app.hlp.
                        if (!this.FileExists(path + "\\" + hid)) {
                            this.AddValueError(helpKey.Name, hid, "File doesn't exist:");

                        }
                    } catch (Exception innerEx) {
                        LogManager.Log(Modules.SCAN_HELP, innerEx);
                    }
			    }
			} catch (Exception e) {
			    LogManager.Log(Modules.SCAN_HELP, e);
			}
			LogManager.Log(Modules.SCAN_HELP, " < routine");
		}

		public override string Name {
			get {
				return "Help Files";
			}
		}
	}
}
