/*
 * Keeps scan totals between runs in the registry. save writes each analyzer's found and fixed
 * counts plus the scan date, create reads them back into a display table with running totals, and
 * info turns them into a one-line summary. Subkeys are named by analyzer position, so all three
 * rely on the same analyzer order.
 */
using System;
using System.Data;
using SyriRel.RegistryUtility;
using Microsoft.Win32;
using SyriRel.Logger;
using SyriRel.RegScanner;

namespace SyriRel.Controls.Pages
{
    /// <summary>
    /// Stores and reads per-analyzer scan totals under HKLM\SOFTWARE\SyriRel\Results, one subkey
    /// per analyzer index.
    /// </summary>
    class ResultsFiller
    {
        /// <summary>
        /// Rebuilds dt with columns name, found, fixed and remaining, and adds each analyzer's
        /// counts to totalFound and totalFixed; callers should zero them first.
        /// </summary>
        public static void create(DataTable dt, ref int totalFound, ref int totalFixed)
        {

            // Only rows are cleared; row[0] to row[3] below require dt to already have at least
            // four columns.
            dt.Clear();

            for (int i = 0; i < Scanner.Instance.Analyzers.Count; i++)
            {
                RegistryKey rk = RegistryUtil.GetWritableKey("HKLM\\SOFTWARE\\SyriRel\\Results\\" + i.ToString());

                DataRow row = dt.NewRow();

                row[0] = Scanner.Instance.Analyzers[i].Name;

                int found = 0;
                int fixeed = 0;

                // A missing key or value fails here, is logged, and leaves the counts at 0. If
                // Found parses but Fixed fails, the row keeps the found count with 0 fixed.
                try
                {
                    found = int.Parse(rk.GetValue("Found").ToString());
                    fixeed = int.Parse(rk.GetValue("Fixed").ToString());
                }
                catch (Exception ex)
                {
                    LogManager.Log(Modules.ERRORS, ex);
                }
                if (rk != null) rk.Close();

                row[1] = found.ToString();
                row[2] = fixeed.ToString();
                // Remaining is found minus fixed, so 12 found and 5 fixed gives 7.
                row[3] = (found - fixeed).ToString();

                totalFound += found;
                totalFixed += fixeed;

                dt.Rows.Add(row);
            }
        }

        public static void save()
        {
            for (int i = 0; i < Scanner.Instance.Analyzers.Count; i++)
            {
                // The parent key and the subkey are created before the subkey is opened for
                // writing.
                RegistryUtil.CreateKey("HKLM\\SOFTWARE\\SyriRel\\Results");
                RegistryUtil.CreateKey("HKLM\\SOFTWARE\\SyriRel\\Results\\" + i.ToString());
                RegistryKey rk = RegistryUtil.GetWritableKey("HKLM\\SOFTWARE\\SyriRel\\Results\\" + i.ToString());

                // Found includes results already ignored and removed, so 8 remaining plus 3
                // ignored saves 11. Fixed is counted only among the remaining results.
                int found = Scanner.Instance.Analyzers[i].getResults().Count + Scanner.Instance.Analyzers[i].Ignored;
                int fixeed = 0;

                for (int j = 0; j < Scanner.Instance.Analyzers[i].getResults().Count; j++)
                {
                    if (Scanner.Instance.Analyzers[i].getResults()[j].IsFixed)
                        fixeed++;
                }
                LogManager.Log(Modules.BLACKLIST, Scanner.Instance.Analyzers[i].Name + "(" + Scanner.Instance.Analyzers[i].getResults().Count.ToString() + ")   " + fixeed.ToString());


                rk.SetValue("Found", found);
                rk.SetValue("Fixed", fixeed);
                rk.Close();
            }
            RegistryKey rs = RegistryUtil.GetWritableKey("HKLM\\SOFTWARE\\SyriRel\\Results");
            // Stored as a culture-formatted string, which info reads back with DateTime.Parse.
            rs.SetValue("Date", DateTime.Today.ToString());
            rs.Close();
        }

        public static string info()
        {
            try
            {
                int found = 0;
                for (int i = 0; i < Scanner.Instance.Analyzers.Count; i++)
                {
                    using (RegistryKey rk = RegistryUtil.GetWritableKey("HKLM\\SOFTWARE\\SyriRel\\Results\\" + i.ToString()))
                        found += int.Parse(rk.GetValue("Found").ToString());
                }

                string savedDate;
                using (RegistryKey rs = RegistryUtil.GetWritableKey("HKLM\\SOFTWARE\\SyriRel\\Results"))
                    savedDate = rs.GetValue("Date").ToString();
                DateTime dt = DateTime.Parse(savedDate);

                return "The last scan performed on " + dt.ToShortDateString() + " found " + found.ToString() + " errors.";
            }
            catch (Exception e)
            {
                LogManager.Log(Modules.ERRORS, e);
                // Any missing key or value, or any number that fails to parse, yields an empty
                // summary instead of an error.
                return "";
            }
        }
    }
}
