/*
 * Routes log messages by module key to separate files under a Logs folder. Modules supplies the
 * string keys. LogManager's static constructor maps each key to a relative file name and a
 * LogType, and collects the subfolders those names need. Init must run before any Log or Clear
 * call: it archives and removes earlier run folders, creates the subfolders for the new run and
 * builds one logger per key. Log and Clear then look the logger up by key, and all of this state
 * is static and shared across the process.
 */
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Contains the main modules for which log files must be created
/// The log files will be created in the installed path in a folder called
/// 'Logs'
/// </summary>
namespace SyriRel.Logger
{
    #region Modules
    /// <summary>
    /// Each field is a key into LogManager's dictionaries, and every current key has both a file
    /// entry and a type entry there. A key added to fileConfig without a typeConfig entry makes
    /// Init throw KeyNotFoundException, and a key in neither makes Log throw it.
    /// </summary>
    public class Modules
    {
        /// <summary>
        /// SCAN_* and FIX_* keys are given files inside the scan/ and fix/ subfolders; the other
        /// keys are given files in the run folder itself.
        /// </summary>
        public static string SCAN_APPPATH = "scan_apppath";
        public static string SCAN_COM_ACTIVE_X = "scan_com";
        public static string SCAN_EMPTY_KEYS = "scan_empty";
        public static string SCAN_FILE_ASS = "scan_file_ass";
        public static string SCAN_FILE_PATH = "scan_file_path";
        public static string SCAN_FONTS = "scan_fonts";
        public static string SCAN_HELP = "scan_help";
        public static string SCAN_SHARED_DLL = "scan_shared_dll";
        public static string SCAN_SHORTCUTS = "scan_shortcuts";
        public static string SCAN_START_MENU = "scan_start_menu";
        public static string SCAN_UNINISTALL = "scan_uninistall";
        public static string SCAN_MRU = "scan_mru";
        public static string SCAN_FIREWALL = "scan_firewall";
        public static string SCAN_DRIVERS = "scan_drivers";
        public static string SCAN_OPENWITH = "scan_openwith";
        public static string FIX_APPPATH = "fix_apppath";
        public static string FIX_COM_ACTIVE_X = "fix_com";
        public static string FIX_EMPTY_KEYS = "fix_empty";
        public static string FIX_FILE_ASS = "fix_file_ass";
        public static string FIX_FILE_PATH = "fix_file_path";
        public static string FIX_FONTS = "fix_fonts";
        public static string FIX_HELP = "fix_help";
        public static string FIX_SHARED_DLL = "fix_shared_dll";
        public static string FIX_SHORTCUTS = "fix_shortcuts";
        public static string FIX_START_MENU = "fix_start_menu";
        public static string FIX_UNINISTALL = "fix_uninistall";
        public static string FIX_MRU = "fix_mru";
        public static string FIX_FIREWALL = "fix_firewall";
        public static string FIX_DRIVERS = "fix_drivers";
        public static string FIX_OPENWITH = "fix_openwith";
        public static string PROCESS_LIST = "process_list";
        public static string INSTALLED_SOFTWARE = "installed_software";
        public static string SYSTEM = "system";
        public static string ERRORS = "errors";
        public static string REGDEFENSE = "regdefence";
        public static string SCHEDULED_TASKS = "sheduled_tasks";
        public static string SERVICES = "services";
        public static string SCHEDULER = "scheduler";
        public static string STARTUP = "startup";
        public static string SETTINGS = "settings";
        public static string REGISTRATION = "registration";
        public static string REMOTE = "remote";
        public static string APPLICATION = "application";
        public static string INGORELIST = "ingore_list";
        public static string BLACKLIST = "black_list";
        public static string LISTENER = "listener";
    }
    #endregion

    /// <summary>
    /// Used to create the loggers for the modules.
    /// </summary>
    public class LogManager
    {
        /// <summary>
        /// Filled by Init with one logger per fileConfig key; calling Init again replaces the
        /// entries by key.
        /// </summary>
        private static Dictionary<string, ILogger> loggers =
            new Dictionary<string, ILogger>();

        /// <summary>
        /// Maps each key to a file path relative to the run folder; the part before a '/' names a
        /// subfolder that Init creates.
        /// </summary>
        private static Dictionary<string, string> fileConfig =
            new Dictionary<string, string>();

        /// <summary>
        /// Init indexes this with every fileConfig key, so both dictionaries must hold the same
        /// keys.
        /// </summary>
        private static Dictionary<string, LogType> typeConfig =
            new Dictionary<string, LogType>();

        /// <summary>
        /// Subfolder prefixes such as "fix/", added once per fileConfig entry that contains '/', so
        /// the same prefix appears many times.
        /// </summary>
        private static List<string> dirConfig = new List<string>();

        /// <summary>
        /// Computed once when the class is first used. Init compares folder paths against this
        /// prefix and trims it from them, so it must end with the separator.
        /// </summary>
        private static string path
            = DataStore.Store.Path + "Logs\\";

        /// <summary>
        /// Runs before the first use of any LogManager member, so the tables are ready before Init
        /// reads them.
        /// </summary>
        static LogManager()
        {
            fileConfig[Modules.ERRORS] = "errors.log";
            fileConfig[Modules.PROCESS_LIST] = "process_list.log";
            fileConfig[Modules.INSTALLED_SOFTWARE] = "installed_software.log";
            fileConfig[Modules.SYSTEM] = "system.log";
            fileConfig[Modules.REGDEFENSE] = "regdefense.log";
            fileConfig[Modules.SCHEDULED_TASKS] = "sheduled_tasks.log";
            fileConfig[Modules.SERVICES] = "services.log";
            // SCHEDULER and SCHEDULED_TASKS share one file, so two loggers append to it:
            // SCHEDULER's lines carry timestamps and SCHEDULED_TASKS's lines do not.
            fileConfig[Modules.SCHEDULER] = "sheduled_tasks.log";
            fileConfig[Modules.STARTUP] = "startup.log";
            fileConfig[Modules.SETTINGS] = "settings.log";
            fileConfig[Modules.REGISTRATION] = "registration.log";
            fileConfig[Modules.REMOTE] = "remote.log";
            fileConfig[Modules.APPLICATION] = "application.log";
            fileConfig[Modules.INGORELIST] = "ignorelist.log";
            fileConfig[Modules.BLACKLIST] = "blacklist.log";
            fileConfig[Modules.LISTENER] = "listener.log";

            fileConfig[Modules.FIX_APPPATH] = "fix/apppath.log";
            fileConfig[Modules.FIX_COM_ACTIVE_X] = "fix/com_active_x.log";
            fileConfig[Modules.FIX_EMPTY_KEYS] = "fix/empty_keys.log";
            fileConfig[Modules.FIX_FILE_ASS] = "fix/file_assoc.log";
            fileConfig[Modules.FIX_FILE_PATH] = "fix/file_path.log";
            fileConfig[Modules.FIX_FONTS] = "fix/fonts.log";
            fileConfig[Modules.FIX_HELP] = "fix/help.log";
            fileConfig[Modules.FIX_SHARED_DLL] = "fix/shared_dll.log";
            fileConfig[Modules.FIX_SHORTCUTS] = "fix/shortcuts.log";
            fileConfig[Modules.FIX_START_MENU] = "fix/start_menu.log";
            fileConfig[Modules.FIX_UNINISTALL] = "fix/uninstall.log";
            fileConfig[Modules.FIX_MRU] = "fix/mru.log";
            fileConfig[Modules.FIX_DRIVERS] = "fix/drivers.log";
            fileConfig[Modules.FIX_FIREWALL] = "fix/firewall.log";
            fileConfig[Modules.FIX_OPENWITH] = "fix/openwith.log";

            fileConfig[Modules.SCAN_APPPATH] = "scan/apppath.log";
            fileConfig[Modules.SCAN_COM_ACTIVE_X] = "scan/com_active_x.log";
            fileConfig[Modules.SCAN_EMPTY_KEYS] = "scan/empty_keys.log";
            fileConfig[Modules.SCAN_FILE_ASS] = "scan/file_assoc.log";
            fileConfig[Modules.SCAN_FILE_PATH] = "scan/file_path.log";
            fileConfig[Modules.SCAN_FONTS] = "scan/fonts.log";
            fileConfig[Modules.SCAN_HELP] = "scan/help.log";
            fileConfig[Modules.SCAN_SHARED_DLL] = "scan/shared_dll.log";
            fileConfig[Modules.SCAN_SHORTCUTS] = "scan/shortcuts.log";
            fileConfig[Modules.SCAN_START_MENU] = "scan/start_menu.log";
            fileConfig[Modules.SCAN_UNINISTALL] = "scan/uninstall.log";
            fileConfig[Modules.SCAN_MRU] = "scan/mru.log";
            fileConfig[Modules.SCAN_DRIVERS] = "scan/drivers.log";
            fileConfig[Modules.SCAN_FIREWALL] = "scan/firewall.log";
            fileConfig[Modules.SCAN_OPENWITH] = "scan/openwith.log";
            
            // Specific log file types
            typeConfig[Modules.ERRORS] = LogType.TimeStamped;
            typeConfig[Modules.PROCESS_LIST] = LogType.PlainText;
            typeConfig[Modules.INSTALLED_SOFTWARE] = LogType.PlainText;
            typeConfig[Modules.SYSTEM] = LogType.PlainText;
            typeConfig[Modules.SCHEDULED_TASKS] = LogType.PlainText;
            typeConfig[Modules.SERVICES] = LogType.PlainText;
            typeConfig[Modules.SCHEDULER] = LogType.TimeStamped;
            typeConfig[Modules.STARTUP] = LogType.TimeStamped;
            typeConfig[Modules.SETTINGS] = LogType.TimeStamped;
            typeConfig[Modules.REGISTRATION] = LogType.TimeStamped;
            typeConfig[Modules.REGDEFENSE] = LogType.PlainText;
            typeConfig[Modules.REMOTE] = LogType.TimeStamped;
            typeConfig[Modules.APPLICATION] = LogType.TimeStamped;
            typeConfig[Modules.INGORELIST] = LogType.TimeStamped;
            typeConfig[Modules.BLACKLIST] = LogType.TimeStamped;
            typeConfig[Modules.LISTENER] = LogType.TimeStamped;

            typeConfig[Modules.FIX_APPPATH] = LogType.TimeStamped;
            typeConfig[Modules.FIX_COM_ACTIVE_X] = LogType.TimeStamped;
            typeConfig[Modules.FIX_EMPTY_KEYS] = LogType.TimeStamped;
            typeConfig[Modules.FIX_FILE_ASS] = LogType.TimeStamped;
            typeConfig[Modules.FIX_FILE_PATH] = LogType.TimeStamped;
            typeConfig[Modules.FIX_FONTS] = LogType.TimeStamped;
            typeConfig[Modules.FIX_HELP] = LogType.TimeStamped;
            typeConfig[Modules.FIX_SHARED_DLL] = LogType.TimeStamped;
            typeConfig[Modules.FIX_SHORTCUTS] = LogType.TimeStamped;
            typeConfig[Modules.FIX_START_MENU] = LogType.TimeStamped;
            typeConfig[Modules.FIX_UNINISTALL] = LogType.TimeStamped;
            typeConfig[Modules.FIX_MRU] = LogType.TimeStamped;
            typeConfig[Modules.FIX_DRIVERS] = LogType.TimeStamped;
            typeConfig[Modules.FIX_FIREWALL] = LogType.TimeStamped;
            typeConfig[Modules.FIX_OPENWITH] = LogType.TimeStamped;

            typeConfig[Modules.SCAN_APPPATH] = LogType.TimeStamped;
            typeConfig[Modules.SCAN_COM_ACTIVE_X] = LogType.TimeStamped;
            typeConfig[Modules.SCAN_EMPTY_KEYS] = LogType.TimeStamped;
            typeConfig[Modules.SCAN_FILE_ASS] = LogType.TimeStamped;
            typeConfig[Modules.SCAN_FILE_PATH] = LogType.TimeStamped;
            typeConfig[Modules.SCAN_FONTS] = LogType.TimeStamped;
            typeConfig[Modules.SCAN_HELP] = LogType.TimeStamped;
            typeConfig[Modules.SCAN_SHARED_DLL] = LogType.TimeStamped;
            typeConfig[Modules.SCAN_SHORTCUTS] = LogType.TimeStamped;
            typeConfig[Modules.SCAN_START_MENU] = LogType.TimeStamped;
            typeConfig[Modules.SCAN_UNINISTALL] = LogType.TimeStamped;
            typeConfig[Modules.SCAN_MRU] = LogType.TimeStamped;
            typeConfig[Modules.SCAN_DRIVERS] = LogType.TimeStamped;
            typeConfig[Modules.SCAN_FIREWALL] = LogType.TimeStamped;
            typeConfig[Modules.SCAN_OPENWITH] = LogType.TimeStamped;

            // Derives the needed subfolders from the file names, so the folders never have to be
            // listed separately.
            foreach (string k in fileConfig.Keys)
            {
                string s = fileConfig[k];
                if (s.IndexOf('/') >= 0)
                {
                    // For "fix/apppath.log", IndexOf('/') is 3, which gives "fix/". Only the first
                    // path segment is kept.
                    dirConfig.Add(s.Substring(0, s.IndexOf('/') + 1));
                }
            }
        }

        /// <summary>
        /// basePath is the bare folder name for this run, not a full path. It becomes the full path
        /// further down.
        /// </summary>
        public static void Init(string basePath)
        {
            // On a first run there is no Logs folder yet, so nothing is archived.
            if (Directory.Exists(path))
            {
                foreach (string dir in Directory.GetDirectories(path))
                {
                    // dir comes back as the full path, so its folder name is compared with basePath.
                    // The current run's folder is kept if it already exists.
                    if (Path.GetFileName(dir) != basePath)
                    {
                        // With path "C:\App\Logs\" and dir "C:\App\Logs\run1", the substring is
                        // "run1" and the zip target is "..\run1.zip". The folder is deleted only
                        // after ZipFiles returns, so an exception from it leaves the folder in
                        // place.
                        FolderZipper.ZipUtil.ZipFiles(dir, "..\\" + dir.Substring(path.Length) + ".zip",null);
                        Directory.Delete(dir, true);
                    }
                }
            }
            // From here on basePath is the absolute run folder, for example path + "run2".
            basePath = path + basePath;
            
            foreach (string c in dirConfig)
            {
                // CreateDirectory also creates the missing parents, including the run folder
                // itself. Root-level files such as errors.log need that folder. The repeated
                // prefixes do no harm because CreateDirectory succeeds when the folder already
                // exists.
                Directory.CreateDirectory(basePath + "/" + c);
            }

            foreach (string k in fileConfig.Keys)
            {
                string s = fileConfig[k];
                // This mixes '\' and '/', for example "...Logs\run2/fix/apppath.log", and Windows
                // accepts both. The loggers only store the name, so no file is created until the
                // first write.
                AddLog(k, typeConfig[k], basePath + "/" + s);
            }
        }

        private static void AddLog(string name, LogType type, string filename)
        {
            ILogger _log = null;
            // Only the two LogType values are handled. Any other value leaves _log null, and Log
            // and Clear skip that entry.
            switch (type)
            {
                case LogType.PlainText:
                    _log = new PlainTextLogger(filename);
                    break;
                case LogType.TimeStamped:
                    _log = new TimeStampLogger(filename);
                    break;
            }
            // The indexer replaces an existing entry instead of throwing, which is why Init can
            // run more than once.
            loggers[name] = _log;
        }

        public static void Log(string module, string message)
        {
            // The null check covers only a stored null. An unknown key, or any call before Init,
            // makes the indexer throw KeyNotFoundException.
            if(loggers[module]!=null)
                loggers[module].Log(message);
        }

        public static void Log(string module, Exception e)
        {
            if(loggers[module]!=null)
                loggers[module].Log(e);
        }

        public static void Clear(string module)
        {
            // Clearing deletes the module's file. The next Log call creates it again, because
            // StreamWriter in append mode creates a missing file.
            if (loggers[module] != null)
                loggers[module].Clear();
        }
    }
}
