/*
 * Fills DataTables from registry data under HKLM\SOFTWARE\SyriRel. One method lists keyword
 * strings. The other lists, for each scanner analyzer, the entries marked as ignored. Both clear
 * the table first, so each call replaces its rows, and both close every key they open.
 */
using System.Data;
using Microsoft.Win32;
using SyriRel.RegistryUtility;
using SyriRel.RegScanner;

namespace SyriRel.Controls.Pages
{
    class IgnoreFiller
    {
        //create keywords data table
        public static void createKeywords(DataTable ds)
        {
            ds.Clear();

            RegistryKey rsSettings = RegistryUtil.GetKey("HKLM\\SOFTWARE\\SyriRel");


            if (rsSettings != null)
            {
                // The value has to be a multi-string, which GetValue returns as string[]; when the
                // value is absent it is null and no rows are added.
                string[] ss = (string[])rsSettings.GetValue("keywords");

                if (ss != null)
                {
                    foreach (string s in ss)
                    {
                        DataRow dr = ds.NewRow();
                        dr[0] = s;
                        ds.Rows.Add(dr);
                    }
                }
                rsSettings.Close();
            }

        }

        //create data table
        public static void create(DataTable ds)
        {
            ds.Clear();
            for (int i = 0; i < Scanner.Instance.Analyzers.Count; i++)
            {
                // Each analyzer has its own subkey named after it; when the key comes back null,
                // that analyzer adds no rows.
                RegistryKey rsSettings = RegistryUtil.GetWritableKey("HKLM\\SOFTWARE\\SyriRel\\Ignore\\" + Scanner.Instance.Analyzers[i].Name);

                if (rsSettings !=null)
                {
                    foreach (string s in rsSettings.GetValueNames())
                    {
                        // Only DWORD values equal to 1 are listed. Example: a subkey holding A=1
                        // and B=0 gives one row, with the analyzer name in column 0 and A in
                        // column 1.
                        if ((int)rsSettings.GetValue(s) == 1)
                        {
                            DataRow dr = ds.NewRow();
                            dr[0] = Scanner.Instance.Analyzers[i].Name;
                            dr[1] = s;
                            ds.Rows.Add(dr);
                        }
                    }
                    rsSettings.Close();
                }
            }
        }
    }
}
