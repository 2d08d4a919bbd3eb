using System;
using System.Drawing;
using System.Windows.Forms;

namespace SyriRel.Controls.Dialogs
{
    /// <summary>
    /// Modal question with Yes and No buttons; show returns the button pressed.
    /// </summary>
    public class YNDialog : Form
    {
        protected Label lblText;

        public YNDialog() : this(DialogResult.Yes, DialogResult.No)
        {
        }

        /// <summary>
        /// One button per result, right-aligned along the bottom; the first is the default.
        /// </summary>
        protected YNDialog(params DialogResult[] results)
        {
            this.lblText = new Label();
            this.lblText.Location = new Point(12, 12);
            this.lblText.Size = new Size(356, 76);
            this.Controls.Add(this.lblText);
            for (int i = 0; i < results.Length; i++)
            {
                Button button = new Button();
                button.Text = results[i].ToString();
                button.DialogResult = results[i];
                button.Size = new Size(75, 23);
                button.Location = new Point(380 - 87 * (results.Length - i), 95);
                this.Controls.Add(button);
                if (i == 0)
                {
                    this.AcceptButton = button;
                }
            }
            this.ClientSize = new Size(380, 130);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        public DialogResult show(string title, string text)
        {
            this.Text = title;
            this.lblText.Text = text;
            return this.ShowDialog();
        }
    }
}
