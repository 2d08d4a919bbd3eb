/*
 * Builds and shows a modal prompt in code, with a label, a text box prefilled from value, and OK
 * and Cancel buttons. The text is copied back into value whatever button closed the form. An empty
 * result shows an error box and returns No in place of the form's result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SyriRel.Controls.Dialogs;

namespace UIUtility
{
    public class InputBox
    {
        public static DialogResult Show(string title, string promptText, ref string value)
        {
            Form form = new Form();
            // Uses the running executable's own icon for the form.
            form.Icon = System.Drawing.Icon.ExtractAssociatedIcon(System.Windows.Forms.Application.ExecutablePath);
            Label label = new Label();
            TextBox textBox = new TextBox();
            Button buttonOk = new Button();
            Button buttonCancel = new Button();

            form.Text = title;
            label.Text = promptText;
            textBox.Text = value;
            buttonOk.Text = "OK";
            buttonCancel.Text = "Cancel";
            buttonOk.DialogResult = DialogResult.OK;
            buttonCancel.DialogResult = DialogResult.Cancel;

            label.SetBounds(9, 20, 372, 13);
            textBox.SetBounds(12, 36, 372, 20);
            buttonOk.SetBounds(228, 72, 75, 23);
            buttonCancel.SetBounds(309, 72, 75, 23);

            label.AutoSize = true;
            textBox.Anchor |= AnchorStyles.Right;
            buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            form.ClientSize = new Size(396, 107);
            form.Controls.AddRange(new Control[] { label, textBox, buttonOk, buttonCancel });
            // Client width is at least 300 and grows to fit the auto-sized label. For example, a
            // label whose Right is 390 gives a width of 400. The right-anchored text box and
            // buttons follow that change.
            form.ClientSize = new Size(Math.Max(300, label.Right + 10), form.ClientSize.Height);
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.MinimizeBox = false;
            form.MaximizeBox = false;
            form.AcceptButton = buttonOk;
            form.CancelButton = buttonCancel;

            DialogResult dialogResult = form.ShowDialog();
            // Read before Dispose, since the text box is disposed together with the form.
            value = textBox.Text;
            form.Icon.Dispose();
            form.Dispose();
			// This check also runs after Cancel, so cancelling with an empty box returns No, not
			// Cancel.
			if (value == "")
			{
				(new RDMessageBox()).show("Error","Keyword can not be empty");
				return DialogResult.No;
			}
            return dialogResult;
        }
    }
}
