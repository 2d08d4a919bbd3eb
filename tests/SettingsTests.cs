/*
 * Drives the Settings tab's items (general options, schedule, ticket submission and update checks)
 * in a MainForm on its own thread. An HttpListener at EngineTests.Site serves a per-test update
 * feed and zip package and keeps posted bodies. The updater tests install SyriRelUpdater.exe and
 * its helper into Store.Path and run them either as processes or through UpdateForm. Dialogs are
 * answered through MainWindowTests.Answer, and waits on other processes pump through
 * MainWindowTests.Pump.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using SyriRel.Controls;
using SyriRel.DataStore;
using SyriRel.Logger;
using SyriRel.RegistryUtility;
using SyriRel.Settings;
using Xunit;

namespace SyriRel.Tests
{
    // The Settings tab as the window drives it, against a server of the test's own at update_url and report_url.
    public class SettingsTests
    {
        const string LM = @"HKEY_LOCAL_MACHINE\SOFTWARE\SyriRel";
        /// <summary>
        /// Bin is the test assembly's folder, the source of the updater programs and libraries that
        /// Copy installs.
        /// </summary>
        static readonly string Site = EngineTests.Site, Bin = Path.GetDirectoryName(typeof(SettingsTests).Assembly.Location);

        static SettingsTests()
        {
            // Path (Store.Path) is EngineTests' folder; the logs go there too.
            EngineTests.Setup();
            RegistryUtil.CreateKey(@"HKLM\SOFTWARE\SyriRel\Dashboard");
            // Update entries are matched against the application's own assembly version rather
            // than the test assembly's.
            VersionChecker.RootVersion = typeof(MainForm).Assembly.GetName().Version;
            // Mono writes the registry files a few seconds late: the updater processes read Path.
            Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SyriRel").Flush();
        }

        /// <summary>
        /// Answers GET with files[path] and keeps the body of each POST, until disposed.
        /// </summary>
        static HttpListener Serve(Dictionary<string, byte[]> files, List<byte[]> posts = null)
        {
            HttpListener server = new HttpListener();
            server.Prefixes.Add(Site + "/");
            server.Start();
            new Thread(() =>
            {
                try
                {
                    for (;;)
                    {
                        // GetContext blocks until one request arrives, and each body is read
                        // completely before the answer is sent. Disposing the listener makes
                        // GetContext throw, which ends the loop.
                        HttpListenerContext c = server.GetContext();
                        MemoryStream body = new MemoryStream();
                        c.Request.InputStream.CopyTo(body);
                        if (posts != null) posts.Add(body.ToArray());
                        // With files null every request gets an empty body. Otherwise an unknown
                        // path throws KeyNotFoundException, which also ends the thread.
                        byte[] answer = files != null ? files[c.Request.Url.AbsolutePath] : new byte[0];
                        // Turning KeepAlive off closes each connection, so repeated checks never
                        // wait on a connection left open.
                        c.Response.KeepAlive = false;
                        c.Response.ContentLength64 = answer.Length;
                        c.Response.OutputStream.Write(answer, 0, answer.Length);
                        c.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return server;
        }

        static Dictionary<string, byte[]> Feed(string elements, params string[] package)
        {
            string d = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(d);
            // Each package file holds its own name as text, which later assertions compare
            // against.
            foreach (string name in package) File.WriteAllText(Path.Combine(d, name), name);
            // Zips the folder's files without subfolders into d.zip, which is served as /p.zip
            // beside /update.xml.
            new FastZip().CreateZip(d + ".zip", d, false, "");
            return new Dictionary<string, byte[]> { { "/update.xml", Encoding.UTF8.GetBytes("<feed>" + elements + "</feed>") }, { "/p.zip", File.ReadAllBytes(d + ".zip") } };
        }

        /// <summary>
        /// Runs start and pumps until done(texts), answering each modal dialog with answer and its
        /// "show again" box with showAgain, whatever thread shows it; returns the dialogs' texts.
        /// </summary>
        static string Dialogs(Action start, Func<string, bool> done, DialogResult answer = DialogResult.Yes, bool showAgain = false)
        {
            return MainWindowTests.Answer(answer, start, done, f =>
            {
                // Sets each CheckBox on the dialog, the show-again box, before the dialog is
                // answered.
                foreach (CheckBox box in f.Controls.OfType<CheckBox>()) box.Checked = showAgain;
            });
        }

        /// <summary>
        /// Clicks Check for Updates and answers the message VersionChecker shows on a thread of its
        /// own. The window's thread handles no messages meanwhile: two threads drawing at once can
        /// deadlock Mono's drawing library.
        /// </summary>
        static string Check(Control button)
        {
            // events: false keeps the window thread from pumping, and any nonempty text ends the
            // wait.
            return MainWindowTests.Answer(DialogResult.OK, () => MainWindowTests.Click(button), s => s != "", events: false);
        }

        /// <summary>
        /// Opens the Settings tab's item-th left item and returns the control of the shown panel
        /// whose text or tag is name.
        /// </summary>
        static Control Open(MainForm form, int item, string name)
        {
            form.Controls.OfType<MenuPanel>().Single().SelectTabProgrammatically("settings_tab");
            // item indexes the left panel's HoverTextButtons: these tests use 0 for general
            // options, 1 for schedule, 2 for the ticket and 3 for updates.
            MainWindowTests.Click(form.Controls.OfType<LeftPanel>().Single().Controls.OfType<HoverTextButton>().ElementAt(item));
            Control panel = MainWindowTests.Page(form).Controls.Cast<Control>().Single(p => p.Visible);
            // Matches a control by Text, or by Tag for picture-box options such as auto_update.
            return panel.Controls.Cast<Control>().Single(c => c.Text == name || name.Equals(c.Tag));
        }

        /// <summary>
        /// Installs SyriRelUpdater.exe, its helper and the libraries in Store.Path.
        /// </summary>
        static void Copy()
        {
            // Overwrites any earlier copies, so each test runs the current build.
            foreach (string f in Directory.GetFiles(Bin, "*.dll").Concat(new[] { Bin + "/SyriRelUpdater.exe", Bin + "/SyriRelUpdaterHelper.exe" }))
                File.Copy(f, Store.Path + Path.GetFileName(f), true);
        }

        static MainForm Window()
        {
            MainForm form = new MainForm();
            form.Show();
            return form;
        }

        [Fact]
        public void GeneralOptionClickFlipsTheStoredOption()
        {
            MainWindowTests.OnOwnThread(() =>
            {
                // Setting true first means two clicks must read false and then true, whatever an
                // earlier test left.
                SettingsManager.setBoolOption("auto_update", true);
                MainForm form = Window();
                PictureBox box = (PictureBox)Open(form, 0, "auto_update");

                MainWindowTests.Click(box);
                Assert.False(SettingsManager.getBoolOption("auto_update"));
                MainWindowTests.Click(box);
                Assert.True(SettingsManager.getBoolOption("auto_update"));
                form.Close();
            });
        }

        [Fact]
        public void ManageScheduleKeepsTheScheduleShowsItAgainAndRemovesIt()
        {
            MainWindowTests.OnOwnThread(() =>
            {
                RegistryUtil.DeleteKey(@"HKLM\SOFTWARE\SyriRel\Tasks");
                MainForm form = Window();
                Control button = Open(form, 1, "Manage Schedule");
                string shown = "";
                // The first pass picks frequency 2 with day index 3, and the second picks 0. shown
                // records what the dialog displayed on opening each time: Never first, then the
                // saved Weekly Wednesday.
                foreach (int frequency in new[] { 2, 0 })
                {
                    System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
                    timer.Tick += delegate
                    {
                        // The schedule dialog is modal and Click blocks until it closes, so the
                        // timer fills the dialog in and accepts it from inside the modal loop.
                        Form w = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
                        if (w == null) return;
                        ComboBox[] boxes = w.Controls.OfType<ComboBox>().ToArray();
                        shown += boxes[0].Text + " " + boxes[1].Text + ";";
                        boxes[0].SelectedIndex = frequency;
                        if (frequency == 2) boxes[1].SelectedIndex = 3;
                        ((Button)w.AcceptButton).PerformClick();
                    };
                    timer.Start();
                    MainWindowTests.Click(button);
                    timer.Stop();
                    if (frequency == 2)
                        Assert.Equal(new object[] { "WeeklyTrigger", 3, "-scan" }, new[] { "Trigger", "Day", "Parameters" }.Select(v => Registry.GetValue(LM + @"\Tasks\SyriRel scan", v, null)));
                }
                Assert.Equal("Never ;Weekly Wednesday;", shown);
                // Frequency 0 removes the task key altogether.
                Assert.Null(RegistryUtil.GetKey(@"HKLM\SOFTWARE\SyriRel\Tasks\SyriRel scan"));
                form.Close();
            });
        }

        [Fact]
        public void SubmitTicketLogsAFailureWhenTheServerIsDownAndPostsTheZippedLogsThatALaterStartKeeps()
        {
            MainWindowTests.OnOwnThread(() =>
            {
                // Logs go to the run's folder that the last start named.
                LogManager.Init("t");
                // path is LogManager's private folder, and remote.log lands in the t subfolder
                // that Init named.
                string remote = typeof(LogManager).GetField("path", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null) + @"t\remote.log";
                File.Delete(remote);
                MainForm form = Window();
                Control button = Open(form, 2, "Submit Ticket");
                MainWindowTests.Click(button);
                // No server is running, so the submission logs ConnectFailure and leaves no
                // report.zip behind.
                Assert.Contains("ConnectFailure", File.ReadAllText(remote));
                Assert.False(File.Exists(Store.Path + "report.zip"));

                // A later start the same day keeps that run's folder.
                LogManager.Init("t");
                Assert.Contains("ConnectFailure", File.ReadAllText(remote));
                List<byte[]> posts = new List<byte[]>();
                // This time the server accepts the post, and disposing it stops the server after
                // the click has returned.
                using (Serve(null, posts))
                {
                    MainWindowTests.Click(button);
                }
                string post = Encoding.ASCII.GetString(Assert.Single(posts));
                // The multipart body carries report.zip, and its entry names include remote.log,
                // which still holds the earlier failure.
                Assert.Contains("name=\"file\"; filename=\"report.zip\"", post);
                Assert.Contains("remote.log", post);
                form.Close();
            });
        }

        [Fact]
        public void CheckForUpdatesSaysLatestAtEachCheckWithNoNewerUpdateAndNoUpdatesWhenTheServerIsDown()
        {
            MainWindowTests.OnOwnThread(() =>
            {
                MainForm form = Window();
                Control button = Open(form, 3, "Check for Updates");
                List<byte[]> requests = new List<byte[]>();
                using (Serve(Feed("<update from='0.1' to='0.9.9.9' registered='all' id='t-old' link='x' text='old' />"), requests))
                {
                    // Each check reads the feed afresh, past the two connections a host gets.
                    for (int i = 1; i <= 3; i++)
                    {
                        Assert.Equal("SyriRel Update: You have the latest version OK\n", Check(button));
                        // One new request per check shows that the feed is never cached.
                        Assert.Equal(i, requests.Count);
                    }
                }
                // With the server disposed, the check cannot connect and reports that no updates
                // are available.
                Assert.Contains("No updates available at the moment", Check(button));
                form.Close();
            });
        }

        [Fact]
        public void UpdateIsAskedAndYesStartsTheUpdaterThatInstallsThePackage()
        {
            MainWindowTests.OnOwnThread(() =>
            {
                // Clearing ShownMessages and turning prompt_update on makes sure the update
                // question is asked.
                RegistryUtil.DeleteKey(@"HKLM\SOFTWARE\SyriRel\ShownMessages");
                SettingsManager.setBoolOption("prompt_update", true);
                Copy();
                File.Delete(Store.Path + "t-new.txt");
                MainForm form = Window();
                Control button = Open(form, 3, "Check for Updates");
                using (Serve(Feed("<update from='1.0' to='1.0.0.0' registered='all' id='t-new' link='" + Site + "/p.zip' text='New version' />", "t-new.txt")))
                {
                    // Yes starts the updater, which downloads p.zip and puts t-new.txt into
                    // Store.Path; that file's arrival ends the wait.
                    string seen = Dialogs(() => MainWindowTests.Click(button), s => File.Exists(Store.Path + "t-new.txt"));
                    Assert.StartsWith("SyriRel Update: New version Yes No Show this message again", seen);
                }
                // The answer given with show-again unticked records the update id as shown.
                Assert.Equal("1", Registry.GetValue(LM + @"\ShownMessages", "t-new", null));
                form.Close();
            });
        }

        [Fact]
        public void StartupInfoIsShownOnceUnlessShowAgainIsTicked()
        {
            MainWindowTests.OnOwnThread(() =>
            {
                RegistryUtil.DeleteKey(@"HKLM\SOFTWARE\SyriRel\ShownMessages");
                MainForm form = Window();
                // Two info entries, one with id t-info and one without. The id-less entry says
                // Always and ends each wait.
                string once = "<info from='0.1' to='9.0' registered='all' id='t-info' link='' text='Once' />";
                using (Serve(Feed(once + once.Replace("id='t-info' ", "").Replace("Once", "Always"))))
                {
                    Func<string, bool> always = s => s.Contains("Always");
                    // With show-again ticked Once stays, unticked it is shown once more and
                    // recorded, and on the third check only Always, having no id, appears.
                    Assert.Contains("Once", Dialogs(() => VersionChecker.check(true), always, DialogResult.No, true));
                    Assert.Contains("Once", Dialogs(() => VersionChecker.check(true), always, DialogResult.No));
                    Assert.DoesNotContain("Once", Dialogs(() => VersionChecker.check(true), always, DialogResult.No));
                }
                form.Close();
            });
        }

        [Fact]
        public void UpdaterInstallsThePackageAndItsHelperThenReplacesTheUpdater()
        {
            Copy();
            using (Serve(Feed("", "t-readme.txt", "SyriRelUpdater.exe")))
            {
                // The updater takes the package URL as its argument and must exit within 20
                // seconds.
                Assert.True(Process.Start(Store.Path + "/SyriRelUpdater.exe", Site + "/p.zip").WaitForExit(20000));
            }
            // Package files other than the updater are placed in Store.Path directly.
            Assert.Equal("t-readme.txt", File.ReadAllText(Store.Path + "t-readme.txt"));
            // The helper deletes the old file before it moves the new one in: missing means not yet.
            MainWindowTests.Pump(() =>
            {
                try { return File.ReadAllText(Store.Path + "SyriRelUpdater.exe") == "SyriRelUpdater.exe"; }
                catch (FileNotFoundException) { return false; }
            });
            // The copy staged under updater is gone once the helper has moved it into place.
            Assert.False(File.Exists(Store.Path + @"updater\SyriRelUpdater.exe"));
        }

        [Fact]
        public void FailedDownloadStopsNothingAndAFailedInstallStartsTheStoppedProgramsAgain()
        {
            // The script at installed touches started when it runs. installed is in Store.Path
            // with its trailing backslash trimmed.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), started = dir + "/started",
                installed = Store.Path.TrimEnd('\\') + "/RSStarter.exe";
            Directory.CreateDirectory(dir);
            File.Copy("/bin/sleep", dir + "/RSStarter");
            // The installed RSStarter.exe tells when it is started.
            File.WriteAllText(installed, "#!/bin/sh\ntouch " + started + "\n");
            Process.Start("chmod", "+x " + installed).WaitForExit();
            // A running RSStarter process, which the update stops before installing.
            Process running = Process.Start(new ProcessStartInfo(dir + "/RSStarter", "60") { UseShellExecute = false });
            try
            {
                MainWindowTests.OnOwnThread(() =>
                {
                    // Mono posts every window's completions to the thread of the process's first window, which has
                    // ended: the download's completion runs on a pool thread instead.
                    WindowsFormsSynchronizationContext.AutoInstall = false;
                    SynchronizationContext.SetSynchronizationContext(null);
                    // A package that isn't there, then one that is no zip and fails after the programs were stopped.
                    File.WriteAllText(dir + "/p.zip", "no zip");
                    Action<string> update = name => MainWindowTests.Answer(DialogResult.OK, () => new SyriRelUpdater.UpdateForm(new[] { new Uri(dir + name).AbsoluteUri }).Show(), s => s.Contains("Autoupdate error"));
                    // A missing package fails at download, before any program is stopped, so the
                    // sleep keeps running.
                    update("/none.zip");
                    Assert.False(running.HasExited);
                    // A file that is not a zip fails during install, after RSStarter was stopped.
                    // The installed RSStarter.exe is then started again and touches started.
                    update("/p.zip");
                    Assert.True(running.HasExited);
                    MainWindowTests.Pump(() => File.Exists(started));
                });
            }
            finally
            {
                // Restores the global setting and removes leftovers so later tests are unaffected.
                WindowsFormsSynchronizationContext.AutoInstall = true;
                if (!running.HasExited) running.Kill();
                File.Delete(installed);
            }
        }
    }
}
