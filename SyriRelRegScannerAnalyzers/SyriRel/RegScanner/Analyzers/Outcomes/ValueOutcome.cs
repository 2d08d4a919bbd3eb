/*
 * Outcome for one registry value. Fixing opens Key for writing and deletes the value named by
 * Value if it is present, where an empty Value means the key's default value. A failure blacklists
 * the key and value pair. IsIgnored honours key-level blacklist and ignore entries only when Value
 * is empty; named values are matched at value level alone.
 */
using System;
using Microsoft.Win32;
using SyriRel.Ignore;
using SyriRel.RegistryUtility;
using SyriRel.Logger;

namespace SyriRel.RegScanner.Analyzers.Outcomes
{
    public class ValueOutcome:AnalyserOutcome
    {
        #region Methods
        public override bool FixItem()
        {
            bool success=false;
            IsFixed = true;
            try
            {
                using (RegistryKey key = RegistryUtil.GetWritableKey(Key))
                if (key != null)
                {
                    // A value already gone, or a null key, counts as success because nothing is
                    // left to delete.
                    if (key.GetValue(Value) != null)
                    {
                        key.DeleteValue(Value);
                    }
                }
                success = true;
            }
            catch (Exception)
            {
                success = false;
            }
            if (!success)
            {
                Blacklist.add(Key, Value, Analyzer);
            }
            return success;
        }

        public override bool IsIgnored()
        {
            // A named value is matched only by its own entries, so ignoring the whole key does not
            // hide it.
            if (Value != "")
            {
                return
                    Blacklist.is_ignored(Key,Value, Analyzer)
                        ||
                        Ignores.is_ignored(Key, Value, Analyzer);
            }
            return
                Blacklist.is_ignored(Key, Value, Analyzer)
                    ||
                    Ignores.is_ignored(Key, Value, Analyzer)
                    ||
                    Blacklist.is_ignored(Key, Analyzer)
                    ||
                    Ignores.is_ignored(Key, Analyzer);
        }

        public override void Ignore()
        {
            Ignores.add(Key, Value, Analyzer);
        }
        #endregion
    }
}
