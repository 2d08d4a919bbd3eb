/*
 * Copies a UTF-16 string out of COM task memory, then frees that memory.
 */
using System;
using System.Runtime.InteropServices;

namespace TaskSchedulerInterop
{
	internal class CoTaskMem
	{
		public static string LPWStrToString(IntPtr lpwstr)
		{
			string tmp = Marshal.PtrToStringUni(lpwstr);
			Marshal.FreeCoTaskMem(lpwstr);
			return tmp;
		}
	}
}
