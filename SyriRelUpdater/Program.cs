using System;
using System.Windows.Forms;

namespace SyriRelUpdater
{
	internal static class Program
	{
		/// <summary>
		/// The arguments are the links of the update packages, installed in that order.
		/// </summary>
		[STAThread]
		private static void Main(string[] args)
		{
			Application.Run(new UpdateForm(args));
		}
	}
}
