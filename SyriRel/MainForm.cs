/*
 * Hosts the borderless main window: a left menu, a top bar, a tab menu and a content panel, all
 * laid out in code and wired to shared handlers. A tab chosen in the menu panel rebuilds the left
 * menu and broadcasts the tab key, while a left-menu choice goes straight to the content panel.
 * Messages from MessageDispatcher arrive through Message, which either switches to the scan tab or
 * passes the key on to the three panels. A timer polls DialogThread so that its dialogs are shown
 * on this form's thread, and dragging the top, menu or left panel moves the window.
 */
namespace SyriRel
{
    using RegScanner;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;
    using SyriRel.Controls;
    using SyriRel.Controls.Dialogs;
    using SyriRel.Controls.Pages;
    using SyriRel.DataStore;
    using SyriRel.Settings;

    public class MainForm : Form, IMessageHandler
    {
        private IContainer components;
        private SyriRel.Controls.LeftPanel leftPanel;
        private TopPanel topPanel;
        private MenuPanel menuPanel;
        private SyriRel.Controls.MainPanel mainPanel;
        private System.Windows.Forms.Timer dialogTimer;
        /// <summary>
        /// Set by MouseDown and cleared by MouseUp on any of the three drag-enabled panels; while
        /// it is true, MouseMove shifts the form.
        /// </summary>
        private bool downed;
        /// <summary>
        /// Grab point from the last MouseDown, in the coordinates of the panel that raised it.
        /// </summary>
        private int x;
        private int y;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The left panel's width equals the x offset of the other three panels, which stack down
        /// the right side as top, menu, then content. The top, menu and left panels share the same
        /// three mouse handlers, so the window can be dragged by any of them even though it has no
        /// border.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SyriRel.MainForm));
            this.dialogTimer = new System.Windows.Forms.Timer(this.components);
            this.mainPanel = new SyriRel.Controls.MainPanel();
            this.menuPanel = new SyriRel.MenuPanel();
            this.topPanel = new SyriRel.TopPanel();
            this.leftPanel = new SyriRel.Controls.LeftPanel();
            base.SuspendLayout();
            this.dialogTimer.Enabled = true;
            this.dialogTimer.Interval = 300;
            this.dialogTimer.Tick += new System.EventHandler(this.dialogTimer_Tick);
            this.mainPanel.BackgroundImage = (System.Drawing.Image) resources.GetObject("mainPanel.BackgroundImage");
            this.mainPanel.Location = new System.Drawing.Point(0xbb, 0x53);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.Size = new System.Drawing.Size(0x233, 0x1a1);
            this.mainPanel.TabIndex = 3;
            this.menuPanel.BackColor = System.Drawing.Color.FromArgb(0xe7, 0x67, 0);
            this.menuPanel.Location = new System.Drawing.Point(0xbb, 0x21);
            this.menuPanel.Name = "menuPanel";
            this.menuPanel.Size = new System.Drawing.Size(0x233, 50);
            this.menuPanel.TabIndex = 2;
            this.menuPanel.SelectButton += new SyriRel.MenuPanel.SelectEventHandler(this.menuPanel_SelectButton);
            this.menuPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.topPanel_MouseDown);
            this.menuPanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.topPanel_MouseMove);
            this.menuPanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.topPanel_MouseUp);
            this.topPanel.BackColor = System.Drawing.Color.FromArgb(0xe9, 0x76, 0x1a);
            this.topPanel.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, 0xcc);
            this.topPanel.Location = new System.Drawing.Point(0xbb, 0);
            this.topPanel.Name = "topPanel";
            this.topPanel.Size = new System.Drawing.Size(0x233, 0x21);
            this.topPanel.TabIndex = 1;
            this.topPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.topPanel_MouseDown);
            this.topPanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.topPanel_MouseMove);
            this.topPanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.topPanel_MouseUp);
            this.leftPanel.BackgroundImage = (System.Drawing.Image) resources.GetObject("leftPanel.BackgroundImage");
            this.leftPanel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, 0xcc);
            this.leftPanel.Location = new System.Drawing.Point(0, 0);
            this.leftPanel.Name = "leftPanel";
            this.leftPanel.Size = new System.Drawing.Size(0xbb, 500);
            this.leftPanel.TabIndex = 0;
            this.leftPanel.SelectButton += new SyriRel.Controls.LeftPanel.SelectEventHandler(this.leftPanel_SelectButton);
            this.leftPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.topPanel_MouseDown);
            this.leftPanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.topPanel_MouseMove);
            this.leftPanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.topPanel_MouseUp);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            base.ClientSize = new System.Drawing.Size(750, 500);
            base.Controls.Add(this.mainPanel);
            base.Controls.Add(this.menuPanel);
            base.Controls.Add(this.topPanel);
            base.Controls.Add(this.leftPanel);
            base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            base.Icon = (System.Drawing.Icon) resources.GetObject("$this.Icon");
            base.Name = "MainForm";
            base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SyriRel";
            base.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            base.Load += new System.EventHandler(this.MainForm_Load);
            base.ResumeLayout(false);
        }

        public MainForm()
        {
            // The controls must exist before registration, because a message dispatched to this
            // form is forwarded to the panels.
            this.InitializeComponent();
            Thread.CurrentThread.Name = "rsmain";
            // Store keeps the same name that is given to this thread on the line above.
            Store.MainThreadName = Thread.CurrentThread.Name;
            // From here on, keys sent through MessageDispatcher arrive in Message below.
            MessageDispatcher.RegisterHandler(this);
            this.BackColor = Color.FromArgb(0xe7, 0x67, 0);
            // Reading Handle forces the window handle to be created here, before the form is
            // shown.
            IntPtr handle = base.Handle;
            CheckForIllegalCrossThreadCalls = false;
        }

        private void menuPanel_SelectButton(object sender, MenuEventArgs e)
        {
            this.SelectTab(e.Key);
        }

        /// <summary>
        /// Each known tab key first rebuilds the left menu with its own keys and titles, then
        /// broadcasts the tab key through MessageDispatcher. A key that matches none of the four
        /// tabs changes nothing.
        /// </summary>
        private void SelectTab(string tabKey)
        {
            string[] keys;
            string[] titles;
            if (tabKey == "scan_tab")
            {
                keys = new string[] { "scan", "result", "ignore", "defrag" };
                titles = new string[] { "Registry Scan", "Scan Results", "Ignore List", "Defrag Registry" };
                this.leftPanel.InitWithItems(keys, titles, HoverTextButton.HoverButtonStyle.Regular);
                MessageDispatcher.SendMessage(tabKey, null);
            }
            else if (tabKey == "backup_tab")
            {
                keys = new string[] { "restore_backup", "remove_backup" };
                titles = new string[] { "Restore", "Remove" };
                // The backup and startup tabs use the Removable button style, while the scan and
                // settings tabs use Regular.
                this.leftPanel.InitWithItems(keys, titles, HoverTextButton.HoverButtonStyle.Removable);
                MessageDispatcher.SendMessage(tabKey, null);
            }
            else if (tabKey == "startup_tab")
            {
                keys = new string[] { "disable_selected", "remove_selected", "enable_all", "disable_all" };
                titles = new string[] { "Disable Selected", "Remove Selected", "Enable All", "Disable All" };
                this.leftPanel.InitWithItems(keys, titles, HoverTextButton.HoverButtonStyle.Removable);
                MessageDispatcher.SendMessage(tabKey, null);
            }
            else if (tabKey == "settings_tab")
            {
                keys = new string[] { "general_settings", "auto_scheduling", "diagnosting_report", "version_updates" };
                titles = new string[] { "General Settings", "Auto Scheduling", "Diagnostiс Report", "Version Updates" };
                this.leftPanel.InitWithItems(keys, titles, HoverTextButton.HoverButtonStyle.Regular);
                MessageDispatcher.SendMessage(tabKey, null);
            }
        }

        /// <summary>
        /// The two navigation keys switch to the scan tab and send only a command to the content
        /// panel. Every other key is forwarded unchanged to the left, content and top panels, in
        /// that order.
        /// </summary>
        public void Message(string key, object e)
        {
            if (key == "go_select_scan")
            {
                this.menuPanel.SelectTabProgrammatically("scan_tab");
                this.mainPanel.Message("scan", null);
            }
            else if (key == "go_fining")
            {
                this.menuPanel.SelectTabProgrammatically("scan_tab");
                // go_fining reaches the content panel under the same key, while go_select_scan is
                // turned into scan.
                this.mainPanel.Message("go_fining", null);
            }
            else
            {
                if (key == "enter_serial_tab")
                {
                    // Before forwarding, the left menu is replaced by a single serial entry item,
                    // and the menu panel is given an empty key in place of a tab key.
                    this.leftPanel.InitWithItems(new string[] { "enter_serial_tab" }, new string[] { "Enter Serial Number" }, HoverTextButton.HoverButtonStyle.Regular);
                    this.menuPanel.SelectTabProgrammatically(string.Empty);
                }
                this.leftPanel.Message(key, e);
                this.mainPanel.Message(key, e);
                this.topPanel.Message(key, e);
            }
        }

        private void leftPanel_SelectButton(object sender, MenuEventArgs e)
        {
            // The event args are sent as the payload, so the content panel receives the whole
            // MenuEventArgs along with its key.
            this.mainPanel.Message(e.Key, e);
        }

        private void topPanel_MouseDown(object sender, MouseEventArgs e)
        {
            this.downed = true;
            this.x = e.X;
            this.y = e.Y;
        }

        /// <summary>
        /// The form moves by the offset from the grab point, and the next event is measured from
        /// the moved panel. Example: a grab at (10,5) followed by a move reported at (14,7) moves
        /// the form 4 right and 2 down.
        /// </summary>
        private void topPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.downed)
            {
                base.Top += e.Y - this.y;
                base.Left += e.X - this.x;
            }
        }

        private void topPanel_MouseUp(object sender, MouseEventArgs e)
        {
            this.downed = false;
        }

        /// <summary>
        /// Marks a normal shutdown by setting finished_ok, the flag Main checks on the next start
        /// to decide whether to offer a fault report, and then stops the scanner.
        /// </summary>
        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            SettingsManager.setBoolOption("finished_ok", true);
            Scanner.Instance.Stop();
        }

        /// <summary>
        /// Runs on the UI thread. When DialogThread has a pending request it fills in caption and
        /// message, the dialog is shown modally, and the result together with the show-again choice
        /// is handed back through Close.
        /// </summary>
        private void dialogTimer_Tick(object sender, EventArgs e)
        {
            string caption = "";
            string message = "";
            if (DialogThread.NeedsShown(ref caption, ref message))
            {
                YNCheckedDialog dialog = new YNCheckedDialog();
                DialogResult dialogResult = dialog.show(caption, message);
                DialogThread.Close(dialogResult, dialog.ShowAgain);
            }
        }

        /// <summary>
        /// Opens on the scan tab; a silent start from the -scan argument then requests a scan at
        /// once through the dispatcher.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            this.menuPanel.SelectTabProgrammatically("scan_tab");
            if (Store.SilentScan)
            {
                MessageDispatcher.SendMessage("go_scanning", null);
            }
        }
    }
}
