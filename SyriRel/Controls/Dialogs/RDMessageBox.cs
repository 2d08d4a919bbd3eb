using System.Windows.Forms;

namespace SyriRel.Controls.Dialogs
{
    /// <summary>
    /// Modal message with an OK button.
    /// </summary>
    public class RDMessageBox : YNDialog
    {
        public RDMessageBox() : base(DialogResult.OK)
        {
        }
    }
}
