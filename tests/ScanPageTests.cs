/*
 * Drives the Scan tab's pages through a real MainForm: choosing categories, running a scan,
 * listing findings, repairing, the results and ignore pages, boot-time defrag, and a silent scan
 * at start. Each test opens its window through MainWindowTests helpers and moves between pages
 * either by clicking PictureBox buttons or by sending MessageDispatcher messages such as "scan",
 * "result", "ignore" and "defrag". All tests share the Scanner singleton, Store and the test
 * registry. Window therefore clears every analyzer's findings and enables it before showing the
 * window. Several tests reset the options, registry values or files they changed once their window
 * has closed.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using FastListViewLib;
using Microsoft.Win32;
using SyriRel.Controls;
using SyriRel.Controls.Pages;
using SyriRel.DataStore;
using SyriRel.GridViewControl;
using SyriRel.Ignore;
using SyriRel.RegScanner;
using SyriRel.RegistryUtility;
using SyriRel.Settings;
using SyriRelControls;
using Xunit;
using static SyriRel.Tests.MainWindowTests;

namespace SyriRel.Tests
{
    // The Scan tab's pages as the window drives them, on the findings EngineTests plants.
    public class ScanPageTests
    {
        /// <summary>
        /// SM is the registry prefix for the Session Manager and RSDefrag keys that the defrag test
        /// reads. LM is the program's own key, where the registration URL and the ignore keywords
        /// are written.
        /// </summary>
        const string SM = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\", LM = @"HKEY_LOCAL_MACHINE\SOFTWARE\SyriRel";
        /// <summary>
        /// Every test reads the one Scanner.Instance, so analyzer counts carry over from test to
        /// test unless Window clears them.
        /// </summary>
        static Scanner S => Scanner.Instance;

        static ScanPageTests()
        {
            // The static constructor makes sure Setup has run before the first Window call touches
            // Store, the registry or the Scanner.
            EngineTests.Setup();
        }

        // A window on the scan tab, every category on and no findings kept from earlier tests.
        static void Window(Action<MainForm> body, bool plant = true)
        {
            // Tests that only read stored results, ignores or defrag state pass plant=false and
            // use whatever the registry already holds.
            if (plant) EngineTests.Plant();
            foreach (var a in S.Analyzers)
            {
                // cleanUp drops the previous test's findings, and Enabled=true ticks every
                // category. Each test therefore starts on a select page with all boxes ticked, and
                // the first test relies on this when one click per box turns them all off.
                a.cleanUp();
                a.Enabled = true;
            }
            MainWindowTests.Window(body);
        }

        static Panel Shown(Form f)
        {
            // The page holds one Panel per step and only the current step is visible. Single
            // throws when none or several are visible, so every call also checks that the page
            // switched cleanly.
            return Page(f).Controls.OfType<Panel>().Single(p => p.Visible);
        }

        static void On(Control c, string method, EventArgs e)
        {
            // OnMouseEnter, OnMouseClick and OnMouseWheel are protected members of Control.
            // Invoking them through reflection runs the same handlers a real mouse event would,
            // with no pointer over the window.
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { e });
        }

        static void Until(Func<bool> done)
        {
            // Pumps messages every 20 ms for at most 500 rounds (about ten seconds), so work that
            // posts back to the window can complete. The final Assert fails the test if the
            // condition never became true.
            for (int i = 0; i < 500 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(done());
        }

        // Clicks "Start Scan" and waits until the scanning page says the scan is complete.
        static Panel Scan(Form f)
        {
            // The select page's only PictureBox is the Start Scan button.
            Click(Shown(f).Controls.OfType<PictureBox>().Single());
            Until(() => !Store.Processing);
            // Once Processing has cleared, the visible panel is the scanning page, and its
            // lbCurrent label carries the completion text checked next.
            Panel p = Shown(f);
            Assert.StartsWith("Your registry scan has been completed", p.Controls["lbCurrent"].Text);
            return p;
        }

        static string[] Texts(Control c)
        {
            // Returns only the Label children, in control order; PictureBoxes and grids are
            // skipped.
            return c.Controls.OfType<Label>().Select(l => l.Text).ToArray();
        }

        static DataRowCollection Rows(Control grid)
        {
            // Reads the DataTable behind the grid, so assertions see the bound values rather than
            // the rendered cells.
            return ((GridControl)grid).Table.Rows;
        }

        [Fact]
        public void ScanRunsTheCheckedCategoriesAndShowsTheirCounts()
        {
            Window(f =>
            {
                // The select page is visible first, and its check boxes follow the order of
                // S.Analyzers, which the caption comparison checks.
                Panel select = Shown(f);
                PCheckBox[] boxes = select.Controls.OfType<PCheckBox>().ToArray();
                Assert.Equal(S.Analyzers.Select(a => a.Name), boxes.Select(b => b.Caption));
                // Hovering over the third box replaces the description area with a single label,
                // that category's hint.
                On(boxes[2], "OnMouseEnter", EventArgs.Empty);
                Assert.Equal("Add a file to the search list", Texts(select).Single());

                // Every box starts ticked, so one click each leaves none ticked. Start Scan then
                // warns and the select page stays shown.
                foreach (PCheckBox b in boxes) Click(b);
                Assert.Contains("Please select at least one category", Answer(DialogResult.OK, () => Click(select.Controls.OfType<PictureBox>().Single())));
                Assert.Same(select, Shown(f));

                // Re-ticks the first 14 of the 15 boxes and leaves category 14 off. Its ErrorCount
                // must stay 0 while the others find items.
                foreach (PCheckBox b in boxes.Take(14)) Click(b);
                Panel p = Scan(f);
                Assert.Equal(0, S.Analyzers[14].ErrorCount);
                Assert.True(S.TotalErrors > 0);
                // The scanning page has one label per analyzer, lbScanCount0 to lbScanCount14, and
                // each must show that analyzer's count in the same order.
                Assert.Equal(S.Analyzers.Select(a => a.ErrorCount.ToString()), Enumerable.Range(0, 15).Select(i => p.Controls["lbScanCount" + i].Text));
                Assert.Equal(S.TotalErrors.ToString(), p.Controls["lblTotalErrors"].Text);
                Assert.True(p.Controls["btnNext"].Enabled);
            });
        }

        [Fact]
        public void NextListsFindingsBySectionWithCheckBoxesAndStartFixAsksToUpgrade()
        {
            // The Yes path later has to write url into the file named by SYRIREL_BROWSER_LOG,
            // which the test polls.
            string log = Path.GetTempFileName(), url = "http://127.0.0.1:8765/register";
            Environment.SetEnvironmentVariable("SYRIREL_BROWSER_LOG", log);
            Registry.SetValue(LM, "RegistrationURL", url);
            Window(f =>
            {
                Click(Scan(f).Controls["btnNext"]);
                Panel p = Shown(f);
                Assert.Contains("GOOD", Texts(p));
                // Findings are listed in a FastListView inside pSelectFix, with one section per
                // analyzer that found at least one item.
                FastListView v = p.Controls["pSelectFix"].Controls.OfType<FastListView>().Single();
                Assert.Equal(S.Analyzers.Count(a => a.ErrorCount > 0), v.Delegate.SectionCountForListView(v));
                // press sends a left click at (x, y) in list coordinates. As used here, x=10 hits
                // the expand sign and x=35 the check box, while y=5 is the section header row and
                // y=30 the first item row under it.
                Action<int, int> press = (x, y) => On(v, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));

                // Section 0 (COM/ActiveX, 2 items): its sign expands it, then item and section check boxes.
                press(10, 5);
                Assert.True(v.IsExpanded(0));
                // Both items start checked; unticking the first item drops the active count from 2
                // to 1.
                press(35, 30);
                Assert.Equal(1, S.Analyzers[0].ActiveErrorCount);
                // With one of two items checked, the section box checks both (2); a second click
                // clears both (0).
                press(35, 5);
                Assert.Equal(2, S.Analyzers[0].ActiveErrorCount);
                press(35, 5);
                Assert.Equal(0, S.Analyzers[0].ActiveErrorCount);
                press(10, 5);
                Assert.False(v.IsExpanded(0));
                // The list fits: the wheel leaves it in place, and the sign is still under the point.
                On(v, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, -1200));
                press(10, 5);
                Assert.True(v.IsExpanded(0));

                // The repair button is this page's only PictureBox. For an unregistered copy it
                // asks about upgrading, and answering No keeps the findings page shown.
                PictureBox fix = p.Controls.OfType<PictureBox>().Single();
                Assert.Contains("Would you like to upgrade now?", Answer(DialogResult.No, () => Click(fix)));
                Assert.Same(p, Shown(f));
                // Answering Yes switches to the serial page and opens the registration URL, which
                // reaches the log asynchronously; hence the Until.
                Answer(DialogResult.Yes, () => Click(fix));
                Assert.IsType<SerialPage>(Page(f));
                Until(() => File.ReadAllText(log).Contains(url));
            });
            // Sets fix_after_serial_input to false after the Yes path, so the next test starts
            // with it off.
            Store.SetOption("fix_after_serial_input", false);
        }

        // After a fix, 101 firewall rules for missing programs bring the next scan from GOOD (up to 100 items) to MODERATE.
        [Fact]
        public void AScanAgainFromTheFindingsRatesTheHealthByItsOwnCount()
        {
            Window(f =>
            {
                Click(Scan(f).Controls["btnNext"]);
                Assert.Contains("GOOD", Texts(Shown(f)));
                // go_fining starts repairing directly, and the results grid gcResults appears once
                // it has finished.
                MessageDispatcher.SendMessage("go_fining", null);
                Until(() => Shown(f).Controls["gcResults"] != null);
                // Adds 101 firewall rule values whose App path is EngineTests.Gone plus an index.
                // That is one more than the 100 items that still rate GOOD.
                for (int i = 0; i < 101; i++) Registry.SetValue(EngineTests.Fw, "{srmany" + i + "}", "v2.10|App=" + EngineTests.Gone + i + "|");
                // scan shows the select page again, where Scan clicks Start Scan.
                MessageDispatcher.SendMessage("scan", null);
                Click(Scan(f).Controls["btnNext"]);
                Assert.Contains("MODERATE", Texts(Shown(f)));
            });
            // Removes only the srmany values, so later scans of the firewall category see the
            // planted data alone.
            using (RegistryKey k = RegistryUtil.GetWritableKey(EngineTests.Fw))
                foreach (string v in k.GetValueNames().Where(v => v.StartsWith("{srmany"))) k.DeleteValue(v);
        }

        [Fact]
        public void NothingFoundShowsNoItemsWhoseNextGoesToTheResultsAndAScanCanRunAgain()
        {
            Window(f =>
            {
                PCheckBox[] boxes = Shown(f).Controls.OfType<PCheckBox>().ToArray();
                // Unticks every box except index 2, so only that category runs; with the planted
                // data it finds nothing.
                foreach (PCheckBox b in boxes.Where((b, i) => i != 2)) Click(b);
                Click(Scan(f).Controls["btnNext"]);
                Panel p = Shown(f);
                Assert.Contains("No Items!", Texts(p));
                // On the empty findings page, the single button goes straight to the results grid.
                Click(p.Controls.OfType<PictureBox>().Single());
                Assert.NotNull(Shown(f).Controls["gcResults"]);

                MessageDispatcher.SendMessage("scan", null);
                // scan returns to the page that owns the check boxes, and a second scan of the
                // same single category totals 0.
                Assert.Same(boxes[0].Parent, Shown(f));
                Assert.Equal("0", Scan(f).Controls["lblTotalErrors"].Text);
            });
        }

        // Fixing runs only for a registered copy: this starts behind that check, as "go_fining" does.
        [Fact]
        public void FixRepairsAfterTheRestorePointDialogAndShowsTheResults()
        {
            // With create_rollback on, a restore-point message appears before repairing starts and
            // has to be dismissed.
            SettingsManager.setBoolOption("create_rollback", true);
            Window(f =>
            {
                Click(Scan(f).Controls["btnNext"]);
                Assert.Contains("Creating system restore point...", Answer(DialogResult.OK, () => MessageDispatcher.SendMessage("go_fining", null)));
                Until(() => Shown(f).Controls["gcResults"] != null);
                // The default value under EngineTests.Com is gone once the repair has run.
                Assert.Null(Registry.GetValue(EngineTests.Com, "", null));
                // The first results row holds the first category's name followed by three counts,
                // here 2, 2 and 0.
                Assert.Equal(new object[] { S.Analyzers[0].Name, "2", "2", "0" }, Rows(Shown(f).Controls["gcResults"])[0].ItemArray);
            });
            SettingsManager.setBoolOption("create_rollback", false);
        }

        [Fact]
        public void ResultsKeepFoundFixedAndIgnoredPerCategoryAcrossRuns()
        {
            // The first window scans and closes, which stores its counts. The second window, with
            // plant=false, only shows them.
            Window(f => Scan(f));
            int[] found = S.Analyzers.Select(a => a.ErrorCount).ToArray();
            Window(f =>
            {
                MessageDispatcher.SendMessage("result", null);
                Panel p = Shown(f);
                // After a scan with no repair, each row reads n, 0, n for that category's n found.
                // The Totals labels sum the same columns.
                Assert.Equal(found.Select(n => n + " 0 " + n), Rows(p.Controls["gcResults"]).Cast<DataRow>().Select(r => r[1] + " " + r[2] + " " + r[3]));
                Assert.Equal(new[] { "Totals:", found.Sum() + "", "0", found.Sum() + "" }, Texts(p));
            }, false);
        }

        [Fact]
        public void IgnoreListAddsAndRemovesKeywordsAndEntries()
        {
            string name = S.Analyzers[7].Name;
            // Starts from an empty ignore list and no keywords, then adds two entries for category
            // 7 before the window reads them.
            RegistryUtil.DeleteKey(@"HKLM\SOFTWARE\SyriRel\Ignore");
            Registry.SetValue(LM, "keywords", new string[0]);
            Ignores.add(@"HKEY_LOCAL_MACHINE\SOFTWARE\SRTest\a", name);
            Ignores.add(@"HKEY_LOCAL_MACHINE\SOFTWARE\SRTest\b", name);
            Window(f =>
            {
                MessageDispatcher.SendMessage("ignore", null);
                TabControl tabs = (TabControl)Shown(f).Controls["tbControl"];
                Control keywords = tabs.TabPages[0].Controls["gcKeywords"], entries = tabs.TabPages[1].Controls["gcIgnores"];
                // buttons holds the keyword tab's add (0) and remove (1) buttons, then the entries
                // tab's two buttons. Index 3 removes the selected entry and index 2 clears what is
                // left.
                PictureBox[] buttons = tabs.TabPages[0].Controls.OfType<PictureBox>().Concat(tabs.TabPages[1].Controls.OfType<PictureBox>()).ToArray();

                // Add with an empty text box shows an error and adds no row.
                Assert.Contains("Keyword can not be empty", Answer(DialogResult.OK, () => Click(buttons[0])));
                Assert.Equal(0, Rows(keywords).Count);
                // fill types into the dialog's text box before the dialog is answered OK.
                Answer(DialogResult.OK, () => Click(buttons[0]), fill: m => m.Controls.OfType<TextBox>().Single().Text = "srkeyword");
                Assert.Equal("srkeyword", Rows(keywords)[0][0]);
                ((GridControl)keywords).GetDataGrid().Rows[0].Selected = true;
                Click(buttons[1]);
                Assert.Equal(0, Rows(keywords).Count);
                // Removal is written through: Ignores.get_keywords reads the stored list, not the
                // grid.
                Assert.Empty(Ignores.get_keywords());

                tabs.SelectedIndex = 1;
                Assert.Equal(new[] { name, name }, Rows(entries).Cast<DataRow>().Select(r => (string)r[0]));
                // Keeps row 1's second column so the test can show that the surviving row is the
                // other entry.
                object gone = Rows(entries)[1][1];
                ((GridControl)entries).GetDataGrid().Rows[1].Selected = true;
                Click(buttons[3]);
                Assert.NotEqual(gone, Assert.Single(Rows(entries).Cast<DataRow>())[1]);
                Click(buttons[2]);
                Assert.Equal(0, Rows(entries).Count);
                // Leaving and reopening the page makes it rebuild from the now-empty store, and
                // with no entries it shows the label instead of the grid.
                MessageDispatcher.SendMessage("result", null);
                MessageDispatcher.SendMessage("ignore", null);
                Label none = tabs.TabPages[1].Controls.OfType<Label>().Single();
                Assert.True(none.Visible && !entries.Visible);
                Assert.Equal("To select ignore items, you must first run the Registry Scan.", none.Text);
            }, false);
        }

        // Rebooting is Windows' own: the reboot question is answered No.
        [Fact]
        public void DefragIsScheduledAtBootThenCancelledAndItsResultShown()
        {
            // BootExecute starts with only the autocheck line. Scheduling must append RSDefrag
            // after it, and cancelling must restore the array exactly.
            string[] boot = { "autocheck autochk *" };
            string copy = Environment.SystemDirectory + @"\RSDefrag.exe";
            Registry.SetValue(SM + "Session Manager", "BootExecute", boot);
            // An empty RSDefrag.exe in Store.Path is enough, because scheduling copies it into the
            // system directory.
            File.WriteAllText(Store.Path + "RSDefrag.exe", "");
            Window(f =>
            {
                MessageDispatcher.SendMessage("defrag", null);
                Panel p = Shown(f);
                // Before any defrag run, the page reports Fragmented and Never.
                Assert.Equal(new[] { "Fragmented", "Never" }, Texts(p));
                // The last PictureBox schedules the defrag, and the reboot question is answered
                // No.
                Assert.Contains("Do you want to reboot now?", Answer(DialogResult.No, () => Click(p.Controls.OfType<PictureBox>().Last())));
                Assert.Equal(boot.Concat(new[] { "RSDefrag" }), (string[])Registry.GetValue(SM + "Session Manager", "BootExecute", null));
                Assert.Equal(8, Registry.GetValue(SM + "RSDefrag", "ErrorCode", null));
                Assert.True(File.Exists(copy));
                File.Delete(copy);
                // Once a defrag is scheduled the page has three buttons, and the last one now
                // cancels.
                Assert.Equal(3, p.Controls.OfType<PictureBox>().Count());

                Click(p.Controls.OfType<PictureBox>().Last());
                // Cancelling removes RSDefrag from BootExecute and takes away the extra button.
                Assert.Equal(boot, (string[])Registry.GetValue(SM + "Session Manager", "BootExecute", null));
                Assert.Equal(2, p.Controls.OfType<PictureBox>().Count());

                // The boot-time program reports back through ErrorCode, read at the next start.
                Registry.SetValue(SM + "RSDefrag", "ErrorCode", 0);
                // StartupCheck reads ErrorCode 0. Reopening the page then shows Healthy with
                // today's date in MMM dd, yyyy form.
                DefragManager.StartupCheck();
                MessageDispatcher.SendMessage("defrag", null);
                Assert.Equal(new[] { "Healthy", DateTime.Now.ToString("MMM dd, yyyy") }, Texts(p));
            }, false);
        }

        [Fact]
        public void SilentScanStartsWhenTheWindowOpens()
        {
            // SilentScan makes the window start a scan on its own. The finally block resets it
            // even when an assertion fails, because Store is shared.
            Store.SilentScan = true;
            try
            {
                Window(f =>
                {
                    // lbCurrent exists only on the scanning page, so both conditions together mean
                    // the silent scan has started and finished.
                    Until(() => !Store.Processing && Shown(f).Controls["lbCurrent"] != null);
                    Assert.StartsWith("Your registry scan has been completed", Shown(f).Controls["lbCurrent"].Text);
                    Assert.Equal(S.TotalErrors.ToString(), Shown(f).Controls["lblTotalErrors"].Text);
                });
            }
            finally
            {
                Store.SilentScan = false;
            }
        }
    }
}
