using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SyriRel.RegistryUtility
{
    /// <summary>
    /// These values are shell CSIDL folder identifiers that are passed to SHGetSpecialFolderPath. A
    /// flag constant can be combined with a folder value using bitwise OR.
    /// </summary>
    public class SystemFolders
    {
        // <summary>
        // Desktop
        // </summary>
        public const int CSIDL_DESKTOP = 0;
        
        // <summary>
        // Internet Explorer (icon on desktop)
        // </summary>
        public const int CSIDL_INTERNET = 1;
        // <summary>
        //  Start Menu\Programs
        // </summary>
        public const int CSIDL_PROGRAMS= 2;
        // <summary>
        // My Computer\Control Panel
        // </summary>
        public const int CSIDL_CONTROLS= 3;
        // <summary>
        // My Computer\Printers
        // </summary>
        public const int CSIDL_PRINTERS = 4;
        // <summary>
        // My Documents. This is equivalent to CSIDL_MYDOCUMENTS in XP and above
        // </summary>
        public const int CSIDL_PERSONAL = 5;
        // <summary>
        // \Favorites
        // </summary>
        public const int CSIDL_FAVORITES= 6;
        // <summary>
        // Startup folder
        // </summary>
        public const int CSIDL_STARTUP = 7;
        // <summary>
        // Recent Documents
        // </summary>
        public const int CSIDL_RECENT = 8;
        // <summary>
        // Contains Send To menu items
        // </summary>
        public const int CSIDL_SENDTO = 9;
        // <summary>
        // Contains Recycle Bin
        // </summary>
        public const int CSIDL_BITBUCKET = 10;
        // <summary>
        // Start Menu
        // </summary>
        public const int CSIDL_STARTMENU= 11;
        // <summary>
        // My Documents
        // </summary>
        public const int CSIDL_MYDOCUMENTS = 5;
        // <summary>
        // "My Music" folder
        // </summary>
        public const int CSIDL_MYMUSIC= 13;
        // <summary>
        // "My Videos" folder
        // </summary>
        public const int CSIDL_MYVIDEO  = 14;
        // <summary>
        // Virtual folder containing the objects in the user's Desktop
        // </summary>
        public const int CSIDL_DESKTOPDIRECTORY = 16;
        // <summary>
        // My Computer
        // </summary>
        public const int CSIDL_DRIVES = 17;
        // <summary>
        // Network Neighborhood
        // </summary>
        public const int CSIDL_NETWORK = 18;
        // <summary>
        // Contains network shortcuts
        // </summary>
        public const int CSIDL_NETHOOD = 19;
        // <summary>
        // Fonts
        // </summary>
        public const int CSIDL_FONTS = 20;
        // <summary>
        // Templates directory
        // </summary>
        public const int CSIDL_TEMPLATES = 21;
        // <summary>
        // CommonStartMenu folder
        // </summary>
        public const int CSIDL_COMMON_STARTMENU = 22;
        // <summary>
        // common Start Menu Programs\
        // </summary>
        public const int CSIDL_COMMON_PROGRAMS = 23;
        // <summary>
        // common Start Menu\Programs\Startup
        // </summary>
        public const int CSIDL_COMMON_STARTUP = 24;
        // <summary>
        // Common Desktop (folder with desktop items for all users)
        // </summary>
        public const int CSIDL_COMMON_DESKTOPDIRECTORY = 25;
        // <summary>
        // Contains Application Data for Windows Platform SDK
        // </summary>
        public const int CSIDL_APPDATA = 26;
        // <summary>
        //  Contains directory of Network Printers;
        // </summary>
        public const int CSIDL_PRINTHOOD = 27;
        // <summary>
        // Contains 'true' local app data
        // </summary>
        public const int CSIDL_LOCAL_APPDATA = 28;
        // <summary>
        // AltStartup folder
        // </summary>
        public const int CSIDL_ALTSTARTUP = 29;
        // <summary>
        //  Common AltStartup folder
        // </summary>
        public const int CSIDL_COMMON_ALTSTARTUP = 30;
        /// <summary>
        /// This value is the common Favorites folder.
        /// </summary>
        public const int CSIDL_COMMON_FAVORITES = 31;
        // <summary>
        // Internet Explorer cache folder
        // </summary>
        public const int CSIDL_INTERNET_CACHE = 32;
        // <summary>
        // Internet Explorer cookies folder
        // </summary>
        public const int CSIDL_COOKIES= 33;
        // <summary>
        // Internet Explorer history folder
        // </summary>
        public const int CSIDL_HISTORY = 34;
        // <summary>
        // Common Application Data folder ie. c:\Documents and Settings\All Users\Application Data
        // </summary>
        public const int CSIDL_COMMON_APPDATA = 35;
        // <summary>
        // Windows folder
        // </summary>
        public const int CSIDL_WINDOWS= 36;
        // <summary>
        // Windows system folder (c:\windows\system32 or c:\windows\system)
        // </summary>
        public const int CSIDL_SYSTEM = 37;
        // <summary>
        // Program Files folder
        // </summary>
        public const int CSIDL_PROGRAM_FILES = 38;
        // <summary>
        // My Pictures folder
        // </summary>
        public const int CSIDL_MYPICTURES = 39;
        // <summary>
        // USERPROFILE folder
        // </summary>
        public const int CSIDL_PROFILE=40;
        // <summary>
        // Windows 64 bit system folder (c:\windows\SysWOW64)
        // </summary>
        public const int CSIDL_SYSTEMX86 = 41;
        // <summary>
        // Program Files X86 folder
        // </summary>
        public const int CSIDL_PROGRAM_FILESX86 = 42;
        // <summary>
        // Common Files folder
        // </summary>
        public const int CSIDL_PROGRAM_FILES_COMMON = 43;
        // <summary>
        // Program Files Common Files X86
        // </summary>
        public const int CSIDL_PROGRAM_FILES_COMMONX86 = 44;
        // <summary>
        // Contains the common document templates
        // </summary>
        public const int CSIDL_COMMON_TEMPLATES = 45;
        // <summary>
        // Shared Documents folder
        // </summary>
        public const int CSIDL_COMMON_DOCUMENTS = 46;
        // <summary>
        // Folder that gets searched for administrative tools
        // </summary>
        public const int CSIDL_COMMON_ADMINTOOLS = 47;
        // <summary>
        // User specific administrative tools
        // </summary>
        public const int CSIDL_ADMINTOOLS = 48;
        // <summary>
        // Network and Dial up connections folder
        // </summary>
        public const int CSIDL_CONNECTIONS = 49;
        // <summary>
        // Shared music folder
        // </summary>
        public const int CSIDL_COMMON_MUSIC = 53;
        // <summary>
        // Shared pictures folder
        // </summary>
        public const int CSIDL_COMMON_PICTURES = 54;
        // <summary>
        // Shared video folder
        // </summary>
        public const int CSIDL_COMMON_VIDEO = 55;
        /// <summary>
        /// Numbers 56 to 61 are further shell folder identifiers in the same CSIDL range.
        /// </summary>
        public const int CSIDL_RESOURCES = 56;
        public const int CSIDL_RESOURCES_LOCALIZED  = 57;
        public const int CSIDL_COMMON_OEM_LINKS = 58;
        public const int CSIDL_CDBURN_AREA = 59;
        public const int CSIDL_COMPUTERSNEARME = 61;
        // <summary>
        // Combine with another CSDIL constant to flag folder creation
        // </summary>
        public const int CSIDL_FLAG_CREATE = (0x8000);
        /// <summary>
        /// Flags occupy the high bits, above all folder values, so combining a flag with a folder
        /// does not overlap the folder number.
        /// </summary>
        public const int CSIDL_FLAG_DONT_VERIFY = (0x4000);
        public const int CSIDL_FLAG_DONT_UNEXPAND = (0x2000);
        // <summary>
        // Combine with another CSDIL constant to flag set a NO_ALIAS flag
        // </summary>
        public const int CSIDL_FLAG_NO_ALIAS = (0x1000);
        // <summary>
        //  Combine with another CSDIL constant to initialize the folder
        // </summary>
        public const int CSIDL_FLAG_PER_USER_INIT = (0x800);

        // <summary>
        // Gets the path to special folders
        // </summary>
        // <param name="hwndOwner"> handle to an owner window.
        // </param>
        // <param name="lpszPath"> string to contain the path
        // </param>
        // <param name="nFolder"> one of the Folder constants to execute its path
        // </param>
        // <param name="fCreate"> Create folder flag. If TRUE, the folder is created if it does not already exist. 
        // If FALSE, the folder is not created.
        // </param>
        // <returns>true on success</returns>
        [DllImport("shell32.dll")]
        private static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, [Out] System.Text.StringBuilder lpszPath, int nFolder, bool fCreate); 

        /// <summary>
        /// The buffer holds 260 characters, the classic MAX_PATH. If the call fails, the return
        /// value is ignored and an empty string comes back. The folder is never created here.
        /// </summary>
        public static string GetSpecialFolder(int code)
        {
            StringBuilder path = new StringBuilder(260);
            SHGetSpecialFolderPath(IntPtr.Zero, path, code, false);
            return path.ToString();
        }
    }
}
