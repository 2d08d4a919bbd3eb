/*
 * Outcome for an error that names a file. Fixing deletes the file at Key if it exists. A failed
 * delete adds Key to the blacklist for this analyzer, and IsIgnored consults that blacklist
 * together with the user's ignore list.
 */
using System;
using Microsoft.Win32;
using SyriRel.Ignore;

namespace SyriRel.RegScanner.Analyzers.Outcomes
{
    public class FileOutcome:AnalyserOutcome
    {
        public override bool FixItem()
        {
            bool success=false;
            // IsFixed is set before the attempt, so it stays true even when the delete throws and
            // success is false.
            IsFixed = true;
            try
            {
                // A file that is already gone counts as a successful fix.
                if (System.IO.File.Exists(Key))
                {
                    System.IO.File.Delete(Key);
                }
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
    }
}
