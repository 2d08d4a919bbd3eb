/*
 * Runs Scanner.Instance from start to finish on a registry seeded with known broken entries, then
 * checks each analyzer's count and what fix, backup, restore, ignore and blacklist do to them. The
 * static constructor points the SyriRel Path at a fresh temp folder and picks a free loopback port
 * for the update and report URLs before logging starts. Every test first calls Plant, which resets
 * what earlier tests changed and writes the seeded values again. Scans and fixes run on after
 * their call returns, so Wait polls CurrentAnalyzer until it reaches the analyzer count. The last
 * two tests skip the Scanner and call single analyzers directly.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IWshRuntimeLibrary;
using Microsoft.Win32;
using SyriRel.Backup;
using SyriRel.DataStore;
using SyriRel.Ignore;
using SyriRel.Logger;
using SyriRel.RegistryUtility;
using SyriRel.RegScanner;
using SyriRel.RegScanner.Analyzers.Impl;
using Xunit;

namespace SyriRel.Tests
{
    // The scan engine as the window drives it: Scanner.Instance on a registry planted with findings.
    public class EngineTests
    {
        /// <summary>
        /// Gone names a file no test creates, so each seeded value that holds it is a broken
        /// reference. The CR and LM prefixes make full hive paths that Registry.SetValue and
        /// GetValue accept.
        /// </summary>
        internal const string CR = @"HKEY_CLASSES_ROOT\", LM = @"HKEY_LOCAL_MACHINE\", Gone = @"C:\gone\x.exe",
            Com = CR + @"CLSID\{11111111-2222-3333-4444-555555555555}\InprocServer32",
            Mru = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Explorer\ComDlg32\OpenSaveMRU\srt",
            Fw = LM + @"SYSTEM\ControlSet001\Services\SharedAccess\Parameters\FirewallPolicy\FirewallRules";
        // Scanner order: COM, Uninstall, Fonts, SharedDLL, AppPath, Help, StartMenu, File/Path,
        // Shortcuts, Empty keys, File assoc., MRU, Open With, Drivers, Firewall.
        static readonly int[] Found = { 2, 0, 0, 0, 0, 0, 0, 1, 0, 1, 1, 1, 1, 2, 1 };
        /// <summary>
        /// Dir is a fresh random temp folder that stands for the install folder. Ok is this test
        /// assembly's own file, a path that surely exists and so must never be reported.
        /// </summary>
        static readonly string Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()),
            Ok = typeof(EngineTests).Assembly.Location;
        // The installer's update and report server: one on a free local port, served by the tests that need it.
        internal static readonly string Site;

        static EngineTests()
        {
            Directory.CreateDirectory(Dir);
            Registry.SetValue(LM + @"SOFTWARE\SyriRel", "Path", Dir);
            // Port 0 lets the system pick a free loopback port. The listener is stopped at once so
            // that a test's own server can bind that port later.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Site = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Registry.SetValue(LM + @"SOFTWARE\SyriRel", "update_url", Site + "/update.xml");
            Registry.SetValue(LM + @"SOFTWARE\SyriRel", "report_url", Site + "/report");
            LogManager.Init("t");
        }

        /// <summary>
        /// Every test class starts here, as Program starts from what the installer wrote: Backuper,
        /// BackupsFiller and LogManager read the Path once, and VersionChecker the update_url.
        /// </summary>
        internal static void Setup()
        {
        }

        /// <summary>
        /// Every test calls this first, because all tests share one registry and one
        /// Scanner.Instance. It drops the ignore entries, blacklist entries and backups left by
        /// earlier tests and writes each seeded value again, since a previous fix may have removed
        /// it.
        /// </summary>
        internal static void Plant()
        {
            RegistryUtil.DeleteKey(@"HKLM\SOFTWARE\SyriRel\Ignore");
            RegistryUtil.DeleteKey(@"HKLM\SOFTWARE\SyriRel\BlackList");
            if (Directory.Exists(Dir + "/Backups")) Directory.Delete(Dir + "/Backups", true);
            // These keys are created but left empty, and Found expects no findings from Uninstall,
            // AppPath or Fonts.
            foreach (string k in new[] { @"Windows\CurrentVersion\Uninstall", @"Windows\CurrentVersion\App Paths", @"Windows NT\CurrentVersion\Fonts" })
                RegistryUtil.CreateKey(@"HKLM\SOFTWARE\Microsoft\" + k);
            Registry.SetValue(Com, "", Gone);
            Registry.SetValue(LM + @"SOFTWARE\SRTest", "Exe", Gone);
            Registry.SetValue(LM + @"SOFTWARE\SRTest", "MicrosoftExe", Gone);
            Registry.SetValue(LM + @"SOFTWARE\SyriRel", "UpgradeShortcut", Gone);
            // HKU\srtest gets a value so that it is not empty itself. Of the two empty subkeys
            // only one is counted (Found[9] is 1), and the fix test shows it is HKU\srtest\empty.
            Registry.SetValue(@"HKEY_USERS\srtest", "v", 1);
            RegistryUtil.CreateKey(@"HKU\srtest\empty");
            RegistryUtil.CreateKey(@"HKU\.DEFAULT\empty");
            Registry.SetValue(CR + ".srt", "", "srtest.file");
            Registry.SetValue(CR + @"srtest.file\shell\open\command", "", "\"" + Gone + "\" \"%1\"");
            // MRUList "ab" puts entry a, a missing file, before b, an existing one. After a fix
            // the test expects MRUList "a" with a holding Ok, so the dead entry is dropped and the
            // live one takes its letter.
            Registry.SetValue(Mru, "MRUList", "ab");
            Registry.SetValue(Mru, "a", Gone);
            Registry.SetValue(Mru, "b", Ok);
            Registry.SetValue(CR + @".sro\OpenWithList\srgone.exe", "", "");
            Registry.SetValue(LM + @"SYSTEM\ControlSet001\Services\srtestdrv", "ImagePath", @"\SystemRoot\system32\drivers\srtestdrv.sys");
            // Three firewall rules: one whose App is missing, one whose App exists, and one that
            // names a package instead of an App. Found[14] is 1, so only the first is reported.
            Registry.SetValue(Fw, "{srgone}", "v2.10|Action=Allow|App=" + Gone + "|");
            Registry.SetValue(Fw, "{srok}", "v2.10|Action=Allow|App=" + Ok + "|");
            Registry.SetValue(Fw, "{srpkg}", "v2.10|Action=Allow|AppPkgId=S-1-15-2-1|");
        }

        /// <summary>
        /// Scanner.Instance keeps its analyzers and results between calls, so each analyzer is
        /// cleared before the run. off disables the analyzer at that index; the default -1 leaves
        /// all enabled, and Scan(14) runs all but Firewall. Scan returns at once while the
        /// analyzers keep running, hence Wait.
        /// </summary>
        static Scanner Scan(int off = -1)
        {
            Scanner s = Scanner.Instance;
            for (int i = 0; i < s.Analyzers.Count; i++)
            {
                s.Analyzers[i].cleanUp();
                s.Analyzers[i].Enabled = i != off;
            }
            s.CurrentAnalyzer = 0;
            s.Scan();
            return Wait(s);
        }

        static Scanner Wait(Scanner s)
        {
            // Polls every 50 ms for at most 600 rounds, about 30 s, until CurrentAnalyzer has
            // passed the last analyzer. The assert then fails any scan or fix that never finished.
            for (int i = 0; i < 600 && s.CurrentAnalyzer < s.Analyzers.Count; i++) Thread.Sleep(50);
            Assert.Equal(s.Analyzers.Count, s.CurrentAnalyzer);
            return s;
        }

        static int[] Counts(Scanner s)
        {
            return s.Analyzers.Select(a => a.ErrorCount).ToArray();
        }

        [Fact]
        public void ScanCountsFindingsOfEnabledCategories()
        {
            Plant();
            Scanner s = Scan();
            Assert.Equal(Found, Counts(s));
            // The total is the sum of Found: 2+1+1+1+1+1+2+1 = 10.
            Assert.Equal(10, s.TotalErrors);
            Assert.Equal("", s.ErrorsFound);

            // With Firewall, the 15th analyzer, disabled, its count is 0 and the other fourteen
            // stay as in Found.
            Assert.Equal(Found.Take(14).Concat(new[] { 0 }), Counts(Scan(14)));
        }

        [Fact]
        public void FixRepairsAfterABackupAndIgnoresWhatIsLeft()
        {
            Plant();
            Scanner s = Scan();
            // The single empty-key finding is deactivated before the fix. The fix leaves that key
            // in place and records the finding as ignored.
            var left = s.Analyzers[9].getResults()[0];
            left.Active = false;
            s.Fix();
            Wait(s);

            Assert.Null(Registry.GetValue(Com, "", null));
            Assert.Null(Registry.GetValue(LM + @"SOFTWARE\SRTest", "Exe", null));
            Assert.Equal("a", Registry.GetValue(Mru, "MRUList", null));
            Assert.Equal(Ok, Registry.GetValue(Mru, "a", null));
            Assert.NotNull(RegistryUtil.GetKey(@"HKU\srtest\empty"));
            Assert.True(left.IsIgnored());
            // Plant removed the Backups folder, so exactly one .rdbz file shows that the fix made
            // a single backup.
            Assert.Single(Directory.GetFiles(Store.Path + "Backups", "*.rdbz"));
        }

        [Fact]
        public void FixChangesNoKeyItCouldNotBackUp()
        {
            Plant();
            Scanner s = Scan();
            // Deleting the Backups folder after a backup is started makes the fix's backup fail.
            // The COM value must then keep its seeded path.
            Backuper.newBackup();
            Directory.Delete(Store.Path + "Backups", true);
            s.Analyzers[0].fix();
            Assert.Equal(Gone, Registry.GetValue(Com, "", null));
        }

        [Fact]
        public void RestorePutsTheKeysOfABackupBack()
        {
            Plant();
            Scanner s = Scan();
            s.Fix();
            Wait(s);
            // A rescan after the fix finds nothing, and restoring the only backup brings every
            // count back to Found.
            Assert.Equal(0, Scan().TotalErrors);

            Backuper.restore(Directory.GetFiles(Store.Path + "Backups", "*.rdbz")[0]);
            Assert.Equal(Found, Counts(Scan()));
        }

        [Fact]
        public void KeywordIgnoredEntryAndBlacklistKeepFindingsOut()
        {
            Plant();
            Scanner s = Scan();
            // Three ways to drop findings. The file-association finding is ignored by entry, the
            // Open With key is blacklisted under its analyzer's name, and the keyword removes both
            // driver findings, so index 13 drops from 2 to 0.
            s.Analyzers[10].getResults()[0].Ignore();
            Blacklist.add(s.Analyzers[12].getResults()[0].Key, s.Analyzers[12].Name);
            Ignores.add_keyword("SRTESTDRV");

            int[] n = Counts(Scan());
            // The keyword is removed before the assert so that a failure does not leave it behind
            // for other tests. Lowercase removes the entry that was added in capitals.
            Ignores.remove_keyword("srtestdrv");
            Assert.Equal(new[] { 2, 0, 0, 0, 0, 0, 0, 1, 0, 1, 0, 1, 0, 0, 1 }, n);
        }

        [Fact]
        public void TypeLibraryWithAMissingFileAndAKeyThatCannotBeReadAreReported()
        {
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\SRTest\TypeLib\1.0\0\win32", "", Gone);
            // A type library whose win32 path is a missing file fails CheckTypeLibPath.
            Assert.False(new ComActiveXEntriesAnalyzer().CheckTypeLibPath(RegistryUtil.GetKey(@"HKCU\Software\SRTest\TypeLib")));

            // A key another program deletes while the scan walks it is not taken for empty.
            RegistryUtil.CreateKey(@"HKU\srgone\sub");
            // The handle to sub stays open while its parent tree is deleted, so process reads a
            // key that no longer exists.
            using (RegistryKey k = RegistryUtil.GetKey(@"HKU\srgone\sub"))
            {
                RegistryUtil.DeleteKey(@"HKU\srgone");
                Assert.False(new EmptyKeysAnalyzer().process(k));
            }
        }

        [Fact]
        public void ShortcutIsReportedOnlyWhenItsTargetIsMissing()
        {
            string d = Path.Combine(Dir, "links");
            Directory.CreateDirectory(d);
            // Two shortcuts are written through IWshRuntimeLibrary: one to gone.exe, which is
            // never created, and one to this assembly.
            foreach (string t in new[] { Path.Combine(Dir, "gone.exe"), Ok })
            {
                var link = (IWshShortcut)new WshShellClass().CreateShortcut(Path.Combine(d, Path.GetFileName(t) + ".lnk"));
                link.TargetPath = t;
                link.Save();
            }
            var a = new ShortcutsAnalyzer();
            a.process(d);
            // Only the link to the missing target is reported, keyed by the link's own path.
            Assert.Equal(Path.Combine(d, "gone.exe.lnk"), Assert.Single(a.getResults()).Key);
        }
    }
}
