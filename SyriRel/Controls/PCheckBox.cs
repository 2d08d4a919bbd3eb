using System;
using System.Drawing;
using System.Windows.Forms;

namespace SyriRel.Controls
{
	/// <summary>
	/// Check box drawn with the checkbox_checked and checkbox_empty images and a caption. A click
	/// anywhere on it flips Check and raises ChangeEvent.
	/// </summary>
	public class PCheckBox : System.Windows.Forms.UserControl
	{
		private bool check;
		private string caption = "";

		public delegate void ChangeEventHandler(object sender, EventArgs e);
		public event ChangeEventHandler ChangeEvent;

		public PCheckBox()
		{
			this.Height = 20;
			this.Cursor = Cursors.Hand;
			this.DoubleBuffered = true;
			this.Font = new Font("Tahoma", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
			this.Click += new EventHandler(PCheckBox_Click);
		}

		public string Caption
		{
			get { return caption; }
			set { caption = value; Invalidate(); }
		}

		public bool Check
		{
			get { return check; }
			set { check = value; Invalidate(); }
		}

		private void PCheckBox_Click(object sender, EventArgs e)
		{
			Check = !check;
			if (ChangeEvent != null)
			{
				ChangeEvent(this, e);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Image box = check ? SyriRelControls.Resources.checkbox_checked : SyriRelControls.Resources.checkbox_empty;
			e.Graphics.DrawImage(box, 0, (Height - box.Height) / 2, box.Width, box.Height);
			TextRenderer.DrawText(e.Graphics, caption, Font, new Rectangle(box.Width + 4, 0, Width - box.Width - 4, Height), ForeColor, TextFormatFlags.VerticalCenter);
		}
	}
}
