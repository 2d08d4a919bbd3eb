/*
 * Shows a small wait dialog while a worker thread creates a system restore point through
 * SysRestore.CreatePoint. The Shown handler starts the thread and a 500 ms UI timer. The thread
 * sets the lock-guarded Done flag when it finishes or fails, and each timer tick checks that flag.
 * After the eleventh tick, about 5.5 seconds, the tick aborts the thread and forces Done, so the
 * dialog closes either way.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using Restorer;



namespace SyriRel.Controls.Dialogs
{
    public class SysRestoreForm : Form
    {
        private bool done;
        private int iterations;
        /// <summary>
        /// Kept so the timer tick can abort the worker when it runs too long.
        /// </summary>
        private Thread t;
        private System.Windows.Forms.Label label1;
        private System.ComponentModel.Container components = null;


        public SysRestoreForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        private object doneLock = new object();
        
        /// <summary>
        /// Written by the worker thread and read by the UI timer, so both sides go through
        /// doneLock.
        /// </summary>
        private bool Done
        {
            get
            {
                lock (doneLock)
                {
                    return done;
                }
            }
            set
            {
                lock (doneLock)
                {
                    done = value;
                }
            }
        }

        private void CreateRestore()
        {
            try
            {
                SysRestore.CreatePoint(false);
            }
            catch (Exception)
            {}

            // Reached even when CreatePoint throws, because the exception is swallowed, so the
            // dialog still closes on the next tick.
            Done = true;
        }

        private void SysRestoreForm_Shown(object sender, System.EventArgs e)
        {
            Done = false;
            iterations = 0;

            t = new Thread(new ThreadStart(CreateRestore));
            t.Start();


            System.Windows.Forms.Timer tt = new System.Windows.Forms.Timer();
            tt.Interval = 500;
            tt.Tick += new EventHandler(tt_Tick);
            tt.Enabled = true;
            // The timer is a local and is not added to components, so it is disposed here when the
            // form closes.
            this.FormClosed += delegate { tt.Dispose(); };
        }

        private void tt_Tick(object sender, EventArgs e)
        {
            ++iterations;

            // Counting from 1, the eleventh tick is the first to pass this test: 11 × 500 ms is
            // about 5.5 s after the dialog appeared.
            if (iterations > 10)            
            {
                t.Abort();
                Done = true;
            }

            if (Done)
            {
                ((System.Windows.Forms.Timer)sender).Stop();
                this.Close();
            }
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( SysRestoreForm ) );
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point( 92, 22 );
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size( 151, 13 );
            this.label1.TabIndex = 0;
            this.label1.Text = "Creating system restore point...";
            // 
            // SysRestoreForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size( 350, 58 );
            this.Controls.Add( this.label1 );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ( ( System.Drawing.Icon )( resources.GetObject( "$this.Icon" ) ) );
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SysRestoreForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Please wait..";
            this.Shown += new System.EventHandler( this.SysRestoreForm_Shown );
            this.ResumeLayout( false );
            this.PerformLayout();

        }
        #endregion
    }
}
