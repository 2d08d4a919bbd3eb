using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
namespace SyriRel.RegistryUtility
{
    public class FileUtil
    {
        #region "Native methods"
        [DllImport("kernel32.dll", EntryPoint = "GetLongPathName", CharSet = CharSet.Auto, SetLastError = true)]
        static extern uint GetLongPathName(string lpszShortPath, [Out] StringBuilder lpszLongPath, uint cchBuffer);

        #endregion
        /// <summary>
        /// Gets the long form name if the supplied file is 
        /// a 8.3 formatted name with ~number
        /// </summary>
        /// <param name="shortName"></param>
        /// <returns></returns>
        public static string ToLongPathName(string shortName)
        {
            // Holds up to 256 characters. When the long path is longer, or the call fails, the
            // buffer stays empty and "" is returned.
            StringBuilder longName = new StringBuilder(256);

            GetLongPathName(shortName, longName, (uint)longName.Capacity);

            return longName.ToString();
        }

        /// <summary>
        /// Periodically we get values from the system registry pointing
        /// to invalid locations either in the local system or in the network. 
        /// This methods very much helps in eleminating such issues by verifying 
        /// whether the value points to a valid too existent location or not. This
        /// have been a very good bypass for eliminating non functioning sound clips.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static bool fileExists(String s)
        {
            // Checking for an empty string
            if (Helper.checkString(s))
            {
                // checking whether the whole value already is a file or command
                if (isCommand(s)) return true;

                // checking if string starts with a " for being a file value
                if (s[0] == '"')
                {
                    try
                    {
                        // taking out the file name 
                        s = s.Substring(1, s.IndexOf('"', 1) - 1);
                    }
                    catch (Exception)
                    {
                        // An opening quote with no closing quote makes Substring throw; that is
                        // treated as "does not exist".
                        return false;
                    }
                }

                // checking if the extracted file name is a command
                if (isCommand(s)) return true;

                // Strips trailing space-separated words one at a time, trying each prefix as a
                // command. Example: "C:\\Program Files\\a.exe -x" tries "C:\\Program Files\\a.exe"
                // and then "C:\\Program".
                do
                {
                    // finding the last ' '
                    if (s.Contains(" "))
                    {
                        // taking out the part after the last ' ' (the arguments)
                        s = s.Substring(0, s.LastIndexOf(' '));
                    }

                    if (isCommand(s)) return true;
                } while (s.Contains(" "));
            }

            // Null or empty input, as judged by Helper.checkString, is reported as missing.
            return false;
        }

        private static bool isFile(String s)
        {
            // A bare name such as "notepad" is also searched for in the system directory.
            if (File.Exists(s)) return true;
            if (File.Exists(System.Environment.SystemDirectory + "\\" + s)) return true;
            return false;
        }

        private static bool isCommand(String s)
        {
            // Extensions are tried in this order, and the first match wins.
            if (isFile(s)) return true;
            if (isFile(s + ".exe")) return true;
            if (isFile(s + ".bat")) return true;
            if (isFile(s + ".cmd")) return true;
            if (isFile(s + ".dll")) return true;
            return false;
        }

    }
}
