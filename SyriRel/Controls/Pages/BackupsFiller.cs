/*
 * Fills a table with the backup files in the backups folder, newest first.
 */
using System;

using System.Data;
using System.IO;

using SyriRel;
using SyriRel.DataStore;
using SyriRel.Logger;

namespace SyriRel.Controls.Pages
{
    public class BackupsFiller
    {
        /// <summary>
        /// Joined by plain concatenation, so Store.Path must end with a directory separator.
        /// </summary>
        private static string backupsDir = Store.Path + "Backups";

        public static void create(DataTable dt)
        {
            // Earlier rows are discarded first; an error leaves only rows added before it.
            dt.Clear();

            try
            {
                foreach (string file in System.IO.Directory.GetFiles(backupsDir, "*.rdbz"))
                {
                    DataRow dr = dt.NewRow();
                    dr[1] = file;

                    dr[0] = System.IO.File.GetCreationTime(file);

                    dt.Rows.Add(dr);
                }

                // Sorts only the default view by creation time.
                dt.DefaultView.Sort = "[" + dt.Columns[0].ColumnName + "] desc";
            }
            catch (Exception e)
            {
                LogManager.Log(Modules.ERRORS, e);
            }
        }
    }
}
