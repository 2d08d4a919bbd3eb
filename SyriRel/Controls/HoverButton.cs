using System;
using System.Drawing;
using System.Windows.Forms;

namespace SyriRel.Controls
{
	/// <summary>
	/// Image button of the top menu: shows HoverImage while the mouse is over it and while it is
	/// selected, MainImage otherwise, like HoverTextButton does.
	/// </summary>
	public class HoverButton : System.Windows.Forms.UserControl
	{
		private Image mainImage;
		private Image hoverImage;
		private bool selected;

		public HoverButton()
		{
			this.BackgroundImageLayout = ImageLayout.None;
			this.MouseEnter += new EventHandler(HoverButton_MouseEnter);
			this.MouseLeave += new EventHandler(HoverButton_MouseLeave);
		}

		public Image MainImage
		{
			get { return mainImage; }
			set { mainImage = value; if (!selected) BackgroundImage = mainImage; }
		}

		public Image HoverImage
		{
			get { return hoverImage; }
			set { hoverImage = value; }
		}

		public bool Selected
		{
			get { return selected; }
			set { selected = value; BackgroundImage = selected ? hoverImage : mainImage; }
		}

		private void HoverButton_MouseEnter(object sender, EventArgs e)
		{
			this.BackgroundImage = hoverImage;
		}

		private void HoverButton_MouseLeave(object sender, EventArgs e)
		{
			if (!selected)
			{
				this.BackgroundImage = mainImage;
			}
		}
	}
}
