using System.Runtime.InteropServices;

namespace TaskSchedulerInterop
{
	/// <summary>
	/// Class to assist with the display of property sheets
	/// </summary>
	internal class PropertySheetDisplay
	{
		/// <summary>
		/// Binds comctl32 PropertySheet; the header is passed by reference and the raw result is
		/// returned.
		/// </summary>
		[DllImport("comctl32.dll", EntryPoint = "PropertySheet")]
		public static extern int PropertySheet([In, MarshalAs(UnmanagedType.Struct)] ref PropSheetHeader psh);
 
	}
}
