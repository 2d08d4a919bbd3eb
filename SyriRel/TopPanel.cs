using System;
using System.Drawing;
using System.Windows.Forms;
using SyriRel.Controls;
using SyriRel.Controls.Pages;

namespace SyriRel
{
    /// <summary>
    /// The strip above the menu of the borderless main window. Its close and minimize buttons are
    /// the only way to close or minimize the window.
    /// </summary>
    public class TopPanel : UserControl, IMessageHandler
    {
        private HoverButton btnMinimize;
        private HoverButton btnClose;
        private ToolTip toolTip;

        public TopPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The strip shows no page state, so no message changes it.
        /// </summary>
        public void Message(string key, object e)
        {
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.ParentForm.Close();
        }

        private void btnMinimize_Click(object sender, EventArgs e)
        {
            this.ParentForm.WindowState = FormWindowState.Minimized;
        }

        private void InitializeComponent()
        {
            this.btnMinimize = new HoverButton();
            this.btnClose = new HoverButton();
            this.toolTip = new ToolTip();
            this.SuspendLayout();
            this.btnMinimize.MainImage = global::SyriRelControls.Resources.button_minimize;
            this.btnMinimize.HoverImage = global::SyriRelControls.Resources.button_minimize;
            this.btnMinimize.Cursor = Cursors.Hand;
            this.btnMinimize.Size = this.btnMinimize.MainImage.Size;
            this.btnMinimize.Location = new Point(563 - 2 * (this.btnMinimize.Width + 6), 6);
            this.btnMinimize.Name = "btnMinimize";
            this.btnMinimize.Click += new EventHandler(this.btnMinimize_Click);
            this.toolTip.SetToolTip(this.btnMinimize, global::SyriRelControls.Resources.hint_8);
            this.btnClose.MainImage = global::SyriRelControls.Resources.button_close;
            this.btnClose.HoverImage = global::SyriRelControls.Resources.button_close;
            this.btnClose.Cursor = Cursors.Hand;
            this.btnClose.Size = this.btnClose.MainImage.Size;
            this.btnClose.Location = new Point(563 - (this.btnClose.Width + 6), 6);
            this.btnClose.Name = "btnClose";
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            this.toolTip.SetToolTip(this.btnClose, global::SyriRelControls.Resources.hint_7);
            this.AutoScaleMode = AutoScaleMode.None;
            this.Controls.Add(this.btnMinimize);
            this.Controls.Add(this.btnClose);
            this.Name = "TopPanel";
            this.Size = new Size(563, 33);
            this.ResumeLayout(false);
        }
    }
}
