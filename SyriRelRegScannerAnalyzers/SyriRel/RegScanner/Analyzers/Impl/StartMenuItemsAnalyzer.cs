/*
 * Scans the current user's Start Menu MenuOrder subkeys and records a key error for each subkey
 * whose name matches no folder. Two folders are checked: the user's Programs folder and the shared
 * All Users Programs folder. The null check skips the whole scan when the key cannot be obtained,
 * and a failure on one subkey is logged without stopping the loop.
 */
using System;
using Microsoft.Win32;
using SyriRel.RegistryUtility;
using SyriRel.Logger;
using System.IO;

namespace SyriRel.RegScanner.Analyzers.Impl {

	public class StartMenuItemsAnalyzer : AbstractAnalyzer {

		public StartMenuItemsAnalyzer() {
			this.FixLogModuleName = Logger.Modules.FIX_START_MENU;
			this.ScanLogModuleName = Logger.Modules.SCAN_START_MENU;
		}

		public override void routine() {
			LogManager.Log(Modules.SCAN_START_MENU, " > routine");
		    	int count = 0;

			RegistryKey startMenuKey = RegistryUtil.GetKey(@"HKCU\SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\MenuOrder\Start Menu\Programs");

			if (startMenuKey!=null)
			foreach (String sub in startMenuKey.GetSubKeyNames()) {
                try {
                    count++;
                    if (count % pause == 0)//refresh every 10 items
                        this.Current = startMenuKey.ToString() + sub;

					String startMenu = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
					// The shared folder is reached by climbing three levels from the user's
					// Programs folder. C:\Documents and Settings\<user>\Start Menu\Programs thus
					// resolves to C:\Documents and Settings\All Users\Start Menu\Programs.
					String startMenuDefault = startMenu + @"\..\..\..\All Users\Start Menu\Programs";
					if (!Directory.Exists(startMenu + "\\" + sub) && !Directory.Exists(startMenuDefault + "\\" + sub))
						this.AddKeyError(startMenuKey.Name + "\\" + sub, "Path doesn't exist:");
				} catch (Exception innerEx) {
                    LogManager.Log(Modules.SCAN_START_MENU, innerEx);
				}
			}
			LogManager.Log(Modules.SCAN_START_MENU, " < routine");
		}

		public override string Name {
			get {
				return "Windows Startup Items";
			}
		}
	}
}
