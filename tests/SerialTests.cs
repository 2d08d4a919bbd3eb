/*
 * Covers start-up and registration. Start runs the application's non-public Program.Main on its
 * own thread while a WinForms timer drives the first visible MainForm once and answers every
 * question shown. Run launches the helper programs under mono with a throwaway file registry named
 * by MONO_REGISTRY_PATH. Browser launches are written to the temp file named by
 * SYRIREL_BROWSER_LOG, which Opened polls. Scans and End find and kill scan processes through
 * /proc, so these tests need Linux and Mono.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using SyriRel.Controls.Pages;
using SyriRel.DataStore;
using Xunit;

namespace SyriRel.Tests
{
    // Serial entry and the start's chores through Program.Main, the register buttons, and the
    // helper programs RSRegister, RSAgent and RSListener run from bin/ as processes.
    public class SerialTests
    {
        /// <summary>
        /// Stored is a serial written before start that must disappear without a message. Url is
        /// the registration page expected in the browser log.
        /// </summary>
        const string LM = @"HKEY_LOCAL_MACHINE\SOFTWARE\SyriRel", Dash = LM + @"\Dashboard", Url = "http://127.0.0.1:8765/register",
            Stored = "ABCDE-11111-XYZAB";
        /// <summary>
        /// Bin is the bin folder two levels above the test assembly, which holds SyriRel.exe and
        /// the helper programs.
        /// </summary>
        static readonly string Bin = Path.GetFullPath(Path.GetDirectoryName(typeof(SerialTests).Assembly.Location) + "/../../bin"),
            Browser = Path.GetTempFileName();

        static SerialTests()
        {
            EngineTests.Setup();
            // Set once per class, so every launch from this process writes to the same Browser
            // file.
            Environment.SetEnvironmentVariable("SYRIREL_BROWSER_LOG", Browser);
        }

        /// <summary>
        /// Runs SyriRel.exe's Main; each tick runs drive once on the main window and closes it, and
        /// answers the open questions with answer. Returns the questions' texts.
        /// </summary>
        static string Start(DialogResult answer, Action<MainForm> drive = null)
        {
            MainWindowTests.Answerer answerer = new MainWindowTests.Answerer(answer);
            // driven and error are set on the window's thread and read only after OnOwnThread has
            // returned.
            bool driven = false;
            Exception error = null;
            // The last run's single-instance mutex goes with its collection.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // Main runs its own message loop and returns when its window closes, so the timer
            // started beforehand keeps firing inside that loop.
            MainWindowTests.OnOwnThread(() =>
            {
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += delegate
                {
                    // Earlier ticks may find only a dialog shown at start, which answerer handles;
                    // the window is driven when it first becomes visible.
                    MainForm main = Application.OpenForms.OfType<MainForm>().FirstOrDefault(f => f.Visible);
                    if (main != null && !driven)
                    {
                        driven = true;
                        // Outside the tick, which doesn't come again while it runs.
                        main.BeginInvoke((Action)delegate
                        {
                            try { drive?.Invoke(main); }
                            catch (Exception e) { error = e; }
                            main.Close();
                        });
                    }
                    // Answers any open question on every tick, before and after the window is
                    // driven.
                    answerer.Tick();
                };
                timer.Start();
                // Main is non-public, so it is called through reflection with an empty argument
                // array.
                typeof(MainForm).Assembly.GetType("SyriRel.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { new string[0] });
                timer.Stop();
            });
            // Rethrows a failure from drive on the test thread, keeping its original stack.
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
            string seen = answerer.Done();
            // seen, the text of every answered question, becomes the failure message if the window
            // never appeared.
            Assert.True(driven, seen);
            return seen;
        }

        static string Temp()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        static string Opened()
        {
            // Polls up to 100 times at 50 ms (about five seconds) for the launch to write the log.
            // Callers empty the file first so that only the new URL is read.
            for (int i = 0; i < 100 && new FileInfo(Browser).Length == 0; i++) Thread.Sleep(50);
            return File.ReadAllText(Browser).Trim();
        }

        /// <summary>
        /// A registry for a helper program: HKLM\SOFTWARE\SyriRel holding values (Mono's
        /// values.xml) and an empty Dashboard key.
        /// </summary>
        static string Reg(string values)
        {
            // Mono keeps each registry key as a folder whose values live in values.xml, with key
            // names in lower case.
            string reg = Temp(), key = reg + "/LocalMachine/software/syrirel";
            Directory.CreateDirectory(key + "/dashboard");
            File.WriteAllText(key + "/values.xml", "<values>" + values + "</values>");
            return reg;
        }

        /// <summary>
        /// Starts bin/exe under mono with the registry reg; noWrite: as a user who can't write what
        /// the file modes forbid (for root: without CAP_DAC_OVERRIDE).
        /// </summary>
        static Process Run(string reg, string exe, bool noWrite = false)
        {
            // setpriv drops CAP_DAC_OVERRIDE only for root, which could otherwise write through
            // read-only file modes. Other users are already bound by the modes and just run mono.
            bool drop = noWrite && Environment.UserName == "root";
            ProcessStartInfo psi = new ProcessStartInfo(drop ? "setpriv" : "mono", (drop ? "--bounding-set -dac_override mono " : "") + Bin + "/" + exe) { UseShellExecute = false };
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = reg;
            return Process.Start(psi);
        }

        // The processes running bin/SyriRel.exe -scan, found by their command lines.
        static int[] Scans()
        {
            return Directory.GetDirectories("/proc").Where(d =>
            {
                // cmdline separates arguments with NUL, so the NULs become spaces before matching.
                // Processes that end during the walk throw and are skipped.
                try { return File.ReadAllText(d + "/cmdline").Replace('\0', ' ').Contains(Bin + "/SyriRel.exe -scan"); }
                catch (Exception) { return false; }
            }).Select(d => int.Parse(Path.GetFileName(d))).ToArray();
        }

        // Ends the process unless it has ended meanwhile.
        static void End(int id)
        {
            try { Process.GetProcessById(id).Kill(); }
            catch (Exception) { }
        }

        [Fact]
        public void StartsWithoutTheProgramKey()
        {
            // reg starts as an empty folder, so SyriRel starts with no SyriRel key at all.
            string reg = Temp(), values = reg + "/LocalMachine/software/syrirel/values.xml";
            using (Process p = Run(reg, "SyriRel.exe"))
            {
                // The start's settings are written only once the start-menu chore has passed.
                try { MainWindowTests.Pump(() => File.Exists(values) && File.ReadAllText(values).Contains("started_before"), false); }
                finally { p.Kill(); }
            }
        }

        [Fact]
        public void StoredKeyIsRefusedSilentlyAtStartAndAnEnteredSerialWithAMessage()
        {
            // finished_ok=1 keeps the fault-report question away, so any message seen comes from
            // the serial check.
            Registry.SetValue(LM, "finished_ok", 1);
            Registry.SetValue(Dash, "LicenseKey", Stored);
            Registry.SetValue(Dash, "Upgraded", 1);
            string seen = Start(DialogResult.OK, form =>
            {
                Assert.Null(Registry.GetValue(Dash, "LicenseKey", null));
                Assert.Equal(0, Registry.GetValue(Dash, "Upgraded", null));
                // Writes the key back so that the serial page's own check is what removes it
                // again.
                Registry.SetValue(Dash, "LicenseKey", Stored);
                MessageDispatcher.SendMessage("enter_serial_tab", null);
                Control[] q = new[] { "q1", "q2", "q3" }.Select(n => MainWindowTests.Page(form).Controls.Find(n, true).Single()).ToArray();
                // Fifteen characters typed into the first box are spread five per box.
                q[0].Text = "ABCDE12345XYZAB";
                Assert.Equal(new[] { "ABCDE", "12345", "XYZAB" }, q.Select(c => c.Text));
                // A paste replaces the selected characters.
                Clipboard.SetText("ZA");
                ((TextBox)q[2]).Select(2, 2);
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(q[2], new object[] { new KeyEventArgs(Keys.Control | Keys.V) });
                Assert.Equal("XYZAB", q[2].Text);
                // Return submits ABCDE-12345-XYZAB, and the refusal message names that serial.
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(q[2], new object[] { new KeyEventArgs(Keys.Return) });
            });
            Assert.Contains("Serial Key ABCDE-12345-XYZAB is not valid.", seen);
            // The refusal at start showed nothing, so the stored serial appears in no question.
            Assert.DoesNotContain(Stored, seen);
            Assert.Null(Registry.GetValue(Dash, "LicenseKey", null));
            Assert.False(Store.GetOption("registered_copy"));
        }

        [Fact]
        public void RegisterButtonsOpenTheRegistrationPageAndSwitchToTheSerialPage()
        {
            // With registered_copy off, each tab shows a btnReg. The log is emptied before each
            // click so that Opened reads that click's URL.
            Store.SetOption("registered_copy", false);
            Registry.SetValue(LM, "RegistrationURL", Url);
            MainWindowTests.OnOwnThread(() =>
            {
                MainForm form = new MainForm();
                form.Show();
                foreach (string tab in new[] { "backup_tab", "startup_tab", "settings_tab" })
                {
                    form.Controls.OfType<MenuPanel>().Single().SelectTabProgrammatically(tab);
                    File.WriteAllText(Browser, "");
                    MainWindowTests.Click(MainWindowTests.Page(form).Controls.Find("btnReg", true).First());
                    Assert.IsType<SerialPage>(MainWindowTests.Page(form));
                    Assert.Equal(Url, Opened());
                }
                form.Close();
            });
        }

        [Fact]
        public void StartMenuUrlsAreKeptWhereMissingAndTheShortcutsBecomeLinks()
        {
            string dir = Temp();
            // Two Internet shortcut files are written. SupportURL is deleted, so the start must
            // take it from the help shortcut, while the RegistrationURL already set must stay as
            // it is.
            File.WriteAllLines(dir + "/Upgrade SyriRel.url", new[] { "[InternetShortcut]", "URL=http://x/upgrade" });
            File.WriteAllLines(dir + "/Help and Support.url", new[] { "[InternetShortcut]", "URL=http://x/help" });
            Registry.SetValue(LM, "UpgradeShortcut", dir + "/Upgrade SyriRel.url");
            Registry.SetValue(LM, "RegistrationURL", Url);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\SyriRel")) key.DeleteValue("SupportURL", false);
            Start(DialogResult.OK);
            Assert.Equal(Url, Registry.GetValue(LM, "RegistrationURL", null));
            Assert.Equal("http://x/help", Registry.GetValue(LM, "SupportURL", null));
            // Both .url files are replaced by .lnk files with the same names, pointing at
            // RSRegister.exe and RSHelp.exe.
            Assert.Equal(new[] { "Help and Support.lnk", "Upgrade SyriRel.lnk" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Contains(@"\RSRegister.exe", File.ReadAllText(dir + "/Upgrade SyriRel.lnk"));
            Assert.Contains(@"\RSHelp.exe", File.ReadAllText(dir + "/Help and Support.lnk"));
        }

        [Fact]
        public void AnUncleanLastRunOffersAFaultReportThatYesSends()
        {
            // The server at EngineTests.Site accepts one request and returns its body; the report
            // upload is expected there.
            HttpListener server = new HttpListener();
            server.Prefixes.Add(EngineTests.Site + "/");
            server.Start();
            var report = server.GetContextAsync().ContinueWith(t =>
            {
                string body = new StreamReader(t.Result.Request.InputStream).ReadToEnd();
                t.Result.Response.Close();
                return body;
            });
            // started_before set with finished_ok 0 marks the last run as unclean.
            Registry.SetValue(LM, "started_before", 1);
            Registry.SetValue(LM, "finished_ok", 0);
            try
            {
                Assert.Contains("would you like to send an error report?", Start(DialogResult.Yes));
                Assert.True(report.Wait(10000));
                Assert.Contains("report.zip", report.Result);
                // The first run ended cleanly, so a second start asks nothing.
                Assert.Equal("", Start(DialogResult.Yes));
            }
            finally { server.Close(); }
        }

        [Fact]
        public void RSRegisterOpensTheRegistrationPageAndEnds()
        {
            File.WriteAllText(Browser, "");
            // RSRegister needs only RegistrationURL in its registry; it must open that page and
            // exit within 20 seconds.
            Assert.True(Run(Reg("<value name=\"RegistrationURL\" type=\"string\">" + Url + "</value>"), "RSRegister.exe").WaitForExit(20000));
            Assert.Equal(Url, Opened());
        }

        [Fact]
        public void RSAgentShowsItsWindowOnlyToAUserWhoCannotWriteTheSyriRelKey()
        {
            string locked = Reg("");
            // Removing write permission from the key's whole folder tree makes the key unwritable
            // for the noWrite run.
            Process.Start("chmod", "-R a-w " + locked + "/LocalMachine/software/syrirel").WaitForExit();
            Process hidden = Run(Reg(""), "RSAgent.exe"), shown = Run(locked, "RSAgent.exe", true);
            try
            {
                // The agent that can write its key exits. The other is still running after three
                // seconds, which the test takes as its window being open.
                Assert.True(hidden.WaitForExit(20000));
                Assert.False(shown.WaitForExit(3000));
            }
            finally { End(shown.Id); }
        }

        [Fact]
        public void RSListenerCreateKeyReturnsAKeyThatCanBeRead()
        {
            // Loads RSListener.exe as an assembly to call its RegistryUtil.CreateKey directly; the
            // returned key must read Path.
            Type util = Assembly.LoadFrom(Bin + "/RSListener.exe").GetType("RSListener.RegistryUtil");
            using (RegistryKey key = (RegistryKey)util.GetMethod("CreateKey").Invoke(null, new object[] { @"HKLM\SOFTWARE\SyriRel" }))
                Assert.NotNull(key.GetValue("Path"));
        }

        [Fact]
        public void RSListenerStartsASilentScanWhileRSStarterRunsAndSyriRelDoesNot()
        {
            // Copies of /bin/sleep named RSStarter and SyriRel run for 60 seconds, so lookups by
            // process name find both.
            string reg = Reg("<value name=\"Path\" type=\"string\">" + Bin + "</value>"), dir = Temp();
            Process[] native = new[] { "RSStarter", "SyriRel" }.Select(n =>
            {
                File.Copy("/bin/sleep", dir + "/" + n);
                return Process.Start(new ProcessStartInfo(dir + "/" + n, "60") { UseShellExecute = false });
            }).ToArray();
            Process first = Run(reg, "RSListener.exe"), second = null;
            try
            {
                // While SyriRel runs, the first listener must start no scan in four seconds.
                Thread.Sleep(4000);
                Assert.Empty(Scans());
                native[1].Kill();
                native[1].WaitForExit();
                // With only RSStarter left, a second listener must launch SyriRel.exe -scan within
                // about 20 seconds.
                second = Run(reg, "RSListener.exe");
                for (int i = 0; i < 200 && Scans().Length == 0; i++) Thread.Sleep(100);
                Assert.NotEmpty(Scans());
            }
            finally
            {
                // Kills the sleeps, both listeners and any scan started, whichever of them are
                // still running.
                foreach (int id in native.Concat(new[] { first, second }).Where(p => p != null).Select(p => p.Id).Concat(Scans())) End(id);
            }
        }
    }
}
