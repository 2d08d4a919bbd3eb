/*
 * When first shown, the dialog calls LogSender.Send on the UI thread, then closes itself once that
 * call returns.
 */
using System;
using System.Windows.Forms;
using PushAPTInformer;

namespace SyriRel.Controls.Dialogs
{
    public partial class SendingForm : Form
    {
        public SendingForm()
        {
            InitializeComponent();
        }

        private void SendingForm_Shown( object sender, EventArgs e )
        {
            LogSender.Send();

            Close();
        }
    }
}
