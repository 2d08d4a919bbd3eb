using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace SyriRelUpdaterHelper
{
	/// <summary>
	/// SyriRelUpdaterHelper.exe, started by SyriRelUpdater.exe as it closes: once the updater has
	/// exited, puts the SyriRelUpdater.exe that an update left in updater\ in place of the old one.
	/// </summary>
	internal static class Program
	{
		private static void Main()
		{
			// The install folder that Store.Path gives, read here: under Mono, started as
			// "...\SyriRelUpdaterHelper.exe", the helper would look for libraries in the folder above.
			string dir = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\SyriRel", "Path", "") + @"\";
			string updated = dir + @"updater\SyriRelUpdater.exe";
			while (UpdaterRunning())
			{
				Thread.Sleep(200);
			}
			if (File.Exists(updated))
			{
				File.Delete(dir + "SyriRelUpdater.exe");
				File.Move(updated, dir + "SyriRelUpdater.exe");
			}
		}

		/// <summary>
		/// Under Mono every other managed program is named mono-sgen, so its command line
		/// (/proc/ID/cmdline) tells whether it is the updater.
		/// </summary>
		private static bool UpdaterRunning()
		{
			foreach (Process p in Process.GetProcesses())
			{
				try
				{
					if (p.ProcessName == "SyriRelUpdater" || File.ReadAllText("/proc/" + p.Id + "/cmdline").Contains("SyriRelUpdater.exe"))
					{
						return true;
					}
				}
				catch (Exception)
				{
				}
			}
			return false;
		}
	}
}
