/*
 * Builds and drives a page that lists backups in a grid and lets the user restore or delete one.
 * PrepareBackupsPage builds the panel once under a lock. DrawBackupsPage refills the grid and
 * switches between the grid and a no-backups label. Message maps string keys to those steps and to
 * restore, delete and serial handling. The grid's second column holds a backup's file path:
 * restore passes it to RestoreForm and delete removes that file from disk. A register picture
 * button is added only for unregistered copies, and it is hidden or removed once the copy is
 * registered.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Threading;
using System.Windows.Forms;
using SyriRel.DataStore;
using SyriRel.GridViewControl;

namespace SyriRel.Controls.Pages
{
    public class BackupPage : SyriRelPage
    {
        #region Declarations
        /// <summary>
        /// Matches AddBackupPage so that method can be posted to the UI thread with BeginInvoke.
        /// </summary>
        public delegate void AddPageDelegate();
        /// <summary>
        /// DrawBackupsPage and the serial_entered handler look the register button up by this name;
        /// on registered copies the button is never created, so the lookups find nothing.
        /// </summary>
        private const string REGISTER_BUTTON_NAME = "btnReg";
        private Panel backupPanel;
        private Label noBackups;
        /// <summary>
        /// Guards backupsPageReady and the whole panel build so that two threads cannot build the
        /// page twice.
        /// </summary>
        private object draw_page_lock = new object();
        private bool backupsPageReady;
        /// <summary>
        /// Reads the flag under the same lock PrepareBackupsPage holds while building, so a reader
        /// waits for a build in progress to finish.
        /// </summary>
        private bool BackupsPageReady
        {
            get
            {
                lock (draw_page_lock)
                {
                    return backupsPageReady;
                }
            }
        }

        private IContainer components;

        #endregion

        #region Constructor

        public BackupPage()
        {
            InitializeComponent();
        }
        #endregion

        #region Member methods

        /// <summary>
        /// Changes this control's Controls collection, so it has to run on the UI thread;
        /// PrepareBackupsPage arranges that.
        /// </summary>
        private void AddBackupPage()
        {
            this.Controls.Add(backupPanel);
        }


        /// <summary>
        /// Returns at once if the page is already built; the check and the build share one lock, so
        /// concurrent calls build it only once.
        /// </summary>
        public void PrepareBackupsPage()
        {
            lock (draw_page_lock)
            {
                if (backupsPageReady)
                    return;

                #region Backups page

                backupPanel = new Panel();
                backupPanel.Controls.Clear();

                backupPanel.Left = 0;
                backupPanel.Top = 0;
                backupPanel.BackgroundImage = global::SyriRelControls.Resources.backup_background;
                backupPanel.BackgroundImageLayout = ImageLayout.None;
                backupPanel.BackColor = System.Drawing.Color.White;
                backupPanel.Width = 550;
                backupPanel.Height = 400;

                Label l1 = new Label();
                l1.AutoSize = true;
                l1.Text = "Use this feature to restore your computer settings to a previous working state. This" + Environment.NewLine +
                   "feature should not be used unless all other attempts have failed.";

                l1.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.GraphicsUnit.Pixel);
                l1.Left = 30;
                l1.Top = 40;

                // Sits inside the grid's area and starts hidden; DrawBackupsPage shows it only
                // when the table has no rows.
                noBackups = new Label();
                noBackups.AutoSize = true;
                noBackups.Text = "No backups available now";
                noBackups.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.GraphicsUnit.Pixel);
                noBackups.Left = 30;
                noBackups.Top = 100;
                noBackups.Visible = false;

                backupPanel.Controls.Add(noBackups);

                backupPanel.Controls.Add(l1);
                // The register button exists only if the registered_copy option was false when the
                // page was built.
                if (!Store.GetOption("registered_copy"))
                {
                    PictureBox pb = new PictureBox();
                    pb.Image = global::SyriRelControls.Resources.button_register;
                    pb.Width = global::SyriRelControls.Resources.button_register.Width;
                    pb.Height = global::SyriRelControls.Resources.button_register.Height;
                    pb.Top = 360;
                    pb.Left = 220;
                    pb.Cursor = Cursors.Hand;
                    pb.Click += new EventHandler(pb_Click);
                    pb.Name = REGISTER_BUTTON_NAME;
                    backupPanel.Controls.Add(pb);
                }

                GridControl backupView = new GridControl();
                backupView.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 11F, System.Drawing.GraphicsUnit.Pixel);
                backupView.Width = 500;
                backupView.Height = 260;
                backupView.Left = 30;
                backupView.Top = 75;
                backupView.Name = "gvBackup";
                backupView.Table = new DataTable();
                // Column 1, Backup, holds the path that restore_backup and remove_backup read back
                // from Cells[1].
                backupView.Table.Columns.AddRange(new DataColumn[] { new DataColumn("Date", typeof(DateTime)), new DataColumn("Backup") });
                BackupsFiller.create(backupView.Table);
                if (backupView.GetDataGrid().Rows.Count > 0)
                {
                    backupView.GetDataGrid().Rows[0].Selected = true;
                }

                // Binds through DefaultView, so later refills of this same table by
                // BackupsFiller.create appear in the grid without rebinding.
                backupView.GetDataGrid().DataSource = backupView.Table.DefaultView;
                backupView.GetDataGrid().Columns[0].Width = 130;
                backupView.GetDataGrid().Columns[1].Width = 370;

                backupPanel.Controls.Add(backupView);


                // Set before the panel is attached, so the flag means built, not necessarily
                // visible yet.
                backupsPageReady = true;

                #endregion

                // Threads are told apart by name. Off the main thread the add is posted with
                // BeginInvoke, which returns at once, so the panel may not be on the page yet when
                // this method ends.
                if (SyriRel.DataStore.Store.MainThreadName == Thread.CurrentThread.Name)
                {
                    AddBackupPage();
                }
                else
                {
                    this.BeginInvoke(new AddPageDelegate(AddBackupPage));
                }

            }
        }

        /// <summary>
        /// Opens the registration page, then asks the registered message handler to switch to the
        /// serial tab.
        /// </summary>
        private void pb_Click(object sender, EventArgs e)
        {
            global::SyriRelControls.LocalHelper.OpenRegistrationPage();
            MessageDispatcher.SendMessage("enter_serial_tab", null);
        }

        /// <summary>
        /// Builds the page on first use, then refills the table from BackupsFiller on every call.
        /// </summary>
        private void DrawBackupsPage()
        {
            if (!BackupsPageReady)
                PrepareBackupsPage();

            GridControl backup = ((GridControl)backupPanel.Controls["gvBackup"]);
            BackupsFiller.create(backup.Table);
            // Example: zero rows hides the grid and shows the label; three rows shows the grid
            // with its first row selected.
            if (backup.Table.Rows.Count == 0)
            {
                backup.Hide();
                noBackups.Show();
            }
            else
            {
                backup.Show();
                backup.GetDataGrid().Rows[0].Selected = true;
                noBackups.Hide();
            }

            // The indexer returns null when no child has that name, so this hides the button only
            // if it exists and the copy is now registered.
            if (backupPanel.Controls[REGISTER_BUTTON_NAME] != null && Store.GetOption("registered_copy"))
                backupPanel.Controls[REGISTER_BUTTON_NAME].Hide();
        }

        /// <summary>
        /// Keys not listed here are ignored. Each branch reads the grid from backupPanel, so these
        /// branches assume an earlier backup message has built the page.
        /// </summary>
        public override void Message(string key, Object e)
        {
            if (key == "backup")
            {
                DrawBackupsPage();
            }

            if (key == "restore_backup")
            {
                DataGridView backup = ((GridControl)backupPanel.Controls["gvBackup"]).GetDataGrid();
                // Only the first selected row is used; with no selection nothing happens.
                if (backup.SelectedRows.Count > 0)
                {
                    new SyriRel.Controls.Dialogs.RestoreForm(backup.SelectedRows[0].Cells[1].Value.ToString()).ShowDialog();
                    System.Windows.Forms.MessageBox.Show("Your system state has been successfully restored", "System Restore", MessageBoxButtons.OK);
                }

            }

            if (key == "remove_backup")
            {
                GridControl gc = ((GridControl)backupPanel.Controls["gvBackup"]);
                DataGridView backup = gc.GetDataGrid();
                if (backup.SelectedRows.Count > 0)
                {
                    // Deletes the file at the path in the Backup column, then refills the table so
                    // the entry disappears and the first remaining row, if any, is selected.
                    System.IO.File.Delete(backup.SelectedRows[0].Cells[1].Value.ToString());
                    BackupsFiller.create(gc.Table);
                    if (backup.Rows.Count > 0)
                    {
                        backup.Rows[0].Selected = true;
                    }
                    backup.Refresh();
                }
            }
            //if a serial entered delete button "Register..."
            if (key == "serial_entered")
            {
                // Searches nested controls too, because the button lives inside backupPanel, and
                // removes each PictureBox with that name from its own parent.
                Control[] controls = this.Controls.Find(REGISTER_BUTTON_NAME, true);
                foreach (Control c in controls)
                {
                    if (c is PictureBox)
                        c.Parent.Controls.Remove(c);
                }
            }
        }


        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Gives the page the same 550 by 400 size as the panel built in PrepareBackupsPage.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // BackupPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Name = "BackupPage";
            this.Size = new System.Drawing.Size(550, 400);
            this.ResumeLayout(false);
        }
    }
}
