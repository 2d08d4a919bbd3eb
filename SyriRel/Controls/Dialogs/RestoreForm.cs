using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using SyriRel.Backup;

namespace SyriRel.Controls.Dialogs
{
    /// <summary>
    /// Wait dialog that restores one .rdbz backup on a worker thread, the way SysRestoreForm runs
    /// its work, and closes when the worker finishes.
    /// </summary>
    public class RestoreForm : Form
    {
        private string backupFile;
        private Thread t;

        public RestoreForm(string backupFile)
        {
            this.backupFile = backupFile;
            Label label1 = new Label();
            label1.AutoSize = true;
            label1.Location = new Point(92, 22);
            label1.Text = "Restoring registry backup...";
            this.Controls.Add(label1);
            this.ClientSize = new Size(350, 58);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Please wait..";
            this.Shown += new EventHandler(this.RestoreForm_Shown);
        }

        private void RestoreForm_Shown(object sender, EventArgs e)
        {
            t = new Thread(new ThreadStart(delegate { Backuper.restore(backupFile); }));
            t.Start();

            System.Windows.Forms.Timer tt = new System.Windows.Forms.Timer();
            tt.Interval = 500;
            tt.Tick += new EventHandler(tt_Tick);
            tt.Enabled = true;
        }

        private void tt_Tick(object sender, EventArgs e)
        {
            if (!t.IsAlive)
            {
                ((System.Windows.Forms.Timer)sender).Stop();
                this.Close();
            }
        }
    }
}
