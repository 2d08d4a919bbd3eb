/*
 * Declares interop types for a COM work-item enumerator, a union of trigger-specific data, a
 * property-sheet header with its flags, and public status and week enums. None of these types has
 * a method body. Each struct's field order and sizes decide its native layout, so reordering or
 * retyping a field changes what native code reads.
 */
using System;
using System.Runtime.InteropServices;

using TaskScheduler;

namespace TaskSchedulerInterop
{
	[ComImport, Guid("148BD528-A2AB-11CE-B11F-00AA00530503"),
	 InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IEnumWorkItems
	{
		/// <summary>
		/// PreserveSig returns the HRESULT instead of throwing. Names arrives as a raw pointer, so
		/// the caller must marshal the strings itself and read only Fetched of them.
		/// </summary>
		[PreserveSig]
		int Next([In] uint RequestCount, out IntPtr Names, out uint Fetched);

		void Skip([In] uint Count);

		void Reset();

		void Clone([MarshalAs(UnmanagedType.Interface)] out IEnumWorkItems EnumWorkItems);
	};

	/// <summary>
	/// Every member sits at offset 0, which makes this a union. Only the member matching the
	/// trigger's kind is meaningful. Its size is the largest member's: MonthlyDate, a uint plus a
	/// ushort padded to 8 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	internal struct TriggerTypeData 
	{
		[FieldOffset(0)] public Daily daily;
		[FieldOffset(0)] public Weekly weekly;
		[FieldOffset(0)] public MonthlyDate monthlyDate;
		[FieldOffset(0)] public MonthlyDOW monthlyDOW;
	};

	internal struct Daily
	{
		public ushort DaysInterval;
	}

	internal struct Weekly
	{
		public ushort WeeksInterval;
		public ushort DaysOfTheWeek;
	}

	internal struct MonthlyDate
	{
		public uint Days;
		public ushort Months;
	}

	internal struct MonthlyDOW
	{
		public ushort WhichWeek;
		public ushort DaysOfTheWeek;
		public ushort Months;
	}

	/// <summary>
	/// Sequential layout keeps this order. pszCaption is marshalled as a native string pointer.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct PropSheetHeader 
	{
		public uint dwSize;
		public uint dwFlags;
		public IntPtr hwndParent;
		public IntPtr hInstance;
		public IntPtr hIcon;
		public string pszCaption;
		public uint nPages;
		public uint nStartPage;
		public IntPtr phpage;
		public IntPtr pfnCallback;
		public IntPtr hbmWatermark;
		public IntPtr hplWatermark;
		public IntPtr hbmHeader;
	}

	/// <summary>
	/// Values are single bits combined with |, e.g. PSH_WIZARD | PSH_HEADER = 0x00080020. Since
	/// PSH_DEFAULT is zero, HasFlag(PSH_DEFAULT) is true for any value.
	/// </summary>
	[Flags]
	internal enum PropSheetFlags : uint 
	{
		PSH_DEFAULT       = 0x00000000,
		PSH_PROPTITLE     = 0x00000001,
		PSH_USEHICON      = 0x00000002,
		PSH_USEICONID     = 0x00000004,
		PSH_PROPSHEETPAGE = 0x00000008,
		PSH_WIZARDHASFINISH  = 0x00000010,
		PSH_WIZARD = 0x00000020,
		PSH_USEPSTARTPAGE = 0x00000040,
		PSH_NOAPPLYNOW   = 0x00000080,
		PSH_USECALLBACK  = 0x00000100,
		PSH_HASHELP = 0x00000200,
		PSH_MODELESS = 0x00000400,
		PSH_RTLREADING = 0x00000800,
		PSH_WIZARDCONTEXTHELP = 0x00001000,
		PSH_WIZARD97 = 0x01000000,
		PSH_WATERMARK = 0x00008000,
		PSH_USEHBMWATERMARK = 0x00010000,
		PSH_USEHPLWATERMARK = 0x00020000,
		PSH_STRETCHWATERMARK = 0x00040000,
		PSH_HEADER = 0x00080000,
		PSH_USEHBMHEADER = 0x00100000,
		PSH_USEPAGELANG = 0x00200000
	}
}

namespace TaskScheduler
{
	/// <summary>
	/// Declaration order differs from numeric order: NeverRun (0x41303) lies between Running and
	/// Disabled. Comparisons with &lt; or &gt; follow the numbers.
	/// </summary>
	public enum TaskStatus
	{
		Ready = 0x00041300,
		Running = 0x00041301,
		NotScheduled = 0x00041305,
		// Task has not run
		NeverRun = 0x00041303,
		Disabled = 0x00041302,
		// Task has no future run times
		NoMoreRuns = 0x00041304,
		Terminated = 0x00041306,
		NoTriggers = 0x00041307,
		NoTriggerTime = 0x00041308,
	};

	/// <summary>
	/// Counting starts at 1, so LastWeek is 5 and zero names no member.
	/// </summary>
	public enum WhichWeek:short 
	{
		FirstWeek = 1,
		SecondWeek,
		ThirdWeek,
		FourthWeek,
		LastWeek
	}
}
