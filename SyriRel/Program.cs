/*
 * Starts the application once per session and reacts to license activation results. Main tidies
 * the start menu shortcuts, takes a named mutex, reads the command line and offers a fault report
 * when the last run did not close normally. It then runs the startup checks, subscribes handlers
 * to the activation context's events, migrates and submits the stored license key, and runs
 * MainForm. Each activation handler sets the registered_copy option and, depending on the outcome
 * and on silent mode, updates the license values in the registry, shows a dialog or drives the
 * main form through MessageDispatcher. Any exception that escapes Main is logged, and the user is
 * offered a fault report.
 */
namespace SyriRel
{
    using SyriRelControls;
    using System;
    using System.IO;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows.Forms;
    using SyriRel.Controls;
    using SyriRel.Controls.Dialogs;
    using SyriRel.Controls.Pages;
    using SyriRel.DataStore;
    using SyriRel.Logger;
    using SyriRel.RegScanner;
    using SyriRel.Settings;
    using SyriRel.RegistryUtility;
    using Microsoft.Win32;
    using Xionix.Activation;
    using Xionix.Activation.Gui;

    internal static class Program
    {
        private const bool Muted = false;

        /// <summary>
        /// Writes a .lnk file at where through the Windows Script Host shell object; the shortcut
        /// points at linkToWhat and takes its icon from the same file.
        /// </summary>
        private static void CreateShortcut(string where, string linkToWhat)
        {
            IWshRuntimeLibrary.WshShellClass shell = new IWshRuntimeLibrary.WshShellClass();
            IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut) shell.CreateShortcut(where);
            shortcut.TargetPath = linkToWhat;
            shortcut.IconLocation = linkToWhat;
            shortcut.Save();
        }

        /// <summary>
        /// Works only for an existing path ending in url, in any case: it takes the file's second
        /// line and returns everything after the first '='. For a line URL=abc it returns abc, and
        /// a line without '=' is returned whole, since IndexOf gives -1. Any other path gives null.
        /// </summary>
        private static string AnalyzeShortcut(string where)
        {
            if (File.Exists(where) && where.ToLower().EndsWith("url"))
            {
                string s = File.ReadAllLines(where)[1];
                return s.Substring(s.IndexOf("=") + 1);
            }
            return null;
        }

        /// <summary>
        /// Replaces the program's Internet shortcuts with .lnk shortcuts to local executables.
        /// Their addresses are read before the files are deleted so they can be kept in the
        /// registry afterwards, and a registry value that is already present is not overwritten.
        /// </summary>
        private static void fixTheStartMenu()
        {
            RegistryKey key = RegistryUtil.GetWritableKey(@"HKLM\SOFTWARE\SyriRel");
            // Without the program key there are no shortcuts to tidy; the start goes on.
            if (key == null)
            {
                return;
            }
            string path = (string) key.GetValue("UpgradeShortcut");
            // This is the folder of the running executable, and both new shortcuts point at
            // executables in it.
            string directoryName = Path.GetDirectoryName(Application.ExecutablePath);
            string shortcutDir = Path.GetDirectoryName(path);
            string registrationUrl = AnalyzeShortcut(path);
            string supportUrl = AnalyzeShortcut(shortcutDir + @"\Help and Support.url");
            if (File.Exists(path))
            {
                File.Delete(path);
                CreateShortcut(shortcutDir + @"\Upgrade SyriRel.lnk", directoryName + @"\RSRegister.exe");
            }
            if (File.Exists(shortcutDir + @"\Help and Support.url"))
            {
                File.Delete(shortcutDir + @"\Help and Support.url");
                CreateShortcut(shortcutDir + @"\Help and Support.lnk", directoryName + @"\RSHelp.exe");
            }
            if ((key.GetValue("RegistrationURL") == null) && (registrationUrl != null))
            {
                key.SetValue("RegistrationURL", registrationUrl);
            }
            if ((key.GetValue("SupportURL") == null) && (supportUrl != null))
            {
                key.SetValue("SupportURL", supportUrl);
            }
            key.Close();
        }

        [STAThread]
        private static void Main(string[] args)
        {
            // Everything, including the window's whole lifetime inside Application.Run, runs
            // inside this try, so an escaping exception reaches the fault report below.
            try
            {
                // This runs before the mutex check, so a second launch also does the tidy-up.
                fixTheStartMenu();
                bool createdNew;
                // The mutex is named in the session's Local namespace. Only the process that
                // created it runs the application; a later launch falls through to the end of Main
                // while the first still holds it.
                Mutex mutex = new Mutex(false, "Local\\SyriRel", out createdNew);
                bool justUpdated = false;
                if (createdNew)
                {
                    // Only the first argument is inspected: -scan starts a silent scan and
                    // -updated marks a start right after an update. Either one keeps the
                    // fault-report prompt from appearing.
                    if ((args.Length != 0) && (args[0] == "-scan"))
                    {
                        Store.SilentScan = true;
                    }
                    if ((args.Length != 0) && (args[0] == "-updated"))
                    {
                        justUpdated = true;
                    }
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    // The log is named from the current year, month and day joined by underscores,
                    // with no zero padding.
                    LogManager.Init(DateTime.Today.Date.Year + "_" + DateTime.Today.Date.Month + "_" + DateTime.Today.Date.Day);
                    // A report is offered only when finished_ok is false and started_before is
                    // true, the start is neither silent nor just after an update, and the user
                    // answers Yes. In the code shown, only MainForm's FormClosed sets finished_ok
                    // back to true, so a run that ended without closing the form leaves it false.
                    if (((!SettingsManager.getBoolOption("finished_ok") && SettingsManager.getBoolOption("started_before")) && !Store.SilentScan) && (!justUpdated && (new YNDialog().show("Fault Report", "SyriRel appears to have encountered a problem during last program run, would you like to send an error report?") == DialogResult.Yes)))
                    {
                        new SendingForm().ShowDialog();
                    }
                    // finished_ok is cleared for this run and set to true again when the main form
                    // closes. started_before keeps the prompt from appearing on the very first
                    // run.
                    SettingsManager.setBoolOption("finished_ok", false);
                    SettingsManager.setBoolOption("started_before", true);
                    // The version is recorded before the update check, which runs only when
                    // auto_update is on and the start is not silent.
                    VersionChecker.RootVersion = Assembly.GetExecutingAssembly().GetName().Version;
                    if (SettingsManager.getBoolOption("auto_update") && !Store.SilentScan)
                    {
                        VersionChecker.check(true);
                    }
                    DefragManager.StartupCheck();
                    // The handlers are attached before ActivateInstance below, so the result of
                    // activating at startup reaches them.
                    Xionix.Activation.ActivationContext.Current.NumberOfActivationsExceeded += OnNumberOfActivationsExceeded;
                    Xionix.Activation.ActivationContext.Current.SerialKeyBlocked += OnSerialKeyBlocked;
                    Xionix.Activation.ActivationContext.Current.SerialKeyExistAndDeactivationJustOccured += OnSerialKeyExistAndDeactivationJustOccured;
                    Xionix.Activation.ActivationContext.Current.SerialKeyExpired += OnSerialKeyExpired;
                    Xionix.Activation.ActivationContext.Current.SerialKeyInvalid += OnSerialKeyInvalid;
                    Xionix.Activation.ActivationContext.Current.SerialKeyNearExpiration += OnSerialKeyNearExpiration;
                    Xionix.Activation.ActivationContext.Current.SerialKeyValid += OnSerialKeyValid;
                    Xionix.Activation.ActivationContext.Current.SerialKeyValidAndActivationJustOccured += OnSerialKeyValidAndActivationJustOccured;
                    RegistryKey key = RegistryUtil.GetKey(@"HKLM\Software\SyriRel");
                    // The Dashboard key is created when it is missing, so the LicenseKey reads and
                    // writes below have a key to work on.
                    RegistryKey writableKey = RegistryUtil.GetWritableKey(@"HKLM\Software\SyriRel\Dashboard");
                    if (writableKey == null)
                    {
                        RegistryUtil.CreateKey(@"HKLM\Software\SyriRel\Dashboard");
                        writableKey = RegistryUtil.GetWritableKey(@"HKLM\Software\SyriRel\Dashboard");
                    }
                    // Copies an older SerialKey from the program key into Dashboard's LicenseKey,
                    // without replacing a LicenseKey that is already there.
                    if ((key != null) && ((key.GetValue("SerialKey") != null) && (writableKey.GetValue("LicenseKey") == null)))
                    {
                        writableKey.SetValue("LicenseKey", key.GetValue("SerialKey"));
                    }
                    // Activation is requested only when a license key is stored.
                    // UpdateRegistrationState deletes that key after an invalid or deactivated
                    // result, so such a key is not submitted on later starts.
                    if (writableKey.GetValue("LicenseKey") != null)
                    {
                        Xionix.Activation.ActivationContext.Current.ActivateInstance(ActivationService.Product.SyriRel, (string) writableKey.GetValue("LicenseKey"), Application.StartupPath, true);
                    }
                    Application.Run(new MainForm());
                }
                // Keeps the mutex reachable until Application.Run has returned, so the garbage
                // collector cannot release it while the window is open.
                GC.KeepAlive(mutex);
            }
            catch (Exception exception)
            {
                // Logging is set up again here because the exception may have been thrown before
                // the first Init call.
                LogManager.Init(DateTime.Today.Date.Year + "_" + DateTime.Today.Date.Month + "_" + DateTime.Today.Date.Day);
                LogManager.Log(Modules.APPLICATION, exception);
                if (new YNDialog().show("Fault report", "SyriRel has encountered fatal error during execution. Would you like to send an error report?") == DialogResult.Yes)
                {
                    new SendingForm().ShowDialog();
                }
            }
        }

        /// <summary>
        /// Completes a non-silent successful activation: it marks the copy registered, stores the
        /// serial key, removes the upgrade shortcuts and the RSAgent startup entry, moves the main
        /// form to fixing or scanning, and sets Upgraded to 1. Each cleanup step sits in its own
        /// try, so a failing step does not stop the rest or the final message.
        /// </summary>
        private static void RegistrationSuccessfull(ActivationResponseEventArgs args)
        {
            Store.SetOption("registered_copy", true);
            RegistryKey writableKey = RegistryUtil.GetWritableKey(@"HKLM\SOFTWARE\SyriRel\Dashboard");
            writableKey.SetValue("LicenseKey", args.SerialKey);
            try
            {
                // UpgradeShortcut is read from the Dashboard key; when the value is absent,
                // ToString throws and the empty catch skips the deletion.
                string shortcutPath = writableKey.GetValue("UpgradeShortcut").ToString();
                if (File.Exists(shortcutPath))
                {
                    File.Delete(shortcutPath);
                }
            }
            catch (Exception)
            {
            }
            writableKey.Close();
            // Tells the registered handlers that a serial key was entered; MainForm forwards this
            // key to all three of its panels.
            MessageDispatcher.SendMessage("serial_entered", null);
            try
            {
                RegistryKey runKey = RegistryUtil.GetWritableKey(@"HKLM\Software\Microsoft\Windows\CurrentVersion\Run");
                runKey.DeleteValue("RSAgent");
            }
            catch (Exception exception)
            {
                LogManager.Log(Modules.ERRORS, exception);
            }
            try
            {
                RegistryKey syriRelKey = RegistryUtil.GetWritableKey(@"HKLM\Software\SyriRel");
                string path = (string) syriRelKey.GetValue("UpgradeShortcut");
                File.Delete(path);
            }
            catch (Exception exception2)
            {
                LogManager.Log(Modules.ERRORS, exception2);
            }
            // fix_after_serial_input decides where the main form goes next. Both keys switch to
            // the scan tab; go_fining then passes go_fining to the content panel, while
            // go_select_scan passes scan.
            if (Store.GetOption("fix_after_serial_input"))
            {
                MessageDispatcher.SendMessage("go_fining", null);
            }
            else
            {
                MessageDispatcher.SendMessage("go_select_scan", null);
            }
            RegistryKey dashboardKey = RegistryUtil.GetWritableKey(@"HKLM\SOFTWARE\SyriRel\Dashboard");
            dashboardKey.SetValue("Upgraded", 1);
            dashboardKey.Close();
            try
            {
                // The RSAgent process is stopped, and its Run entry is deleted only if it is still
                // present.
                Helper.KillProcess("RSAgent");
                RegistryKey agentRunKey = RegistryUtil.GetWritableKey(@"HKLM\Software\Microsoft\Windows\CurrentVersion\Run");
                if (agentRunKey.GetValue("RSAgent") != null)
                {
                    agentRunKey.DeleteValue("RSAgent");
                }
                string upgradeShortcut = Helper.GetStringValueFromRegistry("UpgradeShortcut");
                File.Delete(upgradeShortcut);
            }
            catch (Exception exception3)
            {
                LogManager.Log(Modules.SYSTEM, exception3);
            }
            MessageBox.Show("Congratulations! Your copy of SyriRel is now activated.");
        }

        /// <summary>
        /// Keeps the Dashboard values in step with a license result. An unregistered outcome
        /// deletes any stored LicenseKey, so Main will not submit it on the next start, and
        /// Upgraded is written as 1 or 0.
        /// </summary>
        private static void UpdateRegistrationState(string key, bool registered)
        {
            if (!registered)
            {
                RegistryKey writableKey = RegistryUtil.GetWritableKey(@"HKLM\Software\SyriRel\Dashboard");
                if (writableKey.GetValue("LicenseKey") != null)
                {
                    writableKey.DeleteValue("LicenseKey");
                }
            }
            RegistryKey dashboardKey = RegistryUtil.GetWritableKey(@"HKLM\SOFTWARE\SyriRel\Dashboard");
            dashboardKey.SetValue("Upgraded", registered ? 1 : 0);
            dashboardKey.Close();
        }

        /// <summary>
        /// A silent result only sets the registered flag, while an interactive one runs the full
        /// success path with its cleanup, navigation and message.
        /// </summary>
        private static void OnSerialKeyValidAndActivationJustOccured(ActivationResponseEventArgs args)
        {
            if (!args.SilentMode)
            {
                RegistrationSuccessfull(args);
            }
            else
            {
                Store.SetOption("registered_copy", true);
            }
        }

        /// <summary>
        /// A plain valid result is handled the same way as a fresh activation.
        /// </summary>
        private static void OnSerialKeyValid(ActivationResponseEventArgs args)
        {
            if (!args.SilentMode)
            {
                RegistrationSuccessfull(args);
            }
            else
            {
                Store.SetOption("registered_copy", true);
            }
        }

        /// <summary>
        /// A key near expiration still counts as registered, and the renewal dialog is shown in
        /// both modes; in interactive mode it follows the success path.
        /// </summary>
        private static void OnSerialKeyNearExpiration(ActivationResponseEventArgs args)
        {
            if (!args.SilentMode)
            {
                RegistrationSuccessfull(args);
                ShowNearExpirationDialog(args);
            }
            else
            {
                Store.SetOption("registered_copy", true);
                ShowNearExpirationDialog(args);
            }
        }

        private static void ShowNearExpirationDialog(ActivationResponseEventArgs args)
        {
            // The days left are Expires minus now, truncated toward zero: 2 days 20 hours gives 2,
            // and less than a day gives 0.
            string message = string.Format("Your copy of {0} will be expiring in {1} day(s). To continue using {0} without interruption, please renew your subscription.", "SyriRel", args.Expires.Subtract(DateTime.Now).Days);
            // The renewal address carries the serial key as a query value.
            string renewUrl = "http://www.vendor.example/products/syrirel/renew.php?key=" + args.SerialKey;
            new ActivationDialog("SyriRel Expiration", "Your Subscription is Expiring Soon!", message, "Renew", renewUrl).ShowDialog();
        }

        /// <summary>
        /// The error box is shown only in interactive mode, but the stored license is cleared
        /// either way.
        /// </summary>
        private static void OnSerialKeyInvalid(ActivationResponseEventArgs args)
        {
            if (!args.SilentMode)
            {
                MessageBox.Show(string.Format("Serial Key {0} is not valid.", args.SerialKey));
            }
            UpdateRegistrationState(args.SerialKey, false);
            Store.SetOption("registered_copy", false);
        }

        /// <summary>
        /// Expiry clears the registered flag and shows the renewal dialog even in silent mode. The
        /// stored LicenseKey is left in place, so it is submitted again on the next start.
        /// </summary>
        private static void OnSerialKeyExpired(ActivationResponseEventArgs args)
        {
            Store.SetOption("registered_copy", false);
            string message = string.Format("Your copy of {0} has expired. To continue using {0}, please renew your subscription.", "SyriRel");
            string renewUrl = "http://www.vendor.example/products/syrirel/renew.php?key=" + args.SerialKey;
            new ActivationDialog("SyriRel Expiration", "Your Subscription Has Expired!", message, "Renew", renewUrl).ShowDialog();
        }

        /// <summary>
        /// Deactivation is handled like an invalid key: a notice in interactive mode, then the
        /// stored license key and the registered flag are cleared.
        /// </summary>
        private static void OnSerialKeyExistAndDeactivationJustOccured(ActivationResponseEventArgs args)
        {
            if (!args.SilentMode)
            {
                MessageBox.Show(string.Format("Application instance deactivated.", new object[0]));
            }
            UpdateRegistrationState(args.SerialKey, false);
            Store.SetOption("registered_copy", false);
        }

        /// <summary>
        /// A blocked key clears the registered flag and always shows a dialog whose contact link is
        /// built from the serial key; the stored LicenseKey is kept.
        /// </summary>
        private static void OnSerialKeyBlocked(ActivationResponseEventArgs args)
        {
            Store.SetOption("registered_copy", false);
            string message = string.Format("We apologize for the inconvenience, but your account has been blocked temporarily. Please contact our support department using the link below to determine why.", new object[0]);
            string contactUrl = "http://www.vendor.example/products/syrirel/abuse.php?key=" + args.SerialKey;
            new ActivationDialog("Account has been blocked", "Your Account Has Been Blocked!", message, "Contact", contactUrl).ShowDialog();
        }

        /// <summary>
        /// Like a blocked key, this clears the flag and always shows a dialog, here offering more
        /// licenses through a page address that carries the serial key.
        /// </summary>
        private static void OnNumberOfActivationsExceeded(ActivationResponseEventArgs args)
        {
            Store.SetOption("registered_copy", false);
            string message = string.Format("You have exceeded your number of licenses. To continue using {0}, you must first deactivate an existing copy or obtain another license key.", "SyriRel");
            string upgradeUrl = "http://www.vendor.example/products/syrirel/upgrade.php?key=" + args.SerialKey;
            new ActivationDialog("SyriRel License Limit", "License Limit Exceeded!", message, "Add Licenses", upgradeUrl).ShowDialog();
        }
    }
}
