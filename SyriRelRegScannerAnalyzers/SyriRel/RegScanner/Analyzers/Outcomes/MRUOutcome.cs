/*
 * Outcome for a most-recently-used list stored as single-letter values ordered by an MRUList
 * string. Fixing opens Key for writing and removes the letters held in Value from the list. It
 * then rewrites the surviving entries as a, b, c and so on, in their old order, with a matching
 * new MRUList. Any exception, including a missing MRUList, adds Key to the blacklist, which
 * IsIgnored checks together with the ignore list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using SyriRel.Ignore;
using SyriRel.RegistryUtility;

namespace SyriRel.RegScanner.Analyzers.Outcomes
{
    public class MRUOutcome : AnalyserOutcome
    {
        public List<string> Values = new List<string>();
        #region Methods
        public override bool FixItem()
        {
            bool success = false;
            IsFixed = true;
            try
            {
                using (RegistryKey key = RegistryUtil.GetWritableKey(Key))
                if (key != null)
                {
                    String mrulist = (string)key.GetValue("MRUList");
                    List<String> newvalues = new List<string>();
                    int i;
                    // Every listed value is deleted, kept or not, and one already gone is passed
                    // over; the kept ones are rewritten below. A missing MRUList makes mrulist
                    // null and throws, which counts as a failed fix.
                    for (i = 0; i < mrulist.Length; ++i)
                    {
                        // Value is searched as text, so one Value can name several letters to
                        // drop. For example, MRUList "cab" with Value "a" keeps old c then old b,
                        // deletes all three values, and rewrites them as a = old c, b = old b with
                        // MRUList "ab".
                        if (!Value.Contains(mrulist[i].ToString()))
                        {
                            String oldvalue = (string)key.GetValue(mrulist[i].ToString());
                            if (oldvalue != null)
                                newvalues.Add(oldvalue);
                        }
                        key.DeleteValue(mrulist[i].ToString(), false);
                    }
                    // New letters count up from 'a' in the order entries were kept, so the first
                    // kept entry always becomes "a".
                    char j = 'a';
                    String newmrulist = "";
                    for (i = 0; i < newvalues.Count; ++i)
                    {
                        key.SetValue(j.ToString(), newvalues[i]);
                        newmrulist += j;
                        ++j;
                    }
                    // When every entry is dropped, MRUList is written as an empty string rather
                    // than deleted.
                    key.SetValue("MRUList", newmrulist);
                    key.Close();
                }
                // A key that cannot be opened, so that GetWritableKey gives null, still counts as
                // a successful fix with nothing changed.
                IsFixed = true;
                success = true;
            }
            catch (Exception)
            {
                success = false;
            }
            if (!success)
            {
                Blacklist.add(Key, Analyzer);
            }
            return success;
        }

        public override bool IsIgnored()
        {
            return
                Blacklist.is_ignored(Key, Analyzer)
                    ||
                    Ignores.is_ignored(Key, Analyzer);
        }

        public override void Ignore()
        {
            Ignores.add(Key, Analyzer);
        }
        #endregion
    }
}
