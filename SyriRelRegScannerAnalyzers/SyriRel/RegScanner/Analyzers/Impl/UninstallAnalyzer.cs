/*
 * Walks every subkey of the machine-wide Uninstall key and records a key error for a subkey whose
 * UninstallString names a file that FileUtil reports missing. Subkeys without that value, or with
 * an empty one, are passed over. An exception for one subkey, such as a failed open, is logged and
 * the loop continues.
 */
using System;
using Microsoft.Win32;
using SyriRel.RegistryUtility;
using SyriRel.Logger;

namespace SyriRel.RegScanner.Analyzers.Impl {

	public class UninstallAnalyzer : AbstractAnalyzer {

		public UninstallAnalyzer() {
			this.FixLogModuleName = Logger.Modules.FIX_UNINISTALL;
			this.ScanLogModuleName = Logger.Modules.SCAN_UNINISTALL;
		}

		public override void routine() {
			LogManager.Log(Modules.SCAN_UNINISTALL, " > routine");
			
			int count = 0;

			RegistryKey uninstallKey = RegistryUtil.GetKey(@"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
			foreach (String sub in uninstallKey.GetSubKeyNames()) {
			    try {
                    count++;
                    if (count % pause == 0)//refresh every 10 items
                        this.Current = uninstallKey.ToString();

				    RegistryKey selectedInstall = uninstallKey.OpenSubKey(sub);
				    String path = (String)selectedInstall.GetValue("UninstallString");
				    // The stored string goes to FileUtil unchanged, so that check alone decides
				    // how a value with quotes or arguments is judged.
				    if (path != null && path != "" && !FileUtil.fileExists(path))
					    this.AddKeyError(selectedInstall.Name, "File doesn't exist:");
				    selectedInstall.Close();
				} catch (Exception innerEx) {
                    LogManager.Log(Modules.SCAN_UNINISTALL, innerEx);
				}
			}
			LogManager.Log(Modules.SCAN_UNINISTALL, " < routine");
		}

		public override string Name {
			get {
				return "Uninstall Entries";
			}
		}
	}
}
