/*
 * Builds a vertical column of hover buttons, one per key and title pair, and keeps at most one of
 * them selected. A click marks the clicked button as the selected one and raises SelectButton with
 * that button's key. Message lets other code either rename a button by its caption or select a
 * button by its key, and that path does not raise SelectButton. InitWithItems must run before
 * clicks or messages can find any buttons.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using SyriRel.Controls.Pages;

namespace SyriRel.Controls
{
	/// <summary>
	/// Summary description for LeftPanel.
	/// </summary>
	public class LeftPanel : System.Windows.Forms.UserControl, IMessageHandler
	{
		public delegate void SelectEventHandler(object sender, MenuEventArgs e);
		public event SelectEventHandler SelectButton;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public LeftPanel()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Layout in pixels: the first button sits at y=108, and each later one is 41 lower, so the
		/// third button (i=2) is at 108+82=190.
		/// </summary>
		protected const int kFirstTopPosition = 108;
		protected const int kLeftPosition = 22;
		protected const int kTopStep = 41;
		/// <summary>
		/// Titles are matched to keys by index, so titles needs at least keys.Length entries or the
		/// loop throws. Clearing Controls first lets a repeat call replace the earlier buttons.
		/// </summary>
		public void InitWithItems(string[] keys, string[] titles, HoverTextButton.HoverButtonStyle style)
		{
			Controls.Clear();

			int topPos = kFirstTopPosition;
			for (int i = 0; i < keys.Length; ++i)
			{
				HoverTextButton btn = new HoverTextButton();
				btn.Left = kLeftPosition;
				btn.Top = topPos;
				btn.Caption = titles[i];
				btn.Tag = keys[i];
				btn.ButtonStyle = style;
				topPos += kTopStep;
				btn.SelectEvent += new HoverTextButton.SelectEventHandler(btn_SelectEvent);
				// With the Mode style, the first button starts out selected.
				if (style == HoverTextButton.HoverButtonStyle.Mode &&
					i == 0)
				{
					btn.Selected = true;
				}
				Controls.Add(btn);
			}
		}

		/// <summary>
		/// The button's Tag holds its key, so the event reports the key rather than the visible
		/// caption.
		/// </summary>
		private void btn_SelectEvent(object sender, EventArgs e)
		{
			HoverTextButton sendBtn = (HoverTextButton)sender;
			string key = (string)sendBtn.Tag;

			foreach (Control c in Controls)
			{
				if (c is HoverTextButton)
				{
					(c as HoverTextButton).Selected = c == sendBtn;
				}
			}
			sendBtn.Selected = true;

			if (SelectButton != null)
			{
				SelectButton(this, new MenuEventArgs(key));
			}
		}

		#region IMessageHandler Members

		/// <summary>
		/// For "swap_caption", the payload is a string array: every button whose caption equals
		/// element 0 is renamed to element 1. Any other key is taken as the key of the button to
		/// select.
		/// </summary>
		public void Message(string key, object e)
		{
			if (key == "swap_caption")
			{
				String[] captions = (String[])e;
				foreach( Control c in Controls ) 
				{
					if (c is HoverTextButton && 
						((c as HoverTextButton).Caption == captions[0]))
					{
						(c as HoverTextButton).Caption = captions[1];
					}
				}
			}
			else
			{
				SelectProgrammatically(key);
			}
		}

		/// <summary>
		/// Selects the button whose Tag equals key and clears all the others. An unknown key leaves
		/// no button selected.
		/// </summary>
		private void SelectProgrammatically(string key)
		{
			foreach (Control c in Controls)
			{
				if (c is HoverTextButton)
				{					
					if (((string)c.Tag) == key)					
						(c as HoverTextButton).Selected = true;
					else
						(c as HoverTextButton).Selected = false;
				}
			}

		}
		#endregion

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			//
			// LeftPanel
			//
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackgroundImage = SyriRelControls.Resources.left_panel;
			this.Font = new Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(204)));
			this.Name = "LeftPanel";
			this.Size = new System.Drawing.Size(187, 500);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
