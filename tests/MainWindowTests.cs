using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using SyriRel.Controls;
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
        /// Runs action and answers each modal dialog it opens (YNDialog and its kin, MessageBox)
        /// with answer; returns the texts those dialogs showed.
        /// </summary>
        internal static string Answer(DialogResult answer, Action action)
        {
            string seen = "";
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToArray())
                {
                    // Mono's MessageBox draws its text itself, from the field msgbox_text.
                    FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    seen += f.Text + ": " + (text != null ? text.GetValue(f) : "") + string.Join(" ", f.Controls.Cast<Control>().Select(c => c.Text)) + "\n";
                    f.DialogResult = answer;
                }
            };
            timer.Start();
            try { action(); } finally { timer.Stop(); }
            return seen;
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
            t.Start();
            t.Join();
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
