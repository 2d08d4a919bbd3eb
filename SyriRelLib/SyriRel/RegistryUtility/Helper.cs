using System;
using System.Security;
using System.Text;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace SyriRel.RegistryUtility
{
    public class Helper
    {
        /// <summary>
        /// Kiem tra đối tượng có null ko
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static bool checkNull(object o)
        {
            // Returns true when o is NOT null.
            return (!(o == null)) ? true : false;
        }
        /// <summary>
        /// Kiem tra số có giá trị là NULL hoặc là chuỗi rỗng hay ko
        /// </summary>
        /// <param name="s">Số cần kiểm tra</param>
        /// <returns>Trả về true nếu số đó ko NULL và ko rỗng. Ngược lại trả về false</returns>
        public static bool checkString(string s)
        {
            // True only for a non-null, non-empty string.
            if ( checkNull( s) && ( s != "") )
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Kiem tra 1 chuỗi có được khởi tạo bằng chữ số hoặc chữ cái trong chuỗi chars không
        /// </summary>
        /// <param name="s">Chuỗi cần kiếm tra</param>
        /// <param name="chars">Chuỗi chữ số hoặc chữ cái</param>
        /// <returns>Trả về true nếu s được khởi tạo từ chars. Ngược lại trả về false</returns>
        static bool ContainsOnly(string s, string chars)
        {
            for ( var i = 0; i < s.Length; i++ )
            {
                if (!chars.Contains(s.Substring(i, 1)))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Kiem tra tính hợp lệ của 1 serial
        /// </summary>
        /// <param name="s">Serial cần kiểm tra</param>
        /// <returns>Trả về true nếu serial là hợp lệ, ngược lại trả về false.</returns>
        public static bool CheckSerial(string s)
        {
            if (s == null)
            {
                return false;
            }
            else if (s.Length != 17)
            {
                return false;
            }
            string numbers = "2468bdgjmprtwy";
            numbers += numbers.ToUpper();
            string letters = "3579cfhknqsvxz";
            letters += letters.ToUpper();
            // Ki?m tra v? trí các ký t? '-' có phù h?p ko
            if (s[5] != '-' || s[11] != '-')
            {
                return false;
            }
            // Valid only as 17 chars: 5 from letters, '-', 5 from numbers, '-', 5 from letters,
            // either case. Example shape: "3579c-2468b-fhknq".
            return ( ContainsOnly( s.Substring(0, 5), letters ) && ContainsOnly( s.Substring(6, 5), numbers ) && ContainsOnly( s.Substring(12,5), letters )  ) ? true : false;
        }
        public static void StartProcess(string name, string param)
        {
            Process myProcess = new Process();
            myProcess.StartInfo.FileName = name;
            myProcess.StartInfo.Arguments = param;
            // Shell execute lets name be a document or URL as well as an executable.
            myProcess.StartInfo.UseShellExecute = true;
            myProcess.Start();
        }
        public static void KillProcess(string name)
        {
            // Kills every process whose name matches exactly; names are compared without the
            // ".exe" extension.
            Process[] AllProcesses = Process.GetProcesses();

            foreach (Process next in AllProcesses)
            {
                try
                {
                    if (next.ProcessName == name)
                    {
                        next.Kill();
                    }
                }
                catch (InvalidOperationException)
                {
                    // Under Mono a process that has exited since the list was taken throws here.
                }
            }
        }

        public static bool IsRunning(string name)
        {
            Process[] AllProcesses = Process.GetProcesses();

            foreach (Process next in AllProcesses)
            {
                try
                {
                    if (next.ProcessName == name)
                    {
                        return true;
                    }
                }
                catch (InvalidOperationException)
                {
                    // Under Mono a process that has exited since the list was taken throws here.
                }
            }

            return false;
        }

        public static string GetStringValueFromRegistry(string name)
        {
            try
            {
                // Any failure, including a missing key or a non-string value, returns an empty
                // string; a missing value returns null.
                using (Microsoft.Win32.RegistryKey _key = RegistryUtil.GetWritableKey("HKLM\\Software\\SyriRel"))
                    return (string)_key.GetValue(name);
            }
            catch ( Exception )
            {
                return "";
            }
        }

         
        #region WindowsController
        /// <summary>
        /// Specifies which operation to perform.
        /// </summary>
        public enum RestartOptions
        {
            /// <summary>
            /// Shuts down all processes running in the security context of the process that called the ExitWindowsEx function. Then it logs the user off..
            /// </summary>
            LogOff = 0,
            /// <summary>
            /// Power off the machine.
            /// </summary>
            PowerOff = 8,
            /// <summary>
            /// Shuts down the system and then restarts it. 
            /// </summary>
            Reboot = 2,
            /// <summary>
            /// Shuts down the system to a point at which it is safe to turn off the power. 
            /// </summary>
            ShutDown = 1,
            /// <summary>
            /// Suspends the system.
            /// </summary>
            Suspend = -1,
            /// <summary>
            /// Puts the system into Hibernation mode. If the system does not support hibernation, this function will call SetSuspendState with bForceCritical = FALSE.
            /// </summary>
            Hibernate = -2
        }

        /// <summary>
        /// Wraps native calls for logoff, shutdown, reboot, suspend and hibernate.
        /// </summary>
        public class WindowsController
        {
            [DllImport("kernel32.dll")]
            extern static IntPtr LoadLibrary(string lpLibFileName);
            /// <summary>
            /// Frees the loaded dynamic-link library (DLL) module and, if necessary, decrements its reference count. When the reference count reaches zero, the module is unloaded from the address space of the calling process and the handle is no longer valid. 
            /// </summary>
            /// <param name="hLibModule">Handle to the loaded DLL module. The LoadLibrary, LoadLibraryEx or GetModuleHandle function returns this handle. </param>
            /// <returns>If the function succeeds, the return value is nonzero. If the function fails, the return value is zero. To get extended error information, call GetLastError. </returns>
            [DllImport("kernel32.dll")]
            extern static int FreeLibrary(IntPtr hLibModule);
            /// <summary>
            /// Retrieves the address of an exported function or variable from the specified dynamic-link library (DLL).
            /// </summary>
            /// <param name="hModule">Handle to the DLL module that contains the function or variable. The <see cref="LoadLibrary">LoadLibrary</see> or GetModuleHandle function returns this handle. </param>
            /// <param name="lpProcName">Pointer to a null-terminated string containing the function or variable name, or the function's ordinal value. If this parameter is an ordinal value, it must be in the low-order word; the high-order word must be zero. </param>
            /// <returns>If the function succeeds, the return value is the address of the exported function or variable. If the function fails, the return value is NULL. To get extended error information, call GetLastError. </returns>
            [DllImport("kernel32.dll")]
            extern static IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

            [DllImport("powrprof.dll")]
            extern static int SetSuspendState(int Hibernate, int ForceCritical, int DisableWakeEvent);

            /// <summary>
            /// Enables the specified process to open its own or another process' access token.  An access token contains the security information for a logon session.  It identifies the user, groups and, for a Windows 2000 or later server, privileges of the user account associated with the thread or process that owns the token.
            /// </summary>
            /// <param name="ProcessHandle">Handle to the process whose access token is opened.</param>
            /// <param name="DesiredAccess">Specifies an access mask that specifies the requested types of access to the access token. These requested access types are compared with the discretionary access control list (DACL) of the token to determine which accesses are granted or denied.</param>
            /// <param name="TokenHandle">Receives a handle identifying the newly opened access token when the function returns.</param>
            /// <returns>If the function succeeds, the return value is TRUE. 
            /// If the function fails, the return value is 0.  To retrieve extended error information, call GetLastError. </returns>
            [DllImport("advapi32.dll", SetLastError = true)]
            extern static int OpenProcessToken(IntPtr ProcessHandle, int DesiredAccess, ref IntPtr TokenHandle);
            /// <summary>
            /// Retrieves the locally unique identifier (LUID) used on a specified system to locally represent the specified privilege name.
            /// </summary>
            /// <param name="lpSystemName">Pointer to a null-terminated string specifying the name of the system on which the privilege name is retrieved.  If a null string is specified, the function attempts to find the privilege name on the local system.</param>
            /// <param name="lpName">Pointer to a null-terminated string that specifies the name of the privilege, as defined in the Winnt.h header file. For example, this parameter could specify the constant, SE_SECURITY_NAME, or its corresponding string, "SeSecurityPrivilege".</param>
            /// <param name="lpLuid">Pointer to a variable that receives the LUID by which the privilege is known on the system specified by the lpSystemName parameter.</param>
            /// <returns>If the function succeeds, the return value is TRUE. If the function fails, the return value is zero. 
            /// To get extended error information, call GetLastError. </returns>
            [DllImport("advapi32.dll", SetLastError = true)]
            extern static int LookupPrivilegeValue(string lpSystemName, string lpName, ref LUID lpLuid);
            /// <summary>
            /// Enables or disables privileges in a specified access token. Enabling or disabling privileges in an access token requires TOKEN_ADJUST_PRIVILEGES access. 
            /// </summary>
            /// <param name="TokenHandle">Handle to the access token that contains the privileges to be modified. The handle must have TOKEN_ADJUST_PRIVILEGES access to the token. If the PreviousState parameter is not NULL, the handle must also have TOKEN_QUERY access.</param>
            /// <param name="DisableAllPrivileges">Specifies whether the function disables all of the token's privileges. </param>
            /// <param name="NewState">Pointer to a TOKEN_PRIVILEGES structure that specifies an array of privileges and their attributes. If DisableAllPrivileges is TRUE, the function ignores this parameter.</param>
            /// <param name="BufferLength">Specifies the size, in bytes, of the buffer pointed to by the PreviousState parameter. This parameter can be zero if the PreviousState parameter is NULL.</param>
            /// <param name="PreviousState">Pointer to a buffer that the function fills with a TOKEN_PRIVILEGES structure that contains the previous state of any privileges that the function modifies.</param>
            /// <param name="ReturnLength">Pointer to a variable that receives the required size, in bytes, of the buffer pointed to by the PreviousState parameter. This parameter can be NULL if the PreviousState parameter is NULL.</param>
            /// <returns>If the function succeeds, the return value is nonzero.
            /// If the function fails, the return value is zero. To get extended error information, call GetLastError. Even if AdjustTokenPrivileges enables or disables all privileges, the function returns TRUE. If the token does not have the specified privilege, the error code is ERROR_NOT_ALL_ASSIGNED. </returns>
            [DllImport("advapi32.dll", SetLastError = true)]
            extern static int AdjustTokenPrivileges(IntPtr TokenHandle,
               int DisableAllPrivileges, ref TOKEN_PRIVILEGES NewState,
               int BufferLength, ref TOKEN_PRIVILEGES
               PreviousState, ref int ReturnLength);
            /// <summary>
            /// Logs off the interactive user, shuts down the system, or shuts down and restarts the system. It sends the WM_QUERYENDSESSION message to all applications to determine if they can be terminated.
            /// </summary>
            /// <param name="uFlags">Specifies the type of shutdown.</param>
            /// <param name="dwReserved">Reserved.</param>
            /// <returns>If the function succeeds, the return value is nonzero. 
            /// If the function fails, the return value is zero. To get extended error information, call GetLastError. </returns>
            [DllImport("user32.dll", SetLastError = true)]
            extern static int ExitWindowsEx(int uFlags, int dwReserved);
            /// <summary>
            /// Closes an open object handle, such as the token that OpenProcessToken returns.
            /// </summary>
            [DllImport("kernel32.dll")]
            extern static int CloseHandle(IntPtr hObject);
            /// <summary>
            /// Formats a message string. The function requires a message definition as input. The message definition can come from a buffer passed into the function. It can come from a message table resource in an already-loaded module. Or the caller can ask the function to search the system's message table resource(s) for the message definition. The function finds the message definition in a message table resource based on a message identifier and a language identifier. The function copies the formatted message text to an output buffer, processing any embedded insert sequences if requested.
            /// </summary>
            /// <param name="dwFlags">Specifies aspects of the formatting process and how to interpret the lpSource parameter. The low-order byte of dwFlags specifies how the function handles line breaks in the output buffer and how to handle insert sequences.This parameter can be a combination of the following values.</param>
            /// <param name="lpSource">Pointer to an LPVOID. The location of the message definition depends on the contents of the dwFlags parameter.</param>
            /// <param name="dwMessageId">Specifies the message identifier for the requested message. This parameter is ignored if dwFlags includes the FORMAT_MESSAGE_FROM_STRING.</param>
            /// <param name="dwLanguageId">Specifies the language identifier for the requested message. This parameter is ignored if dwFlags includes the FORMAT_MESSAGE_FROM_STRING.</param>
            /// <param name="lpBuffer">Pointer to a buffer that receives the null-terminated formatted message text. If dwFlags includes FORMAT_MESSAGE_ALLOCATE_BUFFER, the function allocates a buffer large enough to hold the formatted message, and places a pointer to the allocated buffer at the address specified by lpBuffer. </param>
            /// <param name="nSize">If the FORMAT_MESSAGE_ALLOCATE_BUFFER flag is not set, this parameter specifies the maximum number of TCHARs that can be stored in the output buffer.</param>
            /// <param name="Arguments">Pointer to an array of values that are used as insert values in the formatted message. The format of the Arguments parameter depends on the formatting options that are specified by the dwFlags parameter.</param>
            /// <returns>If the function succeeds, the return value is the number of TCHARs stored in the output buffer, excluding the terminating null character.
            /// If the function fails, the return value is zero. </returns>
            [DllImport("kernel32.dll")]
            extern static int FormatMessage(int dwFlags, IntPtr lpSource,
               int dwMessageId, int dwLanguageId,
               System.Text.StringBuilder lpBuffer, int nSize,
               int Arguments);

            #region Constant Definitions

            const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
            const int TOKEN_QUERY = 0x00000008;
            const int SE_PRIVILEGE_ENABLED = 0x00000002;
            const int FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;
            const int EWX_FORCE = 4;
            #endregion

            /// <summary>
            /// This function is used to shutdown, restart, suspend, hibernate, logoff, etc.!
            /// </summary>
            /// <param name="how">How to restart.</param>
            /// <param name="force">Wheter to force the restart.</param>
            public static void ExitWindows(RestartOptions how, bool force)
            {
                switch (how)
                {
                    // Suspend and Hibernate use negative option values that are not ExitWindowsEx
                    // flags, so they go through SetSuspendState instead.
                    case RestartOptions.Suspend: SuspendSystem(false, force); break;
                    case RestartOptions.Hibernate: SuspendSystem(true, force); break;
                    default: ExitWindows((int)how, force); break;
                }
            }

            /// <summary>
            /// This function is used to shutdown, restart, suspend, hibernate, logoff, etc.!
            /// </summary>
            /// <param name="how">How to restart.</param>
            /// <param name="force">Wheter to force the restart.</param>
            protected static void ExitWindows(int how, bool force)
            {
                // Shutdown flags fail without SeShutdownPrivilege enabled in the process token.
                EnableToken("SeShutdownPrivilege");
                if (force)
                    how |= EWX_FORCE;
                if (ExitWindowsEx(how, 0) == 0)
                    throw new PrivilegeException(FormatError(Marshal.GetLastWin32Error()));
            }

            /// <summary>
            /// Enable the specified privilege.
            /// </summary>
            /// <param name="privilege">The privilege to enable.</param>
            protected static void EnableToken(string privilege)
            {
                // Does nothing outside NT-based Windows or when AdjustTokenPrivileges cannot be
                // found.
                if (Environment.OSVersion.Platform != PlatformID.Win32NT ||
                    !CheckEntryPoint("advapi32.dll", "AdjustTokenPrivileges"))
                    return;

                IntPtr hToken = IntPtr.Zero;
                LUID tmpLuid = new LUID();
                TOKEN_PRIVILEGES tkp = new TOKEN_PRIVILEGES(), tkpNewButIgnored = new TOKEN_PRIVILEGES();
                int lBufferNeeded = 0;

                if (OpenProcessToken(Process.GetCurrentProcess().Handle, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref hToken) == 0)
                    throw new PrivilegeException(FormatError(Marshal.GetLastWin32Error()));

                try
                {
                    if (LookupPrivilegeValue("", privilege, ref tmpLuid) == 0)
                        throw new PrivilegeException(FormatError(Marshal.GetLastWin32Error()));
                    // TOKEN_PRIVILEGES here holds exactly one privilege, matching the single-entry
                    // struct layout.
                    tkp.PrivilegeCount = 1;
                    tkp.Privileges.Attributes = SE_PRIVILEGE_ENABLED;
                    tkp.Privileges.pLuid = tmpLuid;
                    // A nonzero return does not prove the privilege was granted; it can still report
                    // ERROR_NOT_ALL_ASSIGNED.
                    if (AdjustTokenPrivileges(hToken, 0, ref tkp, Marshal.SizeOf(tkp), ref tkpNewButIgnored, ref lBufferNeeded) == 0)
                        throw new PrivilegeException(FormatError(Marshal.GetLastWin32Error()));
                }
                finally
                {
                    CloseHandle(hToken);
                }
            }

            protected static void SuspendSystem(bool hibernate, bool force)
            {
                if (!CheckEntryPoint("powrprof.dll", "SetSuspendState"))
                    throw new PlatformNotSupportedException("The SetSuspendState method is not supported on this system!");
                // The force flag is passed as ForceCritical; wake events stay enabled.
                SetSuspendState(hibernate ? 1 : 0, force ? 1 : 0, 0);
            }

            /// <summary>
            /// Tests that a DLL exports a function before calling it; the library is freed on both
            /// paths.
            /// </summary>
            protected static bool CheckEntryPoint(string library, string method)
            {
                IntPtr pDLL = LoadLibrary(library);
                if (!pDLL.Equals(IntPtr.Zero))
                {
                    IntPtr pAddressOfFunctionToCall = GetProcAddress(pDLL, method);
                    if (!pAddressOfFunctionToCall.Equals(IntPtr.Zero))
                    {
                        FreeLibrary(pDLL);
                        return true;
                    }
                    FreeLibrary(pDLL);
                }
                return false;
            }

            protected static string FormatError(int number)
            {
                try
                {
                    System.Text.StringBuilder msgBuffer = new System.Text.StringBuilder(255);
                    // The return value is not checked; on failure the buffer stays empty and an
                    // empty string is returned.
                    FormatMessage(FORMAT_MESSAGE_FROM_SYSTEM, IntPtr.Zero, number, 0, msgBuffer, msgBuffer.Capacity, 0);
                    return msgBuffer.ToString();
                }
                catch (Exception)
                {
                    return "Unspecified error [" + number.ToString() + "]";
                }
            }
        }
        public class PrivilegeException : Exception
        {
            public PrivilegeException() { }

            public PrivilegeException(string message) : base(message) { }
        }

        #region Structures

        /// <summary>
        /// Pack 1 keeps the layout without padding between the LUID and its attributes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct LUID_AND_ATTRIBUTES
        {
            public LUID pLuid;
            public int Attributes;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct LUID
        {
            public int LowPart;
            public int HighPart;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TOKEN_PRIVILEGES
        {
            public int PrivilegeCount;
            public LUID_AND_ATTRIBUTES Privileges;
        }
        #endregion
        #endregion
    }
}
