/*
 * Finds registry keys under each HKU subkey except .DEFAULT that hold no values and whose subkeys,
 * at any depth, hold none either. routine opens HKU and hands each hive to process, which recurses
 * depth-first and reports each empty key through AddKeyError. The count field, shared by all the
 * recursive calls, drives the progress text in Current.
 */
using System;
using SyriRel.RegistryUtility;
using Microsoft.Win32;
using SyriRel.Logger;

namespace SyriRel.RegScanner.Analyzers.Impl
{
    public class EmptyKeysAnalyzer : AbstractAnalyzer
    {
        public EmptyKeysAnalyzer()
        {
            FixLogModuleName = Modules.FIX_EMPTY_KEYS;
            ScanLogModuleName = Modules.SCAN_EMPTY_KEYS;
        }
        
        /// <summary>
        /// Returns true when k has no values and every subkey is empty too. For example, if A has
        /// no values and one subkey B with no values or subkeys, B is reported first on its own
        /// call, then A. If B held a value, process(B) would return false and A would not be
        /// reported.
        /// </summary>
        public bool process(RegistryKey k)
        {
            LogManager.Log(Modules.SCAN_EMPTY_KEYS, " > process");
            
                bool empty = true;
                // A null k, which OpenSubKey returns for a subkey that no longer exists, throws
                // either in the progress update here or in the inner try. Both catches mark the
                // key as not empty, so its parent is not reported.
                try
                {
                    count++;
                    if (count % pause == 0)
                    {
                        Current = k.ToString();
                    }
                    try
                    {
                        string[] keys = k.GetSubKeyNames();
                        string[] vals = k.GetValueNames();
                        
                        foreach (string key in keys)
                        {
                            // Every subkey is visited, so empty keys after a non-empty sibling are
                            // reported too.
                            using (RegistryKey sub = k.OpenSubKey(key))
                                empty = process(sub) && empty;
                        }

                        if (empty && (vals.Length == 0))
                        {
                            AddKeyError(k.Name, "Empty Key");
                        }
                        else
                        {
                            empty = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A key that cannot be read is not known to be empty.
                        empty = false;
                        LogManager.Log(Modules.SCAN_EMPTY_KEYS, ex);
                    }
                }
                catch (Exception ex)
                {
                    empty = false;
                    LogManager.Log(Modules.SCAN_EMPTY_KEYS, ex);
                }
                                    
            LogManager.Log(Modules.SCAN_EMPTY_KEYS, " < process()");

            return empty;
        }

        /// <summary>
        /// Keys visited in the current scan; routine resets it to zero.
        /// </summary>
        int count;

        public override void routine()
        {
            LogManager.Log(Modules.SCAN_EMPTY_KEYS, " > routine()");
            count = 0;
            RegistryKey k = RegistryUtil.GetKey("HKU");
            
            foreach (string s in k.GetSubKeyNames())
            {
                // .DEFAULT is skipped (in any case, as Mono gives key names in lower case); every
                // other loaded hive, including the class hives, is scanned.
                if (s.ToUpper() == ".DEFAULT") continue;
                try
                {
                    using (RegistryKey hive = k.OpenSubKey(s))
                        process(hive);

                }
                catch (Exception ex)
                {
                    LogManager.Log(Modules.SCAN_EMPTY_KEYS, ex);
                }
            }
            LogManager.Log(Modules.SCAN_EMPTY_KEYS, " < routine()");
        }

        public override string Name
        {
            get
            {
                return "Empty Registry Keys";
            }
        }
    }
}
