// Stand-in for what Windows and the SyriRel installer leave in the registry, which a fresh Mono
// registry lacks. Writes, where missing: HKLM\SOFTWARE\SyriRel with the installer's values (Path is
// the folder of this program, the URLs point at 127.0.0.1), its Dashboard key, the start-menu .url
// files UpgradeShortcut names, the empty Windows keys the analyzers and pages open, and the
// placeholder RSDefrag.exe (stubs/RSDefrag.exe) in the install folder.
// No findings, no licence key. Usage: RegistryStandIn.exe DATA_FOLDER [PORT]
using System;
using System.IO;
using Microsoft.Win32;

namespace RegistryStandIn
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string data = Path.GetFullPath(args[0]);
            string site = "http://127.0.0.1:" + (args.Length > 1 ? args[1] : "8765");
            string startMenu = Path.Combine(data, "Start Menu");
            RegistryKey syriRel = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\SyriRel");
            SetMissing(syriRel, "Path", AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            SetMissing(syriRel, "RegistrationURL", site + "/register");
            SetMissing(syriRel, "SupportURL", site + "/support");
            SetMissing(syriRel, "update_url", site + "/update.xml");
            SetMissing(syriRel, "report_url", site + "/report");
            if (syriRel.GetValue("UpgradeShortcut") == null)
            {
                Directory.CreateDirectory(startMenu);
                File.WriteAllLines(Path.Combine(startMenu, "Upgrade SyriRel.url"), new[] { "[InternetShortcut]", "URL=" + site + "/register" });
                File.WriteAllLines(Path.Combine(startMenu, "Help and Support.url"), new[] { "[InternetShortcut]", "URL=" + site + "/support" });
                syriRel.SetValue("UpgradeShortcut", Path.Combine(startMenu, "Upgrade SyriRel.url"));
            }
            syriRel.CreateSubKey("Dashboard").Close();
            string defrag = Path.Combine((string)syriRel.GetValue("Path"), "RSDefrag.exe");
            if (!File.Exists(defrag))
            {
                using (Stream from = typeof(Program).Assembly.GetManifestResourceStream("RSDefrag.exe"), to = File.Create(defrag))
                    from.CopyTo(to);
            }
            syriRel.Close();

            foreach (string key in new[] {
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths",
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\SharedDLLs",
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run",
                @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts",
                @"SOFTWARE\Microsoft\Windows\Help",
                @"SOFTWARE\Classes",
                @"SYSTEM\ControlSet001\Services\SharedAccess\Parameters\FirewallPolicy\FirewallRules" })
            {
                Registry.LocalMachine.CreateSubKey(key).Close();
            }
            foreach (string key in new[] {
                @"Software\Microsoft\Windows\CurrentVersion\Run",
                @"Software\Microsoft\Windows\CurrentVersion\Explorer\ComDlg32\OpenSaveMRU",
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\MenuOrder\Start Menu\Programs" })
            {
                Registry.CurrentUser.CreateSubKey(key).Close();
            }
            foreach (string key in new[] { "CLSID", "Interface", "TypeLib" })
            {
                Registry.ClassesRoot.CreateSubKey(key).Close();
            }
            RegistryKey sessionManager = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager");
            if (sessionManager.GetValue("BootExecute") == null)
            {
                sessionManager.SetValue("BootExecute", new[] { "autocheck autochk *" }, RegistryValueKind.MultiString);
            }
            sessionManager.Close();
        }

        private static void SetMissing(RegistryKey key, string name, string value)
        {
            if (key.GetValue(name) == null)
            {
                key.SetValue(name, value);
            }
        }
    }
}
