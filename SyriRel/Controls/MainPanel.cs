/*
 * Hosts five page controls in one panel and shows one at a time. LoadPage maps a tab key to a
 * page, hides the page shown before, adds the chosen page to the panel's controls and records it
 * as current, then sends a page-specific message through MessageDispatcher. Message first switches
 * pages by the same key and then passes the key and its argument on to whichever page is current,
 * so a key that names no tab still reaches the page already shown. The constructor creates every
 * page once, and each switch reuses it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using SyriRel.Controls.Pages;

namespace SyriRel.Controls
{
    /// <summary>
    /// Kept out of the designer toolbox.
    /// </summary>
    [ToolboxItem(false)]
    public class MainPanel : UserControl, IMessageHandler
    {
        /// <summary>
        /// The page shown last, or null until a tab key has been loaded; it is hidden on the next
        /// switch and receives every call to Message.
        /// </summary>
        private SyriRelPage currentHandler = null;

        /// <summary>
        /// One instance per page, built in the constructor and kept for the panel's lifetime, so
        /// switching tabs returns to the same page object and its state.
        /// </summary>
        private ScanPage scanPage = null;
        private BackupPage backupPage = null;
        private SettingsPage settingsPage = null;
        private StartupPage startupPage = null;
        private SerialPage serialPage = null;

        private System.ComponentModel.IContainer components = null;

        public MainPanel()
        {
            InitializeComponent();

            this.scanPage = new ScanPage();
            this.backupPage = new BackupPage();
            this.settingsPage = new SettingsPage();
            this.startupPage = new StartupPage();
            this.serialPage = new SerialPage();
        }

        /// <summary>
        /// Calls each page's Prepare methods in sequence on whatever thread invokes it: six scan
        /// sub-pages, the backups list, four settings sub-pages, then the startup and serial pages.
        /// </summary>
        private void LoadInBG()
        {
            this.scanPage.PrepareFixingPage();
            this.scanPage.PrepareIgnorePage();
            this.scanPage.PrepareResultsPage();
            this.scanPage.PrepareScanningPage();
            this.scanPage.PrepareScanSelectPage();
            this.scanPage.PrepareSelectFixPage();

            this.backupPage.PrepareBackupsPage();

            this.settingsPage.PrepareGeneralSettingsPage();
            this.settingsPage.PrepareReportPage();
            this.settingsPage.PrepareSchedulerPage();
            this.settingsPage.PrepareUpdatePage();

            this.startupPage.PrepareStartupPage();

            this.serialPage.PrepareSerialPage();
        }

        /// <summary>
        /// Unknown keys match no case and change nothing. Every case repeats the same steps: hide
        /// the previous page, show the new one if it was already added, add it, record it as
        /// current, then send the message that names its first sub-page.
        /// </summary>
        public void LoadPage(string key)
        {
            switch (key)
            {
                case "scan_tab":
                    {
                        // Null only before the first tab is loaded, when there is no previous page
                        // to hide.
                        if (this.currentHandler != null)
                            this.currentHandler.Hide();

                        // A page hidden by an earlier switch is still in Controls, so it must be
                        // made visible again; a newly created control is already visible.
                        if (this.Controls.Contains(this.scanPage) == true)
                            this.scanPage.Show();

                        this.Controls.Add(this.scanPage);
                        this.currentHandler = this.scanPage;

                        MessageDispatcher.SendMessage("scan", null);
                    }

                    break;

                case "backup_tab":
                    {
                        if (this.currentHandler != null)
                            this.currentHandler.Hide();

                        if (this.Controls.Contains(this.backupPage) == true)
                            this.backupPage.Show();
                        
                        this.Controls.Add(this.backupPage);
                        this.currentHandler = this.backupPage;

                        MessageDispatcher.SendMessage("backup", null);
                    }

                    break;

                case "startup_tab":
                    {
                        if (this.currentHandler != null)
                            this.currentHandler.Hide();

                        if (this.Controls.Contains(this.startupPage) == true)
                            this.startupPage.Show();

                        this.Controls.Add(this.startupPage);
                        this.currentHandler = this.startupPage;
                            
                        // The startup tab announces itself with the "remove" key, not a key built
                        // from its own name.
                        MessageDispatcher.SendMessage("remove", null);
                    }

                    break;

                case "settings_tab":
                    {
                        if (this.currentHandler != null)                        
                            this.currentHandler.Hide();

                        if (this.Controls.Contains(this.settingsPage) == true)
                            this.settingsPage.Show();

                        this.Controls.Add(this.settingsPage);
                        this.currentHandler = this.settingsPage;

                        MessageDispatcher.SendMessage("general_settings", null);
                    }

                    break;

                case "enter_serial_tab":
                    {
                        if (this.currentHandler != null)                        
                            this.currentHandler.Hide();

                        if (this.Controls.Contains(this.serialPage) == true)
                            this.serialPage.Show();

                        this.Controls.Add(this.serialPage);
                        this.currentHandler = this.serialPage;

                        MessageDispatcher.SendMessage("enter_serial", null);
                    }

                    break;
            }
        }

        /// <summary>
        /// Example: Message("backup_tab", x) switches to the backup page and then forwards
        /// "backup_tab" with x to it; Message("other", x) switches nothing and forwards to the page
        /// already current, or is dropped if none has been shown.
        /// </summary>
        public void Message(string key, object e)
        {
            this.LoadPage(key);

            if (this.currentHandler != null)
                this.currentHandler.Message(key, e);
        }

        private void MainPanel_Load(object sender, EventArgs e)
        {

        }

        private void MainPanel_VisibleChanged(object sender, EventArgs e)
        {
            // Builds a below-normal priority thread whose entry point is LoadInBG, each time
            // visibility changes.
            Thread t = new Thread(new ThreadStart(this.LoadInBG));
            t.Priority = ThreadPriority.BelowNormal;
        }

        /// <summary>
        /// Releases the designer container only when called through Dispose(), not from the
        /// finalizer, then lets the base class release the control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
                this.components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Fixed 563 by 417 size with no auto-scaling over the main_panel background image; also
        /// wires the Load and VisibleChanged handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackgroundImage = SyriRelControls.Resources.main_panel;
            this.Name = "MainPanel";
            this.Size = new System.Drawing.Size(563, 417);
            this.Load += new System.EventHandler(this.MainPanel_Load);
            this.VisibleChanged += new System.EventHandler(this.MainPanel_VisibleChanged);

            this.ResumeLayout(false);
        }
    }
}
