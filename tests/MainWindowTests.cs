using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using SyriRel.Controls;
using SyriRel.Controls.Dialogs;
using SyriRel.Controls.Pages;
using SyriRel.RegistryUtility;
using Xunit;

namespace SyriRel.Tests
{
    // The main window as Program starts it: the menu's tabs and the left items switch pages.
    public class MainWindowTests
    {
        static MainWindowTests()
        {
            EngineTests.Setup();
        }

        internal static string[] Captions(Control left)
        {
            return left.Controls.OfType<HoverTextButton>().Select(b => b.Caption).ToArray();
        }

        internal static Control Page(Form form)
        {
            return form.Controls.OfType<MainPanel>().Single().Controls.Cast<Control>().Single(c => c.Visible);
        }

        internal static void Click(Control control)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });
        }

        /// <summary>
        /// Answers modal dialogs (YNDialog and its kin, MessageBox; not SendingForm, which closes
        /// itself) on each dialog's own thread, whose message loop wakes only for what is posted to it.
        /// </summary>
        internal class Answerer
        {
            readonly DialogResult answer;
            readonly Action<Form> fill;
            readonly Dictionary<Form, DateTime> answered = new Dictionary<Form, DateTime>();
            string seen = "", stuck;

            internal Answerer(DialogResult answer, Action<Form> fill = null)
            {
                this.answer = answer;
                this.fill = fill;
            }

            // The texts of the dialogs answered so far.
            internal string Seen { get { lock (answered) return seen; } }

            // Whether every dialog answered so far has closed.
            internal bool Closed { get { lock (answered) return !answered.Keys.Any(f => f.Visible && !f.IsDisposed); } }

            /// <summary>
            /// Answers each dialog open now once: fill sets its boxes, then answer closes it. One still
            /// open 10 s later is disposed, and Done fails.
            /// </summary>
            internal void Tick()
            {
                lock (answered)
                    foreach (Form f in answered.Keys.Where(f => !f.Visible).ToArray()) answered.Remove(f);
                Form[] open;
                // The list changes when a form opens or closes on another thread: the next tick reads it again.
                try { open = Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && !(f is SendingForm)).ToArray(); }
                catch (InvalidOperationException) { return; }
                foreach (Form f in open)
                {
                    DateTime since;
                    bool late;
                    lock (answered)
                    {
                        late = answered.TryGetValue(f, out since);
                        if (late && DateTime.Now - since < TimeSpan.FromSeconds(10)) continue;
                        if (late) stuck = "A dialog did not close: " + f.Text;
                        answered[f] = DateTime.Now;
                    }
                    try
                    {
                        f.BeginInvoke(late ? (Action)f.Dispose : delegate
                        {
                            fill?.Invoke(f);
                            // Mono's MessageBox draws its text itself, from the field msgbox_text.
                            FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                            lock (answered) seen += f.Text + ": " + text?.GetValue(f) + string.Join(" ", f.Controls.Cast<Control>().Select(c => c.Text)) + "\n";
                            f.DialogResult = answer;
                        });
                    }
                    // A dialog that closed meanwhile has no window left to post to.
                    catch (InvalidOperationException) { }
                }
            }

            internal string Done()
            {
                Assert.True(stuck == null, stuck);
                return Seen;
            }
        }

        /// <summary>
        /// Runs action, then waits until done(texts) and the dialogs closed if done is given (handling
        /// this thread's messages meanwhile if events), answering each modal dialog it opens as
        /// Answerer does, from a timer thread; returns the texts those dialogs showed.
        /// </summary>
        internal static string Answer(DialogResult answer, Action action, Func<string, bool> done = null, Action<Form> fill = null, bool events = true)
        {
            Answerer answerer = new Answerer(answer, fill);
            using (new System.Threading.Timer(delegate { answerer.Tick(); }, null, 50, 50))
            {
                action();
                if (done != null) Pump(() => done(answerer.Seen) && answerer.Closed, events);
            }
            return answerer.Done();
        }

        // Waits until done, for at most 20 s, handling the window's messages meanwhile if events.
        internal static void Pump(Func<bool> done, bool events = true)
        {
            for (int i = 0; i < 400 && !done(); i++)
            {
                if (events) Application.DoEvents();
                Thread.Sleep(50);
            }
            Assert.True(done());
        }

        /// <summary>
        /// Runs test on an STA thread of its own: MainForm names its thread, which a thread allows
        /// once, so each window needs a thread of its own.
        /// </summary>
        internal static void OnOwnThread(Action test)
        {
            ExceptionDispatchInfo error = null;
            Thread t = new Thread(() =>
            {
                try { test(); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
            });
            t.SetApartmentState(ApartmentState.STA);
            // A test that hangs fails, and its thread doesn't keep the run from ending.
            t.IsBackground = true;
            t.Start();
            Assert.True(t.Join(TimeSpan.FromMinutes(2)), "The test did not end");
            if (error != null) error.Throw();
        }

        /// <summary>
        /// Opens a main window on a thread of its own and runs body on it.
        /// </summary>
        internal static void Window(Action<MainForm> body)
        {
            OnOwnThread(() =>
            {
                using (MainForm f = new MainForm())
                {
                    f.Show();
                    body(f);
                }
            });
        }

        [Fact]
        public void TabsAndLeftItemsSwitchPagesAndCloseEndsTheWindow()
        {
            RegistryUtil.CreateKey(@"HKLM\SOFTWARE\SyriRel\Dashboard");
            Window(form =>
            {
                LeftPanel left = form.Controls.OfType<LeftPanel>().Single();
                Assert.Equal(new System.Drawing.Size(750, 500), form.ClientSize);
                Assert.Equal(new[] { "Registry Scan", "Scan Results", "Ignore List", "Defrag Registry" }, Captions(left));
                Assert.IsType<ScanPage>(Page(form));

                MenuPanel menu = form.Controls.OfType<MenuPanel>().Single();
                menu.SelectTabProgrammatically("backup_tab");
                Assert.Equal(new[] { "Restore", "Remove" }, Captions(left));
                Assert.IsType<BackupPage>(Page(form));
                menu.SelectTabProgrammatically("startup_tab");
                Assert.IsType<StartupPage>(Page(form));
                menu.SelectTabProgrammatically("settings_tab");
                Assert.Equal("Version Updates", Captions(left)[3]);
                Assert.IsType<SettingsPage>(Page(form));

                MessageDispatcher.SendMessage("go_select_scan", null);
                Assert.IsType<ScanPage>(Page(form));
                Click(left.Controls.OfType<HoverTextButton>().Single(b => b.Caption == "Ignore List"));
                Assert.True(left.Controls.OfType<HoverTextButton>().Single(b => b.Caption == "Ignore List").Selected);

                Click(form.Controls.OfType<TopPanel>().Single().Controls["btnClose"]);
                Assert.True(form.IsDisposed);
            });
        }
    }
}
