using Microsoft.Win32;
using System;
using System.Windows.Forms;
using System.Threading;

namespace RSAgent
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            bool createdNew;
            // The mutex name is in the Local namespace, so only one agent runs per session; any
            // later instance in the same session exits here.
            Mutex m = new Mutex(false, "Local\\SyriRelAgent", out createdNew);
            if (!createdNew)
                return;

            bool regkeyexists = false;
            string key = "";
            try
            {
                // Creating the key first means the read below finds it even on a first run.
                RegistryUtil.CreateKey(@"HKLM\SOFTWARE\SyriRel\Dashboard");
                var RSKey = RegistryUtil.GetKey(@"HKLM\SOFTWARE\SyriRel\Dashboard");
                key = (string)RSKey.GetValue("LicenseKey");

                bool hideagent = false;
                try
                {
                    // Writing and then deleting a throwaway value tests whether this process can
                    // write under HKLM. If it can, the agent exits without checking the key or
                    // showing the window.
                    RegistryKey rsKey = RegistryUtil.GetWritableKey(@"HKLM\SOFTWARE\SyriRel");
                    rsKey.SetValue("cwr", "true");
                    rsKey.DeleteValue("cwr");
                    // Mono keeps registry writes in memory until the key is flushed or closed:
                    // closing it makes the write, and so the test, happen here.
                    rsKey.Close();
                    hideagent = true;
                }
                catch { }

                if (hideagent)
                    return;
            }
            catch (Exception)
            {
                // Any registry failure is treated like a bad key, so the registration window is
                // shown.
                regkeyexists = true;
            }

            if (regkeyexists || !Log.check(key))
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Form1());

            }
            // Keeps the mutex reachable until Main ends, so the single-instance guard holds for
            // the whole session.
            GC.KeepAlive(m);
        }
    }
}
