using System.Drawing;
using System.Windows.Forms;

namespace SyriRel.Controls.Dialogs
{
    /// <summary>
    /// Yes/No question with a "Show this message again" box. VersionChecker records a message as
    /// shown when ShowAgain is false.
    /// </summary>
    public class YNCheckedDialog : YNDialog
    {
        private CheckBox chkShowAgain;

        public YNCheckedDialog()
        {
            this.chkShowAgain = new CheckBox();
            this.chkShowAgain.Text = "Show this message again";
            this.chkShowAgain.Location = new Point(12, 97);
            this.chkShowAgain.AutoSize = true;
            this.Controls.Add(this.chkShowAgain);
        }

        public bool ShowAgain
        {
            get { return chkShowAgain.Checked; }
        }
    }
}
