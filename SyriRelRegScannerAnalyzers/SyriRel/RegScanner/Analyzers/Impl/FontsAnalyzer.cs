/*
 * Scans the machine-wide Fonts registry key and records a value error for each font entry whose
 * file exists neither at the path stored in the value nor in the Fonts folder beside the system
 * directory.
 */
using System;
using SyriRel.RegistryUtility;
using SyriRel.Logger;
using System.IO;

namespace SyriRel.RegScanner.Analyzers.Impl {

	public class FontsAnalyzer : AbstractAnalyzer {

		public FontsAnalyzer() {
			this.FixLogModuleName = Logger.Modules.FIX_FONTS;
			this.ScanLogModuleName = Logger.Modules.SCAN_FONTS;
		}

		public override void routine() {
		    LogManager.Log(Modules.SCAN_FONTS, " > routine");
			int count = 0;

			Microsoft.Win32.RegistryKey registryKey = RegistryUtil.GetKey(@"HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts");
			// Each value name is a font, and its data may be a full path or a bare file name, so
			// two locations are tried.
			foreach (String font in registryKey.GetValueNames()){
                try {
                    count++;
					if (count % pause == 0)//refresh every 10 items
						this.Current = registryKey.ToString() + font;

					String systemDir = System.Environment.SystemDirectory;
					// The parent of the system directory is taken, so C:\Windows\System32 gives
					// C:\Windows and the fallback becomes C:\Windows\Fonts\<value>.
					systemDir = Directory.GetParent(systemDir).FullName;

					String value = (String)registryKey.GetValue(font);
					if (!this.FileExists(value) && !this.FileExists(systemDir + @"\Fonts\" + value)) {
						this.AddValueError(registryKey.Name, font, "File doesn't exist:" + value);
					}
				} catch (Exception e) {
					LogManager.Log(Modules.SCAN_FONTS, e);
				}
			}
			LogManager.Log(Modules.SCAN_FONTS, " < routine");
		}

		public override string Name {
			get {
				return "Fonts Entries";
			}
		}
	}
}
