using System;

namespace SyriRel.Controls
{
	/// <summary>
	/// Summary description for MenuEventArgs.
	/// </summary>
	public class MenuEventArgs:EventArgs
	{
		/// <summary>
		/// Holds the Tag key of the chosen menu button.
		/// </summary>
		private string key;
		public string Key
		{
			get { return key; }
			set { key = value; }
		}

		public MenuEventArgs(string key)
		{
			this.Key = key;
		}
	}
}
