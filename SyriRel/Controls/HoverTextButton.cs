/*
 * A user control that shows a caption label over a background image and switches to a hover image
 * with highlight text when the pointer enters the control or its label. On leave it switches back,
 * unless the button is selected. A click on either the control or the label runs the same steps.
 * If Store.Processing is false, the button marks itself selected and raises SelectEvent; otherwise
 * it shows a wait message. The label covers part of the control and gets its own mouse events, so
 * every enter, leave and click handler exists in pairs with identical bodies.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SyriRel.DataStore;
using SyriRel.RegistryUtility;
using SyriRel.Controls.Dialogs;


namespace SyriRel.Controls
{
	/// <summary>
	/// Summary description for HoverTextButton.
	/// </summary>
	public class HoverTextButton : System.Windows.Forms.UserControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lblText;
		private Image mainImage;
        private HoverButtonStyle buttonStyle;
		private bool selected;
		private Image hoverImage;

        /// <summary>
        /// Regular and Mode have the same value as Selectable (0), and Removable has the same value
        /// as Clickable (1), so comparisons treat each pair as one style. An unassigned buttonStyle
        /// field is 0, so a new button behaves as Selectable.
        /// </summary>
        public enum HoverButtonStyle
        {
            Selectable=0,
            Clickable=1,
            Regular=Selectable,
            Mode=Selectable,
            Removable=Clickable
        }
		public HoverTextButton()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// The MainImage setter also assigns BackgroundImage, so the button starts in its
			// normal look; HoverImage is only stored until it is needed.
			MainImage=SyriRelControls.Resources.button_left;
			HoverImage=SyriRelControls.Resources.button_left_s;
			lblText.ForeColor=Color.FromArgb(102,102,102);
			selected=false;
		}
		/// <summary>
		/// Setting this while the button is selected replaces the hover image on screen until the
		/// next leave or selection change.
		/// </summary>
		public Image MainImage
		{
			get{return mainImage;}
			set{mainImage=value;BackgroundImage=mainImage;}
		}

        public HoverButtonStyle ButtonStyle
        {
            get { return buttonStyle; }
            set { this.buttonStyle = value; }
        }

		/// <summary>
		/// Writes take effect only for the Selectable style; for Clickable the value is dropped and
		/// selected stays false, so every mouse leave restores the normal look. Assigning false
		/// restores the normal image and text colour.
		/// </summary>
		public bool Selected
		{
			 get{return selected;}
			set{
                if (ButtonStyle == HoverButtonStyle.Selectable)
                {
                    selected = value;
                    if (selected)
                    {this.BackgroundImage=hoverImage;
                    lblText.ForeColor = Color.FromArgb(231, 103, 0);
                    }
                    else
                    {this.BackgroundImage=mainImage;
                    lblText.ForeColor=Color.FromArgb(102,102,102);
                    }
                }
			}
		}
		/// <summary>
		/// Storing a new hover image does not repaint; it appears on the next enter, hover or
		/// selection.
		/// </summary>
		public Image HoverImage
		{
			get{ return hoverImage;}
			set{hoverImage=value;}
		}
		public string Caption
		{
			get{ return lblText.Text;}
			set{ lblText.Text=value;}
		}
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

		/// <summary>
		/// MouseHover fires once the pointer rests over the control, after MouseEnter has already
		/// applied the same look.
		/// </summary>
		private void HoverTextButton_MouseHover(object sender, System.EventArgs e)
		{
				this.BackgroundImage=HoverImage;
				lblText.ForeColor=Color.FromArgb(231,103,0);
		}
        
		/// <summary>
		/// A selected button keeps its hover look after the pointer leaves, so the current choice
		/// stays visible.
		/// </summary>
		private void HoverTextButton_MouseLeave(object sender, System.EventArgs e)
		{		
			if(!selected)
			{
				this.BackgroundImage=MainImage;
				lblText.ForeColor=Color.FromArgb(102,102,102);
			}

		}

		#region Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.lblText = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblText
            // 
            this.lblText.AutoSize = true;
            this.lblText.BackColor = System.Drawing.Color.Transparent;
            this.lblText.Font = new System.Drawing.Font("Tahoma", 13F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.lblText.Location = new System.Drawing.Point(26, 6);
            this.lblText.Name = "lblText";
            this.lblText.Size = new System.Drawing.Size(48, 17);
            this.lblText.TabIndex = 0;
            this.lblText.Text = "label1";
            this.lblText.MouseLeave += new System.EventHandler(this.lblText_MouseLeave);
            this.lblText.Click += new System.EventHandler(this.lblText_Click);
            this.lblText.MouseEnter += new System.EventHandler(this.lblText_MouseEnter);
            // 
            // HoverTextButton
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.lblText);
            this.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.Name = "HoverTextButton";
            this.Size = new System.Drawing.Size(165, 29);
            this.MouseLeave += new System.EventHandler(this.HoverTextButton_MouseLeave);
            this.Click += new System.EventHandler(this.HoverTextButton_Click);
            this.MouseHover += new System.EventHandler(this.HoverTextButton_MouseHover);
            this.MouseEnter += new System.EventHandler(this.HoverTextButton_MouseEnter);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

        /// <summary>
        /// Holds the combined subscriber list; it is null while nobody is subscribed.
        /// </summary>
        private SelectEventHandler selectEvent;

        public delegate void SelectEventHandler(object sender, EventArgs e);
        /// <summary>
        /// Custom accessors combine and remove delegates while holding a lock on the instance, so
        /// concurrent subscriptions cannot overwrite each other's changes to selectEvent.
        /// </summary>
        public event SelectEventHandler SelectEvent
        {
            add
            {
                lock (this)
                {
                    selectEvent = (SelectEventHandler)Delegate.Combine(selectEvent, value);
                }
            }
            remove
            {
                lock (this)
                {
                    selectEvent = (SelectEventHandler)Delegate.Remove(selectEvent, value);
                }
            }

        }

        /// <summary>
        /// Clicks on the label area reach the label, not the control, so the label needs the same
        /// selection logic as HoverTextButton_Click.
        /// </summary>
        private void lblText_Click(object sender, EventArgs e)
        {
            if (!Store.Processing)
            {
                Selected = true;
                // Invoking a null delegate would throw, so the event is raised only when at least
                // one handler is attached.
                if (selectEvent != null)
                {
                    selectEvent(this, e);
                }
            }
            else
            {
                new RDMessageBox().show("Please wait", "Please wait for process to complete");
            }
        }

        private void lblText_MouseEnter(object sender, EventArgs e)
        {
            this.BackgroundImage = HoverImage;
            lblText.ForeColor = Color.FromArgb(231, 103, 0);

        }

        private void lblText_MouseLeave(object sender, EventArgs e)
        {
            if (!selected)
            {
                this.BackgroundImage = MainImage;
                lblText.ForeColor = Color.FromArgb(102, 102, 102);
            }
            
        }

        /// <summary>
        /// While Store.Processing is true the button is not selected and SelectEvent is not raised;
        /// a message box asks the user to wait.
        /// </summary>
        private void HoverTextButton_Click(object sender, EventArgs e)
        {
            if (!Store.Processing)
            {
                Selected = true;

                if (selectEvent != null)
                {
                    selectEvent(this, e);
                }
            }
            else
            {
                new RDMessageBox().show("Please wait", "Please wait for process to complete");
            }

        }

        private void HoverTextButton_MouseEnter(object sender, EventArgs e)
        {
            this.BackgroundImage = HoverImage;
            lblText.ForeColor = Color.FromArgb(231, 103, 0);
        }

	}
}
