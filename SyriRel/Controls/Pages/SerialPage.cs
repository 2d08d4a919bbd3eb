/*
 * Builds a page where the user types a three-part product key and submits it for activation.
 * PrepareSerialPage builds a panel with three five-character boxes that pass focus along a chain,
 * a Submit button and a button that opens the registration page, then attaches the panel on the
 * main thread. Pressing Enter in any box, or clicking Submit, joins the three parts with hyphens
 * and passes the result to ActivationContext.Current.ActivateInstance. Message reacts only to
 * enter_serial, which builds the page if needed and empties the boxes.
 */
using Desktop.Components.QueuedTextBox;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using SyriRel.DataStore;
using Xionix.Activation;
using ActivationContext = Xionix.Activation.ActivationContext;

namespace SyriRel.Controls.Pages
{
    public class SerialPage : SyriRelPage
    {
        public delegate void AddPageDelegate();
        private Panel serialPanel;
        /// <summary>
        /// Serialises panel building; SerialPageReady reads the flag under the same lock.
        /// </summary>
        private object draw_page_lock = new object();
        private bool serialPageReady;
        private bool SerialPageReady
        {
            get
            {
                lock (draw_page_lock)
                {
                    return serialPageReady;
                }
            }
        }
        private IContainer components;

        public SerialPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clears the page first, so a newly built panel replaces any earlier one instead of
        /// stacking on top of it.
        /// </summary>
        private void AddSerialPage()
        {
            this.Controls.Clear();
            this.Controls.Add(serialPanel);
        }

        /// <summary>
        /// Neither tests nor sets serialPageReady, so every call builds a fresh panel, and
        /// AddSerialPage swaps it in.
        /// </summary>
        public void PrepareSerialPage()
        {
            lock (draw_page_lock)
            {
                #region Enter product key page

                serialPanel = new Panel();
                serialPanel.Left = 0;
                serialPanel.Top = 0;
                serialPanel.BackColor = System.Drawing.Color.White;
                serialPanel.BackgroundImage = global::SyriRelControls.Resources.activate_background;
                serialPanel.Width = 550;
                serialPanel.Height = 400;
                serialPanel.Controls.Clear();

                Label l2 = new Label();
                l2.Text = "-";
                l2.AutoSize = true;

                Label l3 = new Label();
                l3.Text = "-";
                l3.AutoSize = true;



                // The hyphen labels sit in the gaps between the boxes: box one spans 117 to 182,
                // the first hyphen is at 185 and box two starts at 202.
                l3.Left = 185;
                l2.Left = 270;

                l2.Top = 295;
                l3.Top = 295;

                serialPanel.Controls.Add(l2);
                serialPanel.Controls.Add(l3);

                QueuedTextBox q1 = new QueuedTextBox();
                // Each box takes five characters, so a full key is 5+1+5+1+5 = 17 characters once
                // checkKey adds the hyphens.
                q1.MaxCharacters = 5;
                q1.Top = 294;
                q1.Left = 117;
                q1.Width = 65;
                q1.Name = "q1";

                QueuedTextBox q2 = new QueuedTextBox();
                q2.MaxCharacters = 5;
                q2.Top = 294;
                q2.Left = 202;
                q2.Width = 65;
                q2.Name = "q2";

                QueuedTextBox q3 = new QueuedTextBox();
                q3.MaxCharacters = 5;
                q3.Top = 294;
                q3.Left = 287;
                q3.Width = 65;
                q3.Name = "q3";
                q3.KeyDown += new KeyEventHandler(q3_KeyDown);

                // All three boxes share one KeyDown handler, so Enter in any of them submits the
                // key.
                q1.KeyDown += new KeyEventHandler(q3_KeyDown);
                q2.KeyDown += new KeyEventHandler(q3_KeyDown);


                // Each box's GoNextEvent calls HandleVisit on the next box, and its GoBackEvent
                // calls it on the previous one, linking q1, q2 and q3 in a chain that does not
                // wrap around.
                q1.GoNextEvent += new GoNextEventHandler(q2.HandleVisit);
                q2.GoNextEvent += new GoNextEventHandler(q3.HandleVisit);
                q2.GoBackEvent += new GoBackEventHandler(q1.HandleVisit);
                q3.GoBackEvent += new GoBackEventHandler(q2.HandleVisit);

                Button b = new Button();
                b.Text = "Submit";
                b.Left = 368;
                b.Top = 290;
                b.Click += new EventHandler(b_Click);

                PictureBox pb = new PictureBox();
                pb.Image = global::SyriRelControls.Resources.button_get_licence_key;
                pb.Width = global::SyriRelControls.Resources.button_get_licence_key.Width;
                pb.Height = global::SyriRelControls.Resources.button_get_licence_key.Height;
                pb.Left = 172;
                pb.Top = 157;
                pb.Cursor = Cursors.Hand;
                pb.Click += new EventHandler(b2_Click);

                serialPanel.Controls.Add(pb);

                serialPanel.Controls.Add(q1);
                serialPanel.Controls.Add(q2);
                serialPanel.Controls.Add(q3);
                serialPanel.Controls.Add(b);

                #endregion

                // Uses Invoke, which waits for the UI thread, so the panel is on the page when
                // this method returns; BackupPage uses BeginInvoke instead.
                if (DataStore.Store.MainThreadName == Thread.CurrentThread.Name)
                {
                    AddSerialPage();
                }
                else
                {
                    this.Invoke(new AddPageDelegate(AddSerialPage));
                }
            }

        }

        private void b2_Click(object sender, EventArgs e)
        {
            global::SyriRelControls.LocalHelper.OpenRegistrationPage();
        }


        /// <summary>
        /// Builds the panel when needed and empties all three boxes so that an earlier entry is not
        /// shown again.
        /// </summary>
        private void DrawEnterSerialPage()
        {
            if (!SerialPageReady)
                PrepareSerialPage();
            QueuedTextBox q1 = ((QueuedTextBox)serialPanel.Controls["q1"]);
            QueuedTextBox q2 = ((QueuedTextBox)serialPanel.Controls["q2"]);
            QueuedTextBox q3 = ((QueuedTextBox)serialPanel.Controls["q3"]);
            q1.Text = "";
            q2.Text = "";
            q3.Text = "";
        }

        private void q3_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                checkKey();
            }
        }

        private void b_Click(object sender, EventArgs e)
        {
            checkKey();
        }

        /// <summary>
        /// Example: boxes holding ABCDE, FGHIJ and KLMNO give ABCDE-FGHIJ-KLMNO; three empty boxes
        /// give just the two hyphens.
        /// </summary>
        private void checkKey()
        {
            QueuedTextBox q1 = ((QueuedTextBox)serialPanel.Controls["q1"]);
            QueuedTextBox q2 = ((QueuedTextBox)serialPanel.Controls["q2"]);
            QueuedTextBox q3 = ((QueuedTextBox)serialPanel.Controls["q3"]);
            string serial = q1.Text + "-" + q2.Text + "-" + q3.Text;
            ActivationContext.Current.ActivateInstance(default(ActivationService.Product), serial, Application.StartupPath, false);
        }

        /// <summary>
        /// Only enter_serial is handled; all other keys are ignored.
        /// </summary>
        public override void Message(string key, object e)
        {
            if (key == "enter_serial")
            {
                DrawEnterSerialPage();
            }
        }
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
        /// Gives the page the 550 by 400 size of the serial panel.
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
