using System;
using System.Collections.Generic;
using System.IO;
using SyriRel.RegistryUtility;

namespace SyriRel.DataStore
{
    /// <summary>
    /// Process-wide static state: install path, flags and named boolean options.
    /// </summary>
    public class Store
    {
        private static bool processing = false;
        private static bool silentScan = false;
        private static Dictionary<string, bool> boolOptions = new Dictionary<string, bool>();

        public static bool Processing { get { return Store.processing; } set { Store.processing = value; } }

        /// <summary>
        /// The install path from the registry with a trailing backslash; on any failure it falls
        /// back to the current directory. Read afresh on each call.
        /// </summary>
        public static string Path
        {
            get
            {
                string dir = "";
                //--Install
                try
                {
                    dir = RegistryUtil.GetKey(@"HKLM\SOFTWARE\SyriRel").GetValue("Path").ToString() + "\\";
                }
                catch (Exception)
                {
                    //--Debug
                    dir = Environment.CurrentDirectory + "\\";
                }
                return dir;
            }
        }

        static string mainThreadName;

        public static string MainThreadName
        {
            get { return Store.mainThreadName; }
            set { Store.mainThreadName = value; }
        }

        public static bool SilentScan
        {
            get { return silentScan; }
            set { silentScan = value; }
        }

        public static bool GetOption( string name)
        {
            // Unknown option names read as false.
            bool value = false;
            if ( boolOptions.ContainsKey( name ) )
            {
                value = boolOptions[ name ];
            }
            return value;
        }

        public static void SetOption( string name, bool value )
        {
            boolOptions[name] = value;
        }
    }
}
