/*
 * Represents a registry key flagged by an analyzer. Fixing deletes the whole key, and a failed
 * deletion blacklists it, so it counts as ignored, as does an entry added by Ignore.
 */
using System;
using Microsoft.Win32;

using SyriRel.RegistryUtility;
using SyriRel.Ignore;

namespace SyriRel.RegScanner.Analyzers.Outcomes {
	public class KeyOutcome : AnalyserOutcome {
	    
		public override bool FixItem() {
		    
		    bool res = false;
            // IsFixed is set before the attempt, so it stays true even when deletion fails.
            this.IsFixed = true;

		    try {

                RegistryKey writable = RegistryUtil.GetWritableKey(this.Key);
                // A key that cannot be opened writable is treated as already gone and still counts
                // as success.
                if (writable != null)
                {
                    // The handle is used only for the key's full name and is closed before
                    // DeleteKey runs.
                    String k = writable.Name;
                    writable.Close();
                    RegistryUtil.DeleteKey(k);
                }
			    IsFixed = true;
			    res = true;
			} catch (Exception) {
			    res = false;
			}
			
			if (!res) Blacklist.add(this.Key, Analyzer);

			return res;
		}

		public override bool IsIgnored() {
			return Blacklist.is_ignored(this.Key, Analyzer) || Ignores.is_ignored(this.Key, Analyzer);
		}

        public override void Ignore() {
			Ignores.add(this.Key, Analyzer);
		}
	}
}
