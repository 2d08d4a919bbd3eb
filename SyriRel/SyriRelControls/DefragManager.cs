/*
 * Schedules, cancels and checks a registry defragmentation that runs at boot. SetUpDefrag appends
 * "RSDefrag" to the Session Manager BootExecute list, copies RSDefrag.exe into the system
 * directory, and writes an RSDefrag control key holding the extension-less system files and an
 * ErrorCode of 8. On a later start StartupCheck reads that ErrorCode: any other value is recorded
 * as a successful run with its date, and CancelDefrag removes the boot entries. The two state
 * properties only read stored settings.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;

using SyriRel.Settings;
using SyriRel.DataStore;
using SyriRel.RegistryUtility;
using SyriRel.Logger;

namespace SyriRelControls
{
	public class DefragManager
	{  

        private const string DefragmenterFileName = "RSDefrag";
        private const string DefragmenterFile = "RSDefrag.exe";
        private const string DefragmenterFilePathName = "\\RSDefrag.exe";

        //Setup registry for registry defragmentation.
        public static bool SetUpDefrag()
        {
            RegistryKey key = RegistryUtil.GetWritableKey("HKLM\\SYSTEM\\CurrentControlSet\\Control\\Session Manager");
            bool result = false;
            if (key != null)
            {
                string[] commands = null;

                // A single string value is wrapped in a one-element array and any other kind
                // starts an empty list; because it is written back as string[], the value becomes
                // a multi-string. Example: {"autocheck autochk *"} becomes {"autocheck autochk *",
                // "RSDefrag"}.
                if ( key.GetValueKind( "BootExecute" ) == RegistryValueKind.String )
                {
                    commands = new string[ 1 ];
                    commands[ 0 ] = ( string )key.GetValue( "BootExecute" );
                }
                else if ( key.GetValueKind( "BootExecute" ) == RegistryValueKind.MultiString )
                {
                    commands = (string[])key.GetValue("BootExecute");
                }
                else
                {
                    commands = new string[ 0 ];
                }

                if (commands != null)
                {
                    // Resize array and move items, bcz we can't do insert.
                    string[] newCommands = new string[commands.Length + 1];
                    for (int i = 0; i < commands.Length; i++)
					    newCommands[i] = commands[i];
                    // Append our execute string as the last command to execute
                    newCommands[commands.Length] = DefragmenterFileName;
                    // Save that value
                    key.SetValue("BootExecute", newCommands);

                    // Set last start information
                    SettingsManager.setBoolOption("DefragmentScheduled", true);
                    // Subtracting the milliseconds since system start from the current time gives
                    // the approximate boot time, which is stored as its tick count.
                    SettingsManager.setStringOption("LastStart", DateTime.Now.AddMilliseconds(-System.Environment.TickCount
                                                        ).Ticks.ToString());

                    // Copy the defragmenter to the system directory
                    if (File.Exists(Environment.SystemDirectory + DefragmenterFilePathName))
                        File.Delete(Environment.SystemDirectory + DefragmenterFilePathName);
                    // File.Copy without overwrite fails when the target already exists, hence the
                    // delete just above.
                    File.Copy(Store.Path + DefragmenterFile, Environment.SystemDirectory + DefragmenterFilePathName);


                    // Try to create RSDefrag key (to not do open)
                    RegistryUtil.CreateKey("HKLM\\SYSTEM\\CurrentControlSet\\Control\\RSDefrag");

                    // Try to open it (for writing)
                    RegistryKey dkey = RegistryUtil.GetWritableKey("HKLM\\SYSTEM\\CurrentControlSet\\Control\\RSDefrag");
                    if (dkey != null)
                    {
                        // Get list of all files that does not have an extension
                        ArrayList entries = new ArrayList();
                        // Mono has no system folder (SystemDirectory is "") and listing "" throws:
                        // that is logged and the list stays empty.
                        string[] systemFiles = new string[0];
                        try { systemFiles = Directory.GetFiles(Environment.SystemDirectory); }
                        catch (ArgumentException ex) { LogManager.Log(Modules.ERRORS, ex); }
                        foreach (string file in systemFiles)
                        {
                            // Keeps full paths that contain no dot, as returned by
                            // Directory.GetFiles.
                            if (!file.Contains("."))
                                entries.Add(file);
                        }

                        // Add file names of system directory
                        string[] files = (string[])entries.ToArray(typeof(string));
                        dkey.SetValue("DefragFiles", files);
                        // StartupCheck changes nothing while this value is still 8 and treats any
                        // other value as a completed run.
                        dkey.SetValue("ErrorCode", 8);
                        dkey.Close();
                    }

                    // Reported true once BootExecute is rewritten, even if the RSDefrag key could
                    // not be opened.
                    result = true;
                }

                key.Close();
            }

            return result;
        }

        //Cancel registry defragmentation.
		public static void CancelDefrag()
        {
            RegistryKey key = RegistryUtil.GetWritableKey("HKLM\\SYSTEM\\CurrentControlSet\\Control\\Session Manager");
			if (key != null)
            {
				// The value is read back as a string array, the form SetUpDefrag writes.
				string[] commands = (string[])key.GetValue("BootExecute");
				if (commands != null)
                {
					// Matches are counted first so the new array can be sized exactly, then the
					// remaining entries are copied in their original order. Example: {"autocheck
					// autochk *", "RSDefrag"} counts 1 and leaves {"autocheck autochk *"}.
					int removed = 0;
					for (int i = 0; i < commands.Length; i++)
						if (commands[i] == DefragmenterFileName || commands[i] == "NatiDefr")
							++removed;

                    // Rewritten when an entry was removed, even if none is left
					if (removed > 0)
                    {
						string[] newCommands = new string[commands.Length - removed];
						int kept = 0;

						for (int i = 0; i < commands.Length; i++)
							if (commands[i] != DefragmenterFileName && commands[i] != "NatiDefr")
								newCommands[kept++] = commands[i];

                        // Save it
						key.SetValue("BootExecute", newCommands);
					}

                    // Cleared whenever the value exists, whether or not an entry was removed.
                    SettingsManager.setBoolOption("DefragmentScheduled", false);
				}

                key.Close();
			}
		}

        // Last defragmentation date.
        public static string LastDefragDate
        {
            get
            {
                string s = SettingsManager.getStringOption("LastDefragDate");
                // An empty setting reads as "Never".
                if (s != "")
                    return s;
                return "Never";
            }
        }

        public static RegistryFragmentationState CurrentFragmentationState
        {
            get
            {
                // Reports Healthy only while the "DefragmentedFine" option is set, which
                // StartupCheck does after a completed run.
                if (SettingsManager.getBoolOption("DefragmentedFine"))
                    return RegistryFragmentationState.Healthy;

                return RegistryFragmentationState.Fragmented;
            }
        }

        //Check the result of a scheduled defragmentation.
        public static void StartupCheck()
        {
            // Open RSDefrag for writing, to check errors
            RegistryKey key = RegistryUtil.GetWritableKey("HKLM\\SYSTEM\\CurrentControlSet\\Control\\RSDefrag");
            if (key != null)
            {
                // Without an ErrorCode value, the last date is stored as "Never" and nothing else
                // changes.
                if (key.GetValue("ErrorCode") == null)
                {
                    SettingsManager.setStringOption("LastDefragDate", "Never");
                    key.Close();
                    return;
                }

            	// ErrorCode is read as a DWORD, which the registry returns as int; any value other
            	// than 8 marks the run as done, records today's date and removes the boot entries.
            	int i = (int)key.GetValue("ErrorCode");
                if (i != 8)
                {
                    SettingsManager.setBoolOption("DefragmentedFine", true);
                    SettingsManager.setStringOption("LastDefragDate", DateTime.Now.ToString("MMM dd, yyyy"));

                    // Cancel defragmentation
                    CancelDefrag();
                }

                key.Close();
            }
        }
    }
}
