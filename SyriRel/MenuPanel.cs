/*
 * Shows a row of four image buttons that act as tabs for scan, backup, startup and settings. Each
 * button's Tag holds its tab key. A click checks Store.Processing and either shows a wait message
 * or calls SelectTab. SelectTab marks the matching button selected, clears the others and raises
 * SelectButton with the key. The SelectButton event keeps its subscribers in a delegate field that
 * is updated with a compare-and-swap loop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Microsoft.Win32;
using System.Windows.Forms;
using SyriRel.Controls.Dialogs;
using SyriRel.DataStore;
using SyriRel.Controls;

namespace SyriRel
{
    public class MenuPanel : UserControl
    {
        public delegate void SelectEventHandler(object sender, SyriRel.Controls.MenuEventArgs e);
        /// <summary>
        /// Backing field for the SelectButton event; it is null while nothing is subscribed.
        /// </summary>
        private SelectEventHandler selectButtonHandlers;
        private System.ComponentModel.IContainer components;
        private SyriRel.Controls.HoverButton btnScan;
        private SyriRel.Controls.HoverButton btnBackup;
        private SyriRel.Controls.HoverButton btnStartup;
        private SyriRel.Controls.HoverButton btnSettings;

        public MenuPanel()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            this.BackColor = Color.FromArgb(231, 103, 0);

            // These tags are the keys SelectTab compares against and passes on in MenuEventArgs.
            btnBackup.Tag = "backup_tab";
            btnScan.Tag = "scan_tab";
            btnStartup.Tag = "startup_tab";
            btnSettings.Tag = "settings_tab";
        }
               

        
        /// <summary>
        /// Skips the Store.Processing check that the button clicks make, so code can switch tabs
        /// while work is running.
        /// </summary>
        public void SelectTabProgrammatically(string key)
        {
            SelectTab(key);
        }


        private void SelectTab(string key)
        {
            // Only HoverButton children take part, and the string comparison is exact. Example:
            // backup_tab selects btnBackup and deselects the other three; an unknown key deselects
            // all four and the event still fires.
            foreach (Control control in this.Controls)
            {
                if (control is HoverButton)
                {
                    (control as HoverButton).Selected = ((string)control.Tag == key);
                }
            }

            // Fire the event
            if (selectButtonHandlers != null && key != "")
            {
                // An empty key only clears the selection; it does not raise the event.
                selectButtonHandlers(this, new MenuEventArgs(key));
            }
        }


        public event SelectEventHandler SelectButton
        {
            // Reads the current list, builds a combined one and swaps it in only if the field
            // still holds what was read. If another thread changed the field first, the loop
            // retries with the new value, so no subscription is lost.
            add
            {
                SelectEventHandler handler = selectButtonHandlers;
                SelectEventHandler comparand;
                do
                {
                    comparand = handler;
                    handler = System.Threading.Interlocked.CompareExchange<SelectEventHandler>(ref selectButtonHandlers, (SelectEventHandler)Delegate.Combine(comparand, value), comparand);
                }
                while (handler != comparand);
            }
            // Uses the same retry loop as add, with Delegate.Remove; removing a handler that is
            // not subscribed leaves the list unchanged.
            remove
            {
                SelectEventHandler handler = selectButtonHandlers;
                SelectEventHandler comparand;
                do
                {
                    comparand = handler;
                    handler = System.Threading.Interlocked.CompareExchange<SelectEventHandler>(ref selectButtonHandlers, (SelectEventHandler)Delegate.Remove(comparand, value), comparand);
                }
                while (handler != comparand);
            }
        }
      

        #region Controls

        /// <summary>
        /// Tab clicks are refused while Store.Processing is true, and a wait message is shown
        /// instead; the other three click handlers follow the same pattern with their own keys.
        /// </summary>
        private void btnScan_Click(object sender, EventArgs e)
        {
            if (!Store.Processing)
            {
                SelectTab("scan_tab");
            }
            else
            {
                new RDMessageBox().show("Please wait", "Please wait for process to complete");
            }
        }

        private void btnBackup_Click(object sender, EventArgs e)
        {
            if (!Store.Processing)
            {
                SelectTab("backup_tab");
            }
            else
            {
                new RDMessageBox().show("Please wait", "Please wait for process to complete");
            }
        }

        private void btnStartup_Click(object sender, EventArgs e)
        {
            if (!Store.Processing)
            {
                SelectTab("startup_tab");
            }
            else
            {
                new RDMessageBox().show("Please wait", "Please wait for process to complete");
            }
        }

        private void btnSettings_Click(object sender, EventArgs e)
        {
            if (!Store.Processing)
            {
                SelectTab("settings_tab");
            }
            else
            {
                new RDMessageBox().show("Please wait", "Please wait for process to complete");
            }
        }

        #endregion

        #region Component Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnSettings = new SyriRel.Controls.HoverButton();
            this.btnStartup = new SyriRel.Controls.HoverButton();
            this.btnBackup = new SyriRel.Controls.HoverButton();
            this.btnScan = new SyriRel.Controls.HoverButton();
            this.SuspendLayout();
            // 
            // btnSettings
            // 
            this.btnSettings.BackgroundImage = global::SyriRelControls.Resources.button_settings;
            this.btnSettings.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnSettings.HoverImage = global::SyriRelControls.Resources.button_settings_s;
            this.btnSettings.Location = new System.Drawing.Point(413, 23);
            this.btnSettings.MainImage = global::SyriRelControls.Resources.button_settings;
            this.btnSettings.Name = "btnSettings";
            this.btnSettings.Selected = false;
            this.btnSettings.Size = new System.Drawing.Size(130, 27);
            this.btnSettings.TabIndex = 3;
            this.btnSettings.Click += new System.EventHandler(this.btnSettings_Click);
            // 
            // btnStartup
            // 
            this.btnStartup.BackgroundImage = global::SyriRelControls.Resources.button_startup;
            this.btnStartup.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnStartup.HoverImage = global::SyriRelControls.Resources.button_startup_s;
            this.btnStartup.Location = new System.Drawing.Point(281, 23);
            this.btnStartup.MainImage = global::SyriRelControls.Resources.button_startup;
            this.btnStartup.Name = "btnStartup";
            this.btnStartup.Selected = false;
            this.btnStartup.Size = new System.Drawing.Size(130, 27);
            this.btnStartup.TabIndex = 2;
            this.btnStartup.Click += new System.EventHandler(this.btnStartup_Click);
            // 
            // btnBackup
            // 
            this.btnBackup.BackgroundImage = global::SyriRelControls.Resources.button_backup;
            this.btnBackup.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnBackup.HoverImage = global::SyriRelControls.Resources.button_backup_s;
            this.btnBackup.Location = new System.Drawing.Point(149, 23);
            this.btnBackup.MainImage = global::SyriRelControls.Resources.button_backup;
            this.btnBackup.Name = "btnBackup";
            this.btnBackup.Selected = false;
            this.btnBackup.Size = new System.Drawing.Size(130, 27);
            this.btnBackup.TabIndex = 1;
            this.btnBackup.Click += new System.EventHandler(this.btnBackup_Click);
            // 
            // btnScan
            // 
            this.btnScan.BackgroundImage = global::SyriRelControls.Resources.button_scan;
            this.btnScan.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnScan.HoverImage = global::SyriRelControls.Resources.button_scan_s;
            this.btnScan.Location = new System.Drawing.Point(17, 23);
            this.btnScan.MainImage = global::SyriRelControls.Resources.button_scan;
            this.btnScan.Name = "btnScan";
            this.btnScan.Selected = false;
            this.btnScan.Size = new System.Drawing.Size(130, 27);
            this.btnScan.TabIndex = 0;
            this.btnScan.Click += new System.EventHandler(this.btnScan_Click);
            // 
            // MenuPanel
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.btnSettings);
            this.Controls.Add(this.btnStartup);
            this.Controls.Add(this.btnBackup);
            this.Controls.Add(this.btnScan);
            this.Name = "MenuPanel";
            this.Size = new System.Drawing.Size(563, 50);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
