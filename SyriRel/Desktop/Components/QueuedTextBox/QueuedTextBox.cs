/*
 * An upper-case text box that keeps only letters and digits, holds at most MaxCharacters of them
 * and hands any overflow to a neighbour through GoNextEvent, so a row of boxes acts as one field
 * split into chunks. Typing, pasting, and arrow or Backspace keys at either end raise GoNextEvent
 * or GoBackEvent with a direction and the text to carry over. HandleVisit is the receiving side
 * and takes the same sender and argument pair the events are raised with. The paste_done flag lets
 * the key handler set already-filtered text without the TextChanged handler processing it again.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Desktop.Components.QueuedTextBox
{
	public class QueuedTextBox : TextBox
	{
        /// <summary>
        /// Set only around the long-paste assignment so the TextChanged it raises skips its
        /// filtering; that handler clears it.
        /// </summary>
        private bool paste_done = false;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Per-box capacity, 5 unless MaxCharacters is set.
        /// </summary>
        private int maxCharacters = 5;

		public QueuedTextBox()
		{
			InitializeComponent();
            TextChanged += new EventHandler(QueuedTextBox_TextChanged);
            CharacterCasing = CharacterCasing.Upper;
            KeyDown += new KeyEventHandler(QueuedTextBox_KeyDown);
		}

        private void QueuedTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Back ||
                e.KeyCode == Keys.Left ||
                e.KeyCode == Keys.Down)
            {
                // Acts only with the caret at position 0 and nothing selected, so Backspace or
                // Left inside the text still edits or moves normally.
                if (SelectionLength == 0 && SelectionStart == 0)
                {
                    if(GoBackEvent != null)
                        GoBackEvent(this,
                            new QueuedTextBoxEventArgs
                            (QueuedTextBoxDirection.Backward, ""));
                }
            }
            else if (e.KeyCode == Keys.Right ||
                e.KeyCode == Keys.Up)
            {
                // Right or Up moves on only when the caret sits after the last allowed character,
                // and it carries no text.
                if (SelectionStart == MaxCharacters )
                {
                    if (GoNextEvent != null)
                        GoNextEvent(this, new QueuedTextBoxEventArgs(QueuedTextBoxDirection.Forward, ""));
                }
            }
            else if (SelectionLength == 0 && Text.Length == MaxCharacters &&
                e.KeyCode != Keys.Delete && e.KeyCode != Keys.Home && e.KeyCode != Keys.End)
            {
                // A full box with nothing selected swallows further typing; Delete, Home and End
                // still work, and typing over a selection is still allowed.
                e.SuppressKeyPress = true;
            }

            // Checked after the chain above, so a paste is handled even in a full box.
            if (e.Control && e.KeyCode == Keys.V && Clipboard.ContainsText())
            {
                //First, check and remove invalid characters from pasted text.
                var t = this.Text;
                // The clipboard text replaces the selection, if any, before filtering. Example: "AB",
                // caret 1, clipboard "12-345" gives "A12345B"; this box keeps "A1234" and "5B"
                // goes to the next.
                t = t.Substring(0, this.SelectionStart) + Clipboard.GetText() + t.Substring(this.SelectionStart + this.SelectionLength);

                var newText = "";

                for (int i = 0; i < t.Length; i++)
                {
                    if (char.IsLetterOrDigit(t[i]))
                        newText += t[i];
                }

                //Second, chop new string into appropriate chunks

                if (newText.Length > 5)
                {
                    // With the flag set, the TextChanged raised by this assignment returns early,
                    // so the already-filtered text is not filtered again and that handler raises
                    // no GoNextEvent of its own.
                    paste_done = true;
                    this.Text = newText.Substring(0, 5);
                    // Text equal to the old one raises no TextChanged to clear the flag.
                    paste_done = false;

                    if (GoNextEvent != null)
                        GoNextEvent(this, new QueuedTextBoxEventArgs(QueuedTextBoxDirection.Forward, newText.Substring(5)));
                }
                else
                {
                    // At most five characters: this assignment goes through the normal TextChanged
                    // filtering, and the caret moves to the end.
                    this.Text = newText;
                    this.SelectionStart = this.Text.Length;
                }

                e.SuppressKeyPress = true;
            }

        }

        private void changed(string newText)
        {
            string d = "";

            for (int i = 0; i < newText.Length; i++)
            {
                if (Char.IsLetterOrDigit(newText[i]))
                    d += newText[i];
            }

            string q = "";
            int savePos = SelectionStart;

            if (d.Length > MaxCharacters)
            {
                q = d.Substring(MaxCharacters);
                Text = d.Substring(0, MaxCharacters);
            }
            else
                Text = d;
            
            if (Text.Length == MaxCharacters)
            {
                if (GoNextEvent != null)
                    GoNextEvent(this, new QueuedTextBoxEventArgs(QueuedTextBoxDirection.Forward, q));
            }
            this.SelectionStart = savePos;
        }

        /// <summary>
        /// Puts incoming text in front of the current text, filters and caps it, and forwards the
        /// overflow. Example with MaxCharacters 5: "5B" arriving at "CD" gives "5BCD", which is not
        /// full, so the caret is restored and all text selected; "5B" arriving at "CDEF" gives
        /// "5BCDE" and forwards "F".
        /// </summary>
        private void changed(string newText, string oldText)
        {
            // Measured before the concatenation: when nothing is incoming, a full box does not
            // pass the visit on, so an empty forward stops at the first full box.
            bool emptyText = newText.Length == 0;

            newText += oldText;
            string d = "";

            for (int i = 0; i < newText.Length; i++)
            {
                if (Char.IsLetterOrDigit(newText[i]))
                    d += newText[i];
            }

            string q = "";
            int savePos = SelectionStart;

            if (d.Length > MaxCharacters)
            {
                q = d.Substring(MaxCharacters);
                Text = d.Substring(0, MaxCharacters);
            }
            else
                Text = d;
            
            if (Text.Length == MaxCharacters && !emptyText)
            {
                if (GoNextEvent != null)
                    GoNextEvent(this, new QueuedTextBoxEventArgs(QueuedTextBoxDirection.Forward, q));
            }
            else
            {
                this.SelectionStart = savePos;
                this.SelectAll();
            }
        }


        private void QueuedTextBox_TextChanged(object sender, EventArgs e)
        {
            if (paste_done)
            {
                paste_done = false;
                return;
            }

            string d = "";

            for (int i = 0; i < Text.Length; i++ )
            {
                if (Char.IsLetterOrDigit(Text[i]))
                    d += Text[i];
            }

            string q = "";

            // The caret is saved before Text is reassigned and restored afterwards, so filtering
            // does not move it. Example with MaxCharacters 5: "AB-CDEF" filters to "ABCDEF", keeps
            // "ABCDE" and forwards "F".
            int savePos = SelectionStart;
            if ( d.Length > MaxCharacters )
            {
                q = d.Substring( MaxCharacters );
                Text = d.Substring( 0, MaxCharacters );
            }
            else
                Text = d;

            if ( Text.Length == MaxCharacters )
            {
                if ( GoNextEvent != null )
                    GoNextEvent( this, new QueuedTextBoxEventArgs( QueuedTextBoxDirection.Forward, q ) );
            }

            this.SelectionStart = savePos;
        }


        public int MaxCharacters
        {
            get
            {
                return maxCharacters;
            }
            set
            {
                // Zero or negative values are ignored and the previous limit stays.
                if (value > 0 && value != maxCharacters)
                {
                    maxCharacters = value;
                }
            }
        }

		#region Events

        public event GoNextEventHandler GoNextEvent;
        public event GoBackEventHandler GoBackEvent;

		public void HandleVisit(object sender, QueuedTextBoxEventArgs e)
		{
            // Forward: the incoming text is merged in front of this box's text and the caret is
            // placed just after it. Backward: the caret goes to the end, so editing resumes after
            // this box's last character.
            if (e.Direction == QueuedTextBoxDirection.Forward)
            {
                Focus();
                changed(e.DataToInsert, Text);
                SelectionStart = e.DataToInsert.Length;
            }
            else
            {
                Focus();
                SelectionStart = Text.Length;
            }
		}

		#endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
        }
		#endregion
	}
}
