using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SyriRel.RegistryUtility
{
    /// <summary>
    /// Exposes CSIDL values for SHGetSpecialFolderPath. CSIDL_MYDOCUMENTS shares the value of
    /// CSIDL_PERSONAL.
    /// </summary>
    public class SystemFolders
    {
        public const int CSIDL_DESKTOP = 0x0000;
        public const int CSIDL_INTERNET = 0x0001;
        public const int CSIDL_PROGRAMS = 0x0002;
        public const int CSIDL_CONTROLS = 0x0003;
        public const int CSIDL_PRINTERS = 0x0004;
        public const int CSIDL_PERSONAL = 0x0005;
        public const int CSIDL_FAVORITES = 0x0006;
        public const int CSIDL_STARTUP = 0x0007;
        public const int CSIDL_RECENT = 0x0008;
        public const int CSIDL_SENDTO = 0x0009;
        public const int CSIDL_BITBUCKET = 0x000a;
        public const int CSIDL_STARTMENU = 0x000b;
        public const int CSIDL_MYDOCUMENTS = 0x0005;
        public const int CSIDL_MYMUSIC = 0x000d;
        public const int CSIDL_MYVIDEO = 0x000e;
        public const int CSIDL_DESKTOPDIRECTORY = 0x0010;
        public const int CSIDL_DRIVES = 0x0011;
        public const int CSIDL_NETWORK = 0x0012;
        public const int CSIDL_NETHOOD = 0x0013;
        public const int CSIDL_FONTS = 0x0014;
        public const int CSIDL_TEMPLATES = 0x0015;
        public const int CSIDL_COMMON_STARTMENU = 0x0016;
        public const int CSIDL_COMMON_PROGRAMS = 0X0017;
        public const int CSIDL_COMMON_STARTUP = 0x0018;
        public const int CSIDL_COMMON_DESKTOPDIRECTORY = 0x0019;
        public const int CSIDL_APPDATA = 0x001a;
        public const int CSIDL_PRINTHOOD = 0x001b;
        public const int CSIDL_LOCAL_APPDATA = 0x001c;
        public const int CSIDL_ALTSTARTUP = 0x001d;
        public const int CSIDL_COMMON_ALTSTARTUP = 0x001e;
        public const int CSIDL_COMMON_FAVORITES = 0x001f;
        public const int CSIDL_INTERNET_CACHE = 0x0020;
        public const int CSIDL_COOKIES = 0x0021;
        public const int CSIDL_HISTORY = 0x0022;
        public const int CSIDL_COMMON_APPDATA = 0x0023;
        public const int CSIDL_WINDOWS = 0x0024;
        public const int CSIDL_SYSTEM = 0x0025;
        public const int CSIDL_PROGRAM_FILES = 0x0026;
        public const int CSIDL_MYPICTURES = 0x0027;
        public const int CSIDL_PROFILE = 0x0028;
        public const int CSIDL_SYSTEMX86 = 0x0029;
        public const int CSIDL_PROGRAM_FILESX86 = 0x002a;
        public const int CSIDL_PROGRAM_FILES_COMMON = 0x002b;
        public const int CSIDL_PROGRAM_FILES_COMMONX86 = 0x002c;
        public const int CSIDL_COMMON_TEMPLATES = 0x002d;
        public const int CSIDL_COMMON_DOCUMENTS = 0x002e;
        public const int CSIDL_COMMON_ADMINTOOLS = 0x002f;
        public const int CSIDL_ADMINTOOLS = 0x0030;
        public const int CSIDL_CONNECTIONS = 0x0031;
        public const int CSIDL_COMMON_MUSIC = 0x0035;
        public const int CSIDL_COMMON_PICTURES = 0x0036;
        public const int CSIDL_COMMON_VIDEO = 0x0037;
        public const int CSIDL_RESOURCES = 0x0038;
        public const int CSIDL_RESOURCES_LOCALIZED = 0x0039;
        public const int CSIDL_COMMON_OEM_LINKS = 0x003a;
        public const int CSIDL_CDBURN_AREA = 0x003b;
        public const int CSIDL_COMPUTERSNEARME = 0x003d;
        /// <summary>
        /// The flag values are meant to be ORed onto a folder code.
        /// </summary>
        public const int CSIDL_FLAG_CREATE = 0x8000;
        public const int CSIDL_FLAG_DONT_VERIFY = 0x4000;
        public const int CSIDL_FLAG_DONT_UNEXPAND = 0x2000;
        public const int CSIDL_FLAG_NO_ALIAS = 0x1000;
        public const int CSIDL_FLAG_PER_USER_INIT = 0x0800;

        [DllImport("shell32.dll")]
        static extern private bool SHGetSpecialFolderPath(IntPtr hwndOwner, [Out] StringBuilder lpszPath, int nFolder, bool fCreate);

        /// <summary>
        /// Returns the folder path for a CSIDL code, or an empty string when the lookup fails,
        /// since the result is not checked.
        /// </summary>
        public static string GetSpecialFolder(int code)
        {
            // 260 characters is MAX_PATH, the size the call expects for its buffer.
            StringBuilder path = new StringBuilder(260);
            SHGetSpecialFolderPath(IntPtr.Zero, path, code, false);
            return path.ToString();
        }
    }
}
