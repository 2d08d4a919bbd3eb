using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace SyriRel.RegistryUtility
{
  public class Helper
  {

    /// <summary>
    /// Checks if an object is null
    /// </summary>
    /// <param name="o"></param>
    /// <returns>true if not null else false</returns>
    public static bool checkNull(object o)
    {
      if (o == null)
        return false;

      return true;
    }
    /// <summary>
    /// Checks if a string is empty or null
    /// </summary>
    /// <param name="s"></param>
    /// <returns>true if string != null and string != empty else false</returns>
    public static bool checkString(string s)
    {
      if (checkNull(s) && s != "")
        return true;

      return false;
    }


    private static bool ContainsOnly(string s, string chars)
    {   // the 's' string can contain only 'chars'...
      for (int x = 0; x < s.Length; x++)
      {
        // Each character is checked against the allowed set. An empty s passes.
        if (chars.Contains(s.Substring(x, 1)) == false)
          return false;
      }

      return true;
    }


    public static bool CheckSerial(string s)
    {
      if (s == null) return false;

      // The serial has three five-character groups separated by dashes, at index 5 and index 11.
      // For example "3579c-2468b-3579c" passes.
      if (s.Length != 17) return false;  // 5 + 1 + 5 + 1 + 5

      // Both sets are extended with uppercase forms, so matching ignores case.
      string CharsPair = "2468bdgjmprtwy";
      CharsPair += CharsPair.ToUpper();
      string CharsDispair = "3579cfhknqsvxz";
      CharsDispair += CharsDispair.ToUpper();

      if (s[5] != '-') return false;
      if (s[11] != '-') return false;

      return
      (
        ContainsOnly(s.Substring(0, 5), CharsDispair) &&  // 1
        ContainsOnly(s.Substring(6, 5), CharsPair) &&     // 2
        ContainsOnly(s.Substring(12, 5), CharsDispair)    // 3
      )
      ;
    }

    public static void StartProcess(string name, string param)
    {
      Process proc = new Process();
      proc.StartInfo.FileName = name;
      proc.StartInfo.Arguments = param;
      // With shell execute, name can be a document or a URL as well as an executable.
      proc.StartInfo.UseShellExecute = true;
      proc.Start();
    }

    public static void KillProcess(string name)
    {
      foreach (Process p in Process.GetProcesses())
      {
        // ProcessName has no ".exe" extension, so name must be given without one.
        if (p.ProcessName == name)
        {
          p.Kill();
        }
      }
    }

    public static bool IsRunning(string name)
    {
      foreach (Process p in Process.GetProcesses())
      {
        if (p.ProcessName == name)
        {
          return true;
        }
      }
      return false;
    }
    #region Custom Options

    public static string GetStringValueFromRegistry(string name)
        {
            try
            {
                //get option
                RegistryKey rk = RegistryUtil.GetWritableKey("HKLM\\Software\\SyriRel");
                // A missing value gives null here, not "". Only an exception, such as a key that
                // cannot be opened, gives "".
                return (string)rk.GetValue(name);
            }
            catch (Exception)
            {
                return "";
            }
        }
    
    #endregion

    #region PC Controller

    /// <summary>
    /// Nonnegative values are passed directly to ExitWindowsEx as flags. The negative values are
    /// never sent there and are routed to SetSuspendState instead.
    /// </summary>
    public enum RestartOptions
    {
      /// <summary>
      /// Logs the user off
      /// Calls the ExitWindowsEx() function with EWX_LOGOFF
      /// </summary>
      LogOff = 0x00,
      /// <summary>
      /// Powers off the computer
      /// Calls the ExitWindowsEx() function with EWX_POWEROFF | EWX_SHUTDOWN
      /// </summary>
      PowerOff = 0x08,
      /// <summary>
      /// Reboots the computer
      /// Calls the ExitWindowsEx() function with EWX_REBOOT
      /// </summary>
      Reboot = 0x02,
      /// <summary>
      /// Shuts down the system in a way, that it's safe to turn off the power
      /// Calls the ExitWindowsEx() function with EWX_SHUTDOWN
      /// </summary>
      ShutDown = 0x01,
      /// <summary>
      /// Suspends the system, so that on wake up, the apps will continue running just as before
      /// Calls the powrprof.SetSuspendState() function with bHibernate=false
      /// </summary>
      Suspend = -1,
      /// <summary>
      /// Hibernates the system, so that on wake up, the apps before hibernation will be loaded from the disk
      /// Calls the powrprof.SetSuspendState() function with bHibernate=true
      /// </summary>
      Hibernate = -2
    }

    public class WindowsController
    {
      #region OSAPI

      #region Constants

      private const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
      private const int TOKEN_QUERY = 0x00000008;
      private const int SE_PRIVILEGE_ENABLED = 0x00000002;
      private const int FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;
      private const int EWX_FORCE = 0x00000004;
      #endregion

      #region Methods' declaration

      [DllImport("kernel32.dll")]
      private static extern IntPtr LoadLibrary(string lpLibFileName);
      [DllImport("kernel32.dll")]
      private static extern int FreeLibrary(IntPtr hLibModule);
      [DllImport("kernel32.dll")]
      private static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);
      [DllImport("powrprof.dll")]
      private static extern int SetSuspendState(int Hibernate, int ForceCritical, int DisableWakeEvent);
      [DllImport("advapi32.dll")]
      private static extern int OpenProcessToken(IntPtr ProcessHandle, int DesiredAccess, ref IntPtr TokenHandle);
      [DllImport("advapi32.dll")]
      private static extern int LookupPrivilegeValue(string lpSystemName, string lpName, ref LUID lpLuid);
      [DllImport("advapi32.dll")]
      private static extern int AdjustTokenPrivileges(IntPtr TokenHandle, int DisableAllPrivileges, ref TOKEN_PRIVILEGES NewState, int BufferLength, ref TOKEN_PRIVILEGES PreviousState, ref int ReturnLength);
      [DllImport("user32.dll")]
      private static extern int ExitWindowsEx(int uFlags, int dwReserved);
      [DllImport("kernel32.dll")]
      private static extern int FormatMessage(int dwFlags, IntPtr lpSource, int dwMessageId, int dwLanguageId, StringBuilder lpBuffer, int nSize, int Arguments);

      #endregion

      #region Method wrappers

      public static void ExitWindows(RestartOptions how, bool force)
      {
        switch (how)
        {
          case RestartOptions.Suspend:
            SuspendSystem(false, force);
            break;
          case RestartOptions.Hibernate:
            SuspendSystem(true, force);
            break;
          default:
            ExitWindows((int)how, force);
            break;
        }
      }

      protected static void ExitWindows(int how, bool force)
      {
        // ExitWindowsEx needs the shutdown privilege enabled in this process token, so the
        // privilege must be enabled before the call.
        EnableToken("SeShutdownPrivilege");
        if (force)
          how |= EWX_FORCE;
        int ret = ExitWindowsEx(how, 0);
        if (ret == 0)
          throw new PrivilegeException(FormatError(Marshal.GetLastWin32Error()));
      }

      protected static void EnableToken(string privilege)
      {
        // On platforms that are not NT, or where the API is absent, there are no privileges to
        // enable, and the method returns silently.
        if (Environment.OSVersion.Platform != PlatformID.Win32NT || !CheckEntryPoint("advapi32.dll", "AdjustTokenPrivileges"))
          return;
        IntPtr token = IntPtr.Zero;
        LUID serverLUID = new LUID();
        TOKEN_PRIVILEGES oldPrivileges = new TOKEN_PRIVILEGES();
        if (OpenProcessToken(System.Diagnostics.Process.GetCurrentProcess().Handle, TOKEN_QUERY | TOKEN_ADJUST_PRIVILEGES, ref token) == 0)
          throw new PrivilegeException(FormatError(Marshal.GetLastWin32Error()));
        if (LookupPrivilegeValue("", privilege, ref serverLUID) == 0)
          throw new PrivilegeException(FormatError(Marshal.GetLastWin32Error()));
        TOKEN_PRIVILEGES newPrivileges = new TOKEN_PRIVILEGES();
        newPrivileges.PrivilegeCount = 1;
        newPrivileges.Privileges.Attributes = SE_PRIVILEGE_ENABLED;
        newPrivileges.Privileges.pLuid = serverLUID;
        int returnLength = sizeof(int);
        // The buffer size is 4 bytes for the count plus 12 bytes for each LUID_AND_ATTRIBUTES
        // (8-byte LUID plus 4-byte attributes, packed). For one privilege that is 16 bytes.
        if (AdjustTokenPrivileges(token, 0, ref newPrivileges, sizeof(int) + (12 * newPrivileges.PrivilegeCount), ref oldPrivileges, ref returnLength) == 0)
          throw new PrivilegeException(FormatError(Marshal.GetLastWin32Error()));
      }

      protected static void SuspendSystem(bool hibernate, bool force)
      {
        if (!CheckEntryPoint("powrprof.dll", "SetSuspendState"))
          throw new PlatformNotSupportedException("The SetSuspendState method is not supported on this system!");
        // The last argument, 0, leaves wake events enabled. The return value is ignored, so a
        // suspend that does not happen goes unreported.
        SetSuspendState(hibernate ? 1 : 0, force ? 1 : 0, 0);
      }

      protected static bool CheckEntryPoint(string library, string method)
      {
        // The library is loaded only to probe for the export and is always freed afterwards, so
        // nothing stays loaded.
        IntPtr lib = LoadLibrary(library);
        if (!lib.Equals(IntPtr.Zero))
        {
          if (!GetProcAddress(lib, method).Equals(IntPtr.Zero))
          {
            FreeLibrary(lib);
            return true;
          }
          else
            FreeLibrary(lib);
        }
        return false;
      }

      protected static string FormatError(int number)
      {
        try
        {
          StringBuilder sb = new StringBuilder(255);
          // With no language given, the message comes in the system default language. A failed
          // call leaves the buffer empty and returns "" rather than falling back.
          FormatMessage(FORMAT_MESSAGE_FROM_SYSTEM, IntPtr.Zero, number, 0, sb, sb.Capacity, 0);
          return sb.ToString();
        }
        catch (Exception)
        {
          return "Unspecified error [" + number + "]";
        }
      }

      #endregion

      #endregion
    }

    public class PrivilegeException : Exception
    {
      public PrivilegeException()
        : base()
      {
      }

      public PrivilegeException(string message)
        : base(message)
      {
      }
    }

    #region Structure declarations

    /// <summary>
    /// Pack = 1 keeps the layout at 4 + 4 and 8 + 4 bytes, which matches the 12 bytes per entry
    /// assumed in EnableToken.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct LUID
    {
      public int LowPart;
      public int HighPart;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct LUID_AND_ATTRIBUTES
    {
      public LUID pLuid;
      public int Attributes;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct TOKEN_PRIVILEGES
    {
      public int PrivilegeCount;
      /// <summary>
      /// Only one privilege entry fits here, so PrivilegeCount must stay 1.
      /// </summary>
      public LUID_AND_ATTRIBUTES Privileges;
    }

    #endregion

    #endregion

  }
}
