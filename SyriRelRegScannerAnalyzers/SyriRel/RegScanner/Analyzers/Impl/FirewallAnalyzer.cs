/*
 * Reads each value under the firewall rules key, splits its data into '|'-separated fields, and
 * checks every field named App by expanding environment variables in its path and testing for a
 * file or folder there. A missing path, or an App field with no '=', is reported through
 * AddValueError against the rule's value name, which still applies the black list and ignore
 * keywords. A rule whose data cannot be read as a string is logged, and the loop goes on with the
 * next rule.
 */
using System;
using SyriRel.Logger;
using SyriRel.RegistryUtility;

namespace SyriRel.RegScanner.Analyzers.Impl
{
    /// <summary>
    /// Reports firewall rules whose App= path no longer exists.
    /// </summary>
    public class FirewallAnalyzer: AbstractAnalyzer
    {
        public FirewallAnalyzer()
        {
            FixLogModuleName = Modules.FIX_FIREWALL;
            ScanLogModuleName = Modules.SCAN_FIREWALL;
        }

        public override void routine()
        {
            LogManager.Log(Modules.SCAN_FIREWALL, " > routine");

            blockListPatterns.Clear();
            blockListPatterns.Add("bttray");
            blockListPatterns.Add("bluetooth");
            blockListPatterns.Add("norton");
            blockListPatterns.Add("mcafee");
            blockListPatterns.Add("system32");
            blockListPatterns.Add("quicktime");
            blockListPatterns.Add("flash");
            blockListPatterns.Add("quickbooks");
            blockListPatterns.Add("outlook.pst");
            blockListPatterns.Add("symantec");

            int count = 0;
            // Reads ControlSet001 directly instead of CurrentControlSet.
            Microsoft.Win32.RegistryKey k = RegistryUtil.GetKey(@"HKLM\SYSTEM\ControlSet001\Services\SharedAccess\Parameters\FirewallPolicy\FirewallRules");
            // If the key cannot be opened, the scan adds nothing and logs only its entry and exit.
            if (k != null)
            {
                foreach (string value in k.GetValueNames())
                {
                    try
                    {
                        // The value name only identifies the rule; its data is split on '|' into
                        // fields such as "App=C:\x.exe".
                        string[] fields = ((string)k.GetValue(value)).Split('|');
                        foreach (string field in fields)
                        {
                            // The name match is case-sensitive, so "app=" is not checked; a field
                            // with no '=' gives its whole text here.
                            if (field.Split('=')[0] == "App")
                            {
                                count++;
                                // count runs across every rule in the key, so progress moves on
                                // every tenth App field.
                                if (count % pause == 0)
                                {
                                    Current = field;
                                }
                                // parts[1] is only the text between the first and second '=', so
                                // for "App=C:\x.exe" it is "C:\x.exe".
                                string[] parts = field.Split('=');
                                // An App field with no '=' is treated like a missing program.
                                if (parts.Length < 2)
                                {
                                    AddValueError(k.Name, value, "Application not exists");
                                    // continue moves to the next field of the same rule, not to
                                    // the next rule.
                                    continue;
                                }
                                else if (!FileExists(Environment.ExpandEnvironmentVariables(parts[1])))
                                {
                                    AddValueError(k.Name, value, "Application not exists");
                                    continue;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.Log(Modules.SCAN_FIREWALL, ex);
                    }
                }
            }

            LogManager.Log(Modules.SCAN_FIREWALL, " < routine");
        }

        public override string Name
        {
            get
            {
                return "Firewall rules";
            }
        }
    }
}
