/*
 * Builds four settings panels (general options, scheduling, diagnostic report and updates), each
 * one on first use, and switches between them when Message receives a section key. Each Draw
 * method hides the panel last shown, builds or reshows its own panel, hides that panel's register
 * button if the copy has since been registered, and records the section key. The Prepare methods
 * are public and may run on another thread. They build under one shared lock and either attach the
 * panel directly on the thread named as main or post the attachment with BeginInvoke. Every
 * panel's register button carries one name, so a serial_entered message can find and remove them
 * all.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using SyriRel.Settings;
using SyriRel.DataStore;
using System.Threading;

namespace SyriRel.Controls.Pages
{
    /// <summary>
    /// All four panels sit at 0,0 with the page's 550 by 400 size, so the page switches sections by
    /// showing one panel and hiding the one shown before.
    /// </summary>
    public class SettingsPage : SyriRelPage
    {
        /// <summary>
        /// Parameterless signature used to post the Add...Panel methods through BeginInvoke.
        /// </summary>
        public delegate void AddPageDelegate();

        /// <summary>
        /// Name given to each panel's register PictureBox. Draw methods look it up with the
        /// Controls name indexer, which returns null when the panel has none, and Message finds all
        /// of them with a recursive Controls.Find.
        /// </summary>
        private const string REGISTER_BUTTON_NAME = "btnReg";

        /// <summary>
        /// Nothing in this class assigns it, so Dispose skips it; the panels, once in Controls, are
        /// disposed with the page by base.Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel generalPanel;
        private System.Windows.Forms.Panel schedulerPanel;
        private System.Windows.Forms.Panel reportPanel;
        private System.Windows.Forms.Panel updatePanel;
        /// <summary>
        /// Panel shown last; it is null until the first Draw, which is why each Draw checks it
        /// before hiding.
        /// </summary>
        private System.Windows.Forms.Panel currentPanel;
        /// <summary>
        /// Set once its panel is built, read and written only under draw_page_lock, and never
        /// reset, so each panel is built at most once.
        /// </summary>
        private bool generalSettingsPageReady;
        private bool schedulerPageReady;
        private bool reportPageReady;
        private bool updatePageReady;

        public SettingsPage()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets only the page's own size and scaling; the section panels are built later by the
        /// Prepare methods.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Name = "SettingsPage";
            this.Size = new System.Drawing.Size(550, 400);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Holds the key of the section last drawn.
        /// </summary>
        private string currentSection = "";
        #region General Settings

        /// <summary>
        /// Reads the flag under the lock so a Draw on the UI thread sees the value a Prepare on
        /// another thread wrote.
        /// </summary>
        bool GeneralSettingsPageReady
        {
            get
            {
                lock (draw_page_lock)
                {
                    return generalSettingsPageReady;
                }
            }
        }

        /// <summary>
        /// Attaches the built panel. This is the step posted by BeginInvoke, so it may run after
        /// PrepareGeneralSettingsPage has returned and released the lock.
        /// </summary>
        void AddGeneralSettingsPanel()
        {
            this.Controls.Add(generalPanel);
        }

        /// <summary>
        /// Shared by all four Prepare methods and readiness properties, so only one panel is built
        /// at a time and no flag is read mid-build.
        /// </summary>
        object draw_page_lock = new object();

        /// <summary>
        /// Returns at once if the panel exists. Otherwise it builds the panel with one checkbox row
        /// per option, plus a register button when the copy is unregistered.
        /// </summary>
        public void PrepareGeneralSettingsPage()
        {
            lock (draw_page_lock)
            {
                if (generalSettingsPageReady)
                {
                    return;
                }


                // Placed at 0,0 with the page's full 550 by 400 size so it covers the other
                // panels.
                this.generalPanel = new System.Windows.Forms.Panel();
                this.generalPanel.Top = 0;
                this.generalPanel.Left = 0;
                this.generalPanel.BackColor = System.Drawing.Color.White;
                this.generalPanel.Controls.Clear();
                this.generalPanel.Width = 550;
                this.generalPanel.Height = 400;


                Label description = new Label();
                description.Text = "Use the options below to customize your " + "SyriRel" + " settings";
                description.Font = new Font("Tahoma", 12, GraphicsUnit.Pixel);
                description.Left = 50;
                description.Top = 50;
                description.Width = 490;
                description.AutoSize = true;

                generalPanel.Controls.Add(description);

                // ImageLayout.None draws the image once from the top-left without scaling.
                this.generalPanel.BackgroundImage = SyriRelControls.Resources.settings_background;
                this.generalPanel.BackgroundImageLayout = ImageLayout.None;

                // Parallel to texts: entry i of each array makes one row, so both need the same
                // length and order, and the loop runs to options.Length.
                string[] options = new string[] {
                    "close_after_fix", "auto_repair", "create_rollback", "auto_update", "prompt_update"
                };

                string[] texts = new string[] 
            { 
                "Close " + "SyriRel" + " after repairing items",
                "Automatically repair selected items after scan",
                "Create a rollback point before repairing errors",
                "Check for " + "SyriRel" + " updates automatically",
                "Prompt me prior to downloading updates"
            };

                // Each row is 30 pixels below the last, so the five rows sit at 85, 115, 145, 175
                // and 205.
                int top = 85;

                for (int i = 0; i < options.Length; i++)
                {
                    // A PictureBox with two images serves as a checkbox; its image is picked from
                    // the stored value when the panel is built.
                    PictureBox cbx = new PictureBox();
                    cbx.Cursor = Cursors.Hand;

                    if (SettingsManager.getBoolOption(options[i]))
                    {
                        cbx.Image = SyriRelControls.Resources.checkbox_checked;
                    }
                    else
                    {
                        cbx.Image = SyriRelControls.Resources.checkbox_empty;
                    }
                    cbx.Width = SyriRelControls.Resources.checkbox_empty.Width;
                    cbx.Height = SyriRelControls.Resources.checkbox_empty.Height;
                    cbx.Left = 90;
                    cbx.Top = top;
                    // The option key goes in Tag so the one shared click handler knows which
                    // setting to flip.
                    cbx.Tag = options[i];

                    Label text = new Label();
                    text.AutoSize = true;
                    text.Text = texts[i];
                    text.Top = top;
                    // The label sits 4 pixels right of the box: 90, plus the checkbox image width,
                    // plus 4.
                    text.Left = cbx.Left + cbx.Width + 4;
                    text.Font = new Font("Tahoma", 12, GraphicsUnit.Pixel);

                    cbx.Click += new EventHandler(pbx_Click);
                    generalPanel.Controls.Add(cbx);
                    generalPanel.Controls.Add(text);
                    top += 30;
                }
                // Checked once at build time; if the copy is registered later, the Draw method
                // hides the button or a serial_entered message removes it.
                if (!Store.GetOption("registered_copy"))
                {
                    PictureBox gs = new PictureBox();
                    gs.Image = SyriRelControls.Resources.button_register;
                    gs.Width = SyriRelControls.Resources.button_register.Width;
                    gs.Height = SyriRelControls.Resources.button_register.Height;
                    // A top of 360 in a panel 400 high puts the button near the bottom edge.
                    gs.Top = 360;
                    gs.Left = 220;
                    gs.Cursor = Cursors.Hand;
                    gs.Click += new EventHandler(pb_Click);
                    gs.Name = REGISTER_BUTTON_NAME;
                    generalPanel.Controls.Add(gs);
                }
                // Here the flag is set before the panel is attached, while the other Prepare
                // methods set it after attaching it or posting its attachment; holding the lock
                // keeps readers from seeing it in between either way.
                generalSettingsPageReady = true;

                // Controls must be added on the thread that owns the page, so a call from any
                // other thread posts it with BeginInvoke, which does not wait for that thread
                // while this thread holds the lock.
                if (Store.MainThreadName == Thread.CurrentThread.Name)
                {
                    AddGeneralSettingsPanel();
                }
                else
                {
                    // BeginInvoke returns without waiting, so the panel may be attached after the
                    // lock is released and after the calling Draw has set currentPanel.
                    this.BeginInvoke(new AddPageDelegate(AddGeneralSettingsPanel));
                }
            }
        }

        /// <summary>
        /// Flips the setting named by the clicked box's Tag and picks the new image from the old
        /// value: a stored true becomes false and shows the empty box, and a stored false becomes
        /// true and shows the checked box.
        /// </summary>
        private void pbx_Click(object sender, EventArgs e)
        {

            PictureBox pictureBox = (PictureBox)sender;
            bool boolOption = SettingsManager.getBoolOption((string)pictureBox.Tag);

            SettingsManager.setBoolOption((string)pictureBox.Tag, !boolOption);
            if (boolOption)
            {
                pictureBox.Image = SyriRelControls.Resources.checkbox_empty;
            }
            else
            {
                pictureBox.Image = SyriRelControls.Resources.checkbox_checked;
            }
        }

        /// <summary>
        /// Shows the general section: hides the previous panel, builds this one on first use, and
        /// otherwise reshows the existing panel.
        /// </summary>
        public void DrawGeneralSettingsPage()
        {

            if (currentPanel != null)
                currentPanel.Hide();

            // A newly built panel is visible by default, so only a reused panel needs Show.
            if (!GeneralSettingsPageReady)
            {
                PrepareGeneralSettingsPage();
            }
            else
            {
                generalPanel.Show();
            }

            currentPanel = generalPanel;
            // The button exists only if the copy was unregistered at build time; it is hidden here
            // when registration has happened since then.
            if (generalPanel.Controls[REGISTER_BUTTON_NAME] != null && Store.GetOption("registered_copy"))
            {
                generalPanel.Controls[REGISTER_BUTTON_NAME].Hide();
            }

            // Same key that Message routes to this method.
            currentSection = "general_settings";
        }

        /// <summary>
        /// Stores a CheckBox's checked state under the option key held in its Tag.
        /// </summary>
        private void c_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox cbx = (CheckBox)sender;
            SettingsManager.setBoolOption((string)cbx.Tag, cbx.Checked);
        }

        #endregion General Settings

        #region Scheduler Settings

        /// <summary>
        /// Same locked read as GeneralSettingsPageReady, for the scheduling flag.
        /// </summary>
        bool SchedulerPageReady
        {
            get
            {
                lock (draw_page_lock)
                {
                    return this.schedulerPageReady;
                }
            }
        }

        void AddSchedulerPanel()
        {
            this.Controls.Add(schedulerPanel);
        }

        /// <summary>
        /// Builds the scheduling panel like the general one, with a description and a button that
        /// opens the scheduler dialog.
        /// </summary>
        public void PrepareSchedulerPage()
        {
            lock (draw_page_lock)
            {
                if (schedulerPageReady)
                    return;

                this.schedulerPanel = new System.Windows.Forms.Panel();
                this.schedulerPanel.Top = 0;
                this.schedulerPanel.Left = 0;
                this.schedulerPanel.BackColor = System.Drawing.Color.White;
                this.schedulerPanel.Controls.Clear();
                this.schedulerPanel.Width = 550;
                this.schedulerPanel.Height = 400;
                this.schedulerPanel.BackgroundImage = SyriRelControls.Resources.settings_background;
                this.schedulerPanel.BackgroundImageLayout = ImageLayout.None;


                Label description = new Label();
                description.Text = "By using the Auto-Scheduling feature," + " SyriRel" + " will clean your registry automatically." + Environment.NewLine +
                    "Use the Manage Sechdule button to set the frequency of your scans.";
                description.Left = 40;
                description.Top = 50;
                description.Width = 490;
                description.AutoSize = true;
                description.Font = new Font("Tahoma", 12, GraphicsUnit.Pixel);

                Button btnSchedule = new Button();
                btnSchedule.Text = "Manage Schedule";
                btnSchedule.Left = 200;
                btnSchedule.Top = 150;
                btnSchedule.Width = 150;
                btnSchedule.Click += new EventHandler(btnSchedule_Click);
                btnSchedule.Font = new Font("Tahoma", 12, GraphicsUnit.Pixel);
                
                schedulerPanel.Controls.Add(description);
                schedulerPanel.Controls.Add(btnSchedule);

                if (!Store.GetOption("registered_copy"))
                {
                    PictureBox gs = new PictureBox();

                    gs.Image = SyriRelControls.Resources.button_register;
                    gs.Width = SyriRelControls.Resources.button_register.Width;
                    gs.Height = SyriRelControls.Resources.button_register.Height;
                    gs.Top = 360;
                    gs.Left = 220;
                    gs.Cursor = Cursors.Hand;
                    gs.Name = REGISTER_BUTTON_NAME;
                    gs.Click += new EventHandler(pb_Click);
                    schedulerPanel.Controls.Add(gs);
                }


                // The flag is set only after the panel is attached or its attachment posted, so a
                // failed BeginInvoke leaves the page unmarked and a later call builds it again.
                if (Store.MainThreadName == Thread.CurrentThread.Name)
                {
                    AddSchedulerPanel();
                }
                else
                {
                    // Posted for the same reason as in PrepareGeneralSettingsPage; the ready flag
                    // below is set whether the panel is attached now or later.
                    this.BeginInvoke(new AddPageDelegate(AddSchedulerPanel));
                }

                schedulerPageReady = true;
            }
        }


        /// <summary>
        /// Same hide, build-or-show and register check as DrawGeneralSettingsPage, for the
        /// scheduling panel.
        /// </summary>
        private void DrawShedulerSelectPage()
        {

            if (currentPanel != null)
                currentPanel.Hide();

            if (!SchedulerPageReady)
            {
                PrepareSchedulerPage();
            }
            else
            {
                schedulerPanel.Show();
            }

            if (schedulerPanel.Controls[REGISTER_BUTTON_NAME] != null && Store.GetOption("registered_copy"))
            {
                schedulerPanel.Controls[REGISTER_BUTTON_NAME].Hide();
            }

            currentPanel = schedulerPanel;
            currentSection = "auto_scheduling";
        }

        /// <summary>
        /// ShowDialog is modal, so this handler does not return until the scheduler window closes.
        /// </summary>
        private void btnSchedule_Click(object sender, EventArgs e)
        {

            Dialogs.wndScheduler scheduler = new SyriRel.Controls.Dialogs.wndScheduler();
            scheduler.ShowDialog();

        }

        #endregion Scheduler Settings

        #region Diagnostic Settings

        /// <summary>
        /// Same locked read as GeneralSettingsPageReady, for the report flag.
        /// </summary>
        bool ReportPageReady
        {
            get
            {
                lock (draw_page_lock)
                {
                    return this.reportPageReady;
                }
            }
        }

        void AddReportPanel()
        {
            this.Controls.Add(reportPanel);
        }

        /// <summary>
        /// Builds the diagnostic panel, whose button opens the sending dialog; otherwise it is laid
        /// out like the scheduling panel.
        /// </summary>
        public void PrepareReportPage()
        {
            lock (draw_page_lock)
            {
                if (reportPageReady)
                    return;

                this.reportPanel = new System.Windows.Forms.Panel();
                this.reportPanel.Top = 0;
                this.reportPanel.Left = 0;
                this.reportPanel.BackColor = System.Drawing.Color.White;
                this.reportPanel.Controls.Clear();
                this.reportPanel.Width = 550;
                this.reportPanel.Height = 400;
                this.reportPanel.BackgroundImage = SyriRelControls.Resources.settings_background;
                this.reportPanel.BackgroundImageLayout = ImageLayout.None;


                Label description = new Label();
                description.Text = "If you are experiencing complications in running" + " SyriRel,"
                    + " please use Submit Report" + Environment.NewLine +
                                "button to send us diagnostic report. Please note that this may take a few moments.";
                description.Left = 40;
                description.Top = 50;
                description.Width = 490;
                description.AutoSize = true;
                description.Font = new Font("Tahoma", 12, GraphicsUnit.Pixel);

                Button btnSubmit = new Button();
                btnSubmit.Text = "Submit Ticket";
                btnSubmit.Left = 200;
                btnSubmit.Top = 150;
                btnSubmit.Width = 150;
                btnSubmit.Click += new EventHandler(btnSubmit_Click);
                btnSubmit.Font = new Font("Tahoma", 12, GraphicsUnit.Pixel);
                reportPanel.Controls.Add(description);
                reportPanel.Controls.Add(btnSubmit);

                if (!Store.GetOption("registered_copy"))
                {
                    PictureBox gs = new PictureBox();

                    gs.Image = SyriRelControls.Resources.button_register;
                    gs.Width = SyriRelControls.Resources.button_register.Width;
                    gs.Height = SyriRelControls.Resources.button_register.Height;
                    gs.Top = 360;
                    gs.Left = 220;
                    gs.Name = REGISTER_BUTTON_NAME;
                    gs.Cursor = Cursors.Hand;
                    gs.Click += new EventHandler(pb_Click);
                    reportPanel.Controls.Add(gs);
                }
                if (Store.MainThreadName == Thread.CurrentThread.Name)
                {
                    AddReportPanel();
                }
                else
                {
                    // Posted from a non-main thread as in the other Prepare methods.
                    this.BeginInvoke(new AddPageDelegate(AddReportPanel));
                }
                // Marked ready only after attachment or its posting, as in PrepareSchedulerPage.
                reportPageReady = true;
            }
        }

        /// <summary>
        /// Same switching steps as the other Draw methods, for the diagnostic panel.
        /// </summary>
        private void DrawDiagnosticReport()
        {

            if (currentPanel != null)
                currentPanel.Hide();

            if (!ReportPageReady)
            {
                PrepareReportPage();
            }
            else
            {
                reportPanel.Show();
            }

            if (reportPanel.Controls[REGISTER_BUTTON_NAME] != null && Store.GetOption("registered_copy"))
            {
                reportPanel.Controls[REGISTER_BUTTON_NAME].Hide();
            }

            currentPanel = reportPanel;
            currentSection = "diagnosting_report";


        }

        /// <summary>
        /// Shows the sending form modally, so the handler waits until it closes.
        /// </summary>
        private void btnSubmit_Click(object sender, EventArgs e)
        {

            Form sForm = new Dialogs.SendingForm();
            sForm.ShowDialog();

        }
        #endregion Diagnostic Settings

        #region Version Updates

        void AddUpdatePanel()
        {
            this.Controls.Add(updatePanel);
        }

        /// <summary>
        /// Same locked read as GeneralSettingsPageReady, for the updates flag.
        /// </summary>
        bool UpdatePageReady
        {
            get
            {
                lock (draw_page_lock)
                {
                    return this.updatePageReady;
                }
            }
        }

        /// <summary>
        /// Builds the updates panel, whose button calls VersionChecker.check; layout matches the
        /// scheduling panel.
        /// </summary>
        public void PrepareUpdatePage()
        {
            lock (draw_page_lock)
            {
                if (updatePageReady)
                    return;

                this.updatePanel = new System.Windows.Forms.Panel();
                this.updatePanel.Top = 0;
                this.updatePanel.Left = 0;
                this.updatePanel.BackColor = System.Drawing.Color.White;
                this.updatePanel.Controls.Clear();
                this.updatePanel.Width = 550;
                this.updatePanel.Height = 400;
                this.updatePanel.BackgroundImage = SyriRelControls.Resources.settings_background;
                this.updatePanel.BackgroundImageLayout = ImageLayout.None;


                Label description = new Label();
                description.Text = "See if you copy of " + "SyriRel" + " is current by clicking the Check for Updates button below.";
                description.Left = 40;
                description.Top = 50;
                description.Width = 490;
                description.AutoSize = true;
                description.Font = new Font("Tahoma", 12, GraphicsUnit.Pixel);
                Button btnUpdate = new Button();
                btnUpdate.Text = "Check for Updates";
                btnUpdate.Left = 200;
                btnUpdate.Top = 150;
                btnUpdate.Width = 150;
                btnUpdate.Click += new EventHandler(btnUpdate_Click);
                btnUpdate.Font = new Font("Tahoma", 12, GraphicsUnit.Pixel);

                updatePanel.Controls.Add(description);
                updatePanel.Controls.Add(btnUpdate);

                if (!Store.GetOption("registered_copy"))
                {
                    PictureBox gs = new PictureBox();
                    gs.Image = SyriRelControls.Resources.button_register;
                    gs.Width = SyriRelControls.Resources.button_register.Width;
                    gs.Height = SyriRelControls.Resources.button_register.Height;
                    gs.Top = 360;
                    gs.Left = 220;
                    gs.Cursor = Cursors.Hand;
                    gs.Name = REGISTER_BUTTON_NAME;
                    gs.Click += new EventHandler(pb_Click);
                    updatePanel.Controls.Add(gs);
                }

                if (Store.MainThreadName == Thread.CurrentThread.Name)
                {
                    AddUpdatePanel();
                }
                else
                {
                    // Posted from a non-main thread as in the other Prepare methods.
                    this.BeginInvoke(new AddPageDelegate(AddUpdatePanel));
                }

                updatePageReady = true;
            }
        }

        /// <summary>
        /// Same switching steps as the other Draw methods, for the updates panel.
        /// </summary>
        private void DrawCheckUpdate()
        {

            if (currentPanel != null)
                currentPanel.Hide();

            if (!UpdatePageReady)
            {
                PrepareUpdatePage();
            }
            else
            {
                updatePanel.Show();
            }

            if (updatePanel.Controls[REGISTER_BUTTON_NAME] != null && Store.GetOption("registered_copy"))
            {
                updatePanel.Controls[REGISTER_BUTTON_NAME].Hide();
            }

            currentPanel = updatePanel;
            currentSection = "version_updates";
        }

        private void btnUpdate_Click(object sender, EventArgs e)
        {
            VersionChecker.check(false);
        }

        #endregion Version Updates

        #region Routines

        /// <summary>
        /// Shared by every panel's register button: opens the registration page, then broadcasts
        /// enter_serial_tab with no payload through MessageDispatcher.
        /// </summary>
        private void pb_Click(object sender, EventArgs e)
        {

            SyriRelControls.LocalHelper.OpenRegistrationPage();
            MessageDispatcher.SendMessage("enter_serial_tab", null);

        }
        #endregion Routines

        #region messages handlers

        /// <summary>
        /// Routes a section key to its Draw method, and unknown keys do nothing. The checks are
        /// separate ifs, but since the keys differ, at most one branch runs per call.
        /// </summary>
        public override void Message(string key, object e)
        {
            if (key == "general_settings")
                DrawGeneralSettingsPage();
            if (key == "auto_scheduling")
                DrawShedulerSelectPage();
            if (key == "diagnosting_report")
                DrawDiagnosticReport();
            if (key == "version_updates")
                DrawCheckUpdate();   
            if (key == "serial_entered")
            {
                // Searching all children finds the register button inside every panel that has
                // one, not only the panel currently shown.
                Control[] buttons = this.Controls.Find(REGISTER_BUTTON_NAME, true);
                foreach (Control ctrl in buttons)
                {
                    // Only PictureBoxes are removed, so any other control sharing the name stays.
                    if (ctrl is PictureBox)
                    {
                        // Removal goes through the button's own panel. Find returns a separate
                        // array, so removing controls inside this loop does not disturb the
                        // iteration.
                        ctrl.Parent.Controls.Remove(ctrl);
                    }
                }
            }
        }

        #endregion
    }
}
