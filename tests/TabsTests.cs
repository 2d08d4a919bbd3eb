/*
 * Tests that drive the main window's Backups and Startup tabs through its menu and left-panel
 * buttons, then check the grids and the registry keys or backup files behind them. Each test runs
 * inside OnOwnThread, which stores the window in the static form field. Open then selects a tab,
 * captures the left panel into left and returns the page's grid, so Click only works after Open.
 * TwoBackups and Startup plant known state before a tab is opened. Race checks that pages building
 * their view on a worker thread, while the window messages them, end with one visible panel.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using SyriRel.Backup;
using SyriRel.Controls;
using SyriRel.Controls.Pages;
using SyriRel.DataStore;
using SyriRel.GridViewControl;
using SyriRel.RegistryUtility;
using Xunit;

namespace SyriRel.Tests
{
    // The Backups and Startup tabs as the window drives them: the left items' keys reach the pages.
    public class TabsTests
    {
        /// <summary>
        /// Run carries no hive, so it can be joined both to full hive names for writing and to the
        /// HKLM/HKCU prefixes the grid and RegistryUtil use; Off holds entries disabled from HKCU's
        /// Run key.
        /// </summary>
        const string Keys = @"HKEY_CURRENT_USER\Software\SRTabs\", Run = @"\Software\Microsoft\Windows\CurrentVersion\Run",
            LmRun = "HKEY_LOCAL_MACHINE" + Run, CuRun = "HKEY_CURRENT_USER" + Run, Off = @"HKEY_LOCAL_MACHINE\SOFTWARE\SyriRel\Startup\HKCU";
        // An existing file, so the scan's File/Path analyzer finds nothing in the planted entries.
        static readonly string Exe = typeof(TabsTests).Assembly.Location;
        /// <summary>
        /// Built in the static constructor from Store.Path; every backup test clears and refills
        /// this folder.
        /// </summary>
        static string Backups;
        /// <summary>
        /// Set by OnOwnThread for the test in progress; the helpers read it instead of taking the
        /// window as an argument.
        /// </summary>
        static MainForm form;
        static LeftPanel left;

        /// <summary>
        /// Setup is called before Store.Path is read to build the backup folder path.
        /// </summary>
        static TabsTests()
        {
            EngineTests.Setup();
            Backups = Store.Path + "Backups";
        }

        static DataGridView Open(string tab, string grid)
        {
            // Refreshed on every Open, so Click always searches the left panel of the current
            // window.
            left = form.Controls.OfType<LeftPanel>().Single();
            form.Controls.OfType<MenuPanel>().Single().SelectTabProgrammatically(tab);
            // The search is recursive and takes the first control with the grid's name.
            return ((GridControl)MainWindowTests.Page(form).Controls.Find(grid, true)[0]).GetDataGrid();
        }

        static void OnOwnThread(Action test)
        {
            // The Dashboard key is created before the window opens.
            RegistryUtil.CreateKey(@"HKLM\SOFTWARE\SyriRel\Dashboard");
            MainWindowTests.Window(f => { form = f; test(); });
        }

        static void Click(string caption)
        {
            MainWindowTests.Click(left.Controls.OfType<HoverTextButton>().Single(b => b.Caption == caption));
        }

        static string[] Column(DataGridView grid, int i)
        {
            // Rows come in the grid's current display order, which after a header sort differs
            // from the order they were added.
            return grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[i].Value.ToString()).ToArray();
        }

        // Two backups as a fix makes them, of HKCU\Software\SRTabs\old and \new, which are then deleted;
        // the older one dates from the last hour of a year. Returns { older, newer }.
        static string[] TwoBackups()
        {
            // With the folder emptied first, the two files found below are exactly the backups
            // made here.
            if (Directory.Exists(Backups)) Directory.Delete(Backups, true);
            foreach (string key in new[] { "old", "new" })
            {
                // Backups are named after the second they are made in.
                Thread.Sleep(key == "new" ? 1000 : 0);
                // For each key: write a value, start a backup, back up the key, archive it, then
                // delete the key, so only a restore can bring the value back.
                Registry.SetValue(Keys + key, "v", key);
                Backuper.newBackup();
                Backuper.backup(@"HKCU\Software\SRTabs\" + key);
                Backuper.archive();
                RegistryUtil.DeleteKey(@"HKCU\Software\SRTabs\" + key);
            }
            // Sorted oldest first, so files[0] is the backup of "old".
            string[] files = Directory.GetFiles(Backups, "*.rdbz").OrderBy(File.GetLastWriteTime).ToArray();
            // 23:00 on 31 Dec and 01:00 on 1 Jan are two hours apart, yet sorting by hour (23 vs
            // 1) or by day (31 vs 1) alone would put them in the wrong order.
            File.SetLastWriteTime(files[0], new DateTime(2020, 12, 31, 23, 0, 0));
            File.SetLastWriteTime(files[1], new DateTime(2021, 1, 1, 1, 0, 0));
            return files;
        }

        [Fact]
        public void BackupsTabListsTheBackupsNewestFirstOrSaysThereAreNone()
        {
            OnOwnThread(() =>
            {
                // With no backups folder the grid stays hidden and the "none" label shows instead.
                if (Directory.Exists(Backups)) Directory.Delete(Backups, true);
                DataGridView grid = Open("backup_tab", "gvBackup");
                Assert.False(grid.Visible);
                Assert.True(MainWindowTests.Page(form).Controls[0].Controls.OfType<Label>().Single(l => l.Text == "No backups available now").Visible);

                string[] files = TwoBackups();
                // Switching away and back reloads the tab, so the grid picks up the files made
                // after it was first shown.
                form.Controls.OfType<MenuPanel>().Single().SelectTabProgrammatically("startup_tab");
                form.Controls.OfType<MenuPanel>().Single().SelectTabProgrammatically("backup_tab");
                Assert.True(grid.Visible);
                // Column 1 holds paths newest first; column 0 shows the newer date as
                // DateTime.ToString formats it in the current culture.
                Assert.Equal(new[] { files[1], files[0] }, Column(grid, 1));
                Assert.Equal(new DateTime(2021, 1, 1, 1, 0, 0).ToString(), Column(grid, 0)[0]);
            });
        }

        [Fact]
        public void RestoreRunsOnTheSelectedBackupAndItsKeysAreBack()
        {
            OnOwnThread(() =>
            {
                TwoBackups();
                DataGridView grid = Open("backup_tab", "gvBackup");
                // Under newest-first order, row 1 is the older backup, the one holding "old".
                grid.CurrentCell = grid.Rows[1].Cells[0];
                // Every dialog is answered OK, and the text they showed is returned for the checks
                // below.
                string seen = MainWindowTests.Answer(DialogResult.OK, () => Click("Restore"));
                // The test's answer may close the wait dialog before its worker is done.
                for (int i = 0; i < 100 && Registry.GetValue(Keys + "old", "v", null) == null; i++) Thread.Sleep(50);

                Assert.Contains("Restoring registry backup...", seen);
                Assert.Contains("Your system state has been successfully restored", seen);
                // Only the selected backup's key returns; "new" stays deleted.
                Assert.Equal("old", Registry.GetValue(Keys + "old", "v", null));
                Assert.Null(Registry.GetValue(Keys + "new", "v", null));
            });
        }

        [Fact]
        public void RemoveDeletesTheSelectedBackup()
        {
            OnOwnThread(() =>
            {
                string[] files = TwoBackups();
                DataGridView grid = Open("backup_tab", "gvBackup");
                // Row 1 is the older file, so only the newer one should remain on disk and in the
                // grid.
                grid.CurrentCell = grid.Rows[1].Cells[0];
                Click("Remove");

                Assert.Equal(new[] { files[1] }, Directory.GetFiles(Backups, "*.rdbz"));
                Assert.Equal(new[] { files[1] }, Column(grid, 1));
            });
        }

        // HKLM and HKCU Run entries SrLM and SrCU, and SrOff disabled from HKCU's Run key.
        static DataGridView Startup()
        {
            // Deleting the whole keys clears any other entries too, so the grid lists exactly the
            // three planted rows.
            foreach (string k in new[] { LmRun, CuRun, Off }) RegistryUtil.DeleteKey(k);
            Registry.SetValue(LmRun, "SrLM", Exe);
            Registry.SetValue(CuRun, "SrCU", Exe);
            Registry.SetValue(Off, "SrOff", Exe);
            return Open("startup_tab", "gvStartup");
        }

        [Fact]
        public void StartupTabListsTheRunEntriesAndTheDisabledOnes()
        {
            OnOwnThread(() =>
            {
                DataGridView grid = Startup();

                Assert.Equal(new[] { "Program", "Filename", "Location", "Status" }, grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
                // Rows follow HKLM Run, then HKCU Run, then the disabled entries.
                Assert.Equal(new[] { "SrLM", "SrCU", "SrOff" }, Column(grid, 0));
                Assert.Equal(new[] { Exe, Exe, Exe }, Column(grid, 1));
                // The disabled entry reports the HKCU Run key it was taken from, not the key that
                // stores it now.
                Assert.Equal(new[] { "HKLM" + Run, "HKCU" + Run, "HKCU" + Run }, Column(grid, 2));
                Assert.Equal(new[] { "Enabled", "Enabled", "Disabled" }, Column(grid, 3));
            });
        }

        [Fact]
        public void DisableSelectedTogglesTheEntryAndTheCaptionFollows()
        {
            OnOwnThread(() =>
            {
                DataGridView grid = Startup();
                // Row 2 is SrOff, which is disabled, so the first left button offers to enable it.
                grid.CurrentCell = grid.Rows[2].Cells[0];
                Assert.Equal("Enable Selected", MainWindowTests.Captions(left)[0]);
                Click("Enable Selected");
                // Enabling moves the value out of Off and back into HKCU's Run key; disabling
                // moves it the other way.
                Assert.Equal(Exe, Registry.GetValue(CuRun, "SrOff", null));
                Assert.Null(Registry.GetValue(Off, "SrOff", null));
                Assert.Equal("Disable Selected", MainWindowTests.Captions(left)[0]);
                Click("Disable Selected");
                Assert.Null(Registry.GetValue(CuRun, "SrOff", null));
                Assert.Equal(Exe, Registry.GetValue(Off, "SrOff", null));
                Assert.Equal("Enable Selected", MainWindowTests.Captions(left)[0]);

                // Sorted by a column header, the grid's rows no longer follow the table's.
                grid.Sort(grid.Columns[0], ListSortDirection.Descending);
                // After the descending sort the rows read SrOff, SrLM, SrCU, so row 1 is SrLM even
                // though SrCU is second in the underlying table.
                grid.CurrentCell = grid.Rows[1].Cells[0];
                Click("Disable Selected");
                Assert.Null(Registry.GetValue(LmRun, "SrLM", null));
                Assert.Equal(new[] { "SrOff", "SrLM", "SrCU" }, Column(grid, 0));
                Assert.Equal(new[] { "Disabled", "Disabled", "Enabled" }, Column(grid, 3));
            });
        }

        [Fact]
        public void RemoveSelectedDeletesTheEntryFromItsKey()
        {
            OnOwnThread(() =>
            {
                DataGridView grid = Startup();
                // Row 1 is SrCU; once it is gone the rows are SrLM and SrOff, so row 1 is then
                // SrOff.
                grid.CurrentCell = grid.Rows[1].Cells[0];
                Click("Remove Selected");
                grid.CurrentCell = grid.Rows[1].Cells[0];
                Click("Remove Selected");

                Assert.Null(Registry.GetValue(CuRun, "SrCU", null));
                Assert.Null(Registry.GetValue(Off, "SrOff", null));
                Assert.Equal(new[] { "SrLM" }, Column(grid, 0));
            });
        }

        [Fact]
        public void EnableAllAndDisableAllChangeEveryEntry()
        {
            OnOwnThread(() =>
            {
                DataGridView grid = Startup();
                Click("Disable All");
                // Disable All leaves no values in either Run key.
                Assert.Empty(RegistryUtil.GetKey(@"HKLM" + Run).GetValueNames().Concat(RegistryUtil.GetKey(@"HKCU" + Run).GetValueNames()));
                Assert.Equal(new[] { "Disabled", "Disabled", "Disabled" }, Column(grid, 3));

                Click("Enable All");
                Assert.Equal(new[] { "SrLM" }, RegistryUtil.GetKey(@"HKLM" + Run).GetValueNames());
                // SrOff returns to HKCU's Run key because it was disabled from there; names are
                // sorted before comparing.
                Assert.Equal(new[] { "SrCU", "SrOff" }, RegistryUtil.GetKey(@"HKCU" + Run).GetValueNames().OrderBy(n => n));
                Assert.Equal(new[] { "Enabled", "Enabled", "Enabled" }, Column(grid, 3));
            });
        }

        // A view built on a worker thread, as MainPanel.LoadInBG does, while the window draws it:
        // the worker waits for the window's thread to attach the view, and the window for the page's lock.
        static void Race(SyriRelPage page, ThreadStart prepare, string key)
        {
            // The page joins the window's controls before its worker starts.
            form.Controls.Add(page);
            Thread worker = new Thread(prepare) { IsBackground = true };
            worker.Start();
            while (worker.IsAlive && worker.ThreadState != ThreadState.WaitSleepJoin) Thread.Sleep(5);
            page.Message(key, null);
            // Keeps pumping the window's messages, so a worker waiting on the window's thread can
            // finish; it stops once the worker is done and exactly one panel is visible.
            MainWindowTests.Pump(() => !worker.IsAlive && page.Controls.OfType<Panel>().Count(p => p.Visible) == 1);
        }

        [Fact]
        public void ViewsBuiltOnAWorkerWhileTheWindowDrawsThemDoNotHang()
        {
            OnOwnThread(() =>
            {
                BackupPage backup = new BackupPage();
                // Each page is raced with its prepare method and the key that shows that view.
                Race(backup, backup.PrepareBackupsPage, "backup");
                StartupPage startup = new StartupPage();
                Race(startup, startup.PrepareStartupPage, "remove");
                SettingsPage settings = new SettingsPage();
                Race(settings, settings.PrepareGeneralSettingsPage, "general_settings");
                ScanPage scan = new ScanPage();
                Race(scan, scan.PrepareScanSelectPage, "scan");
            });
        }
    }
}
