using System;
using System.IO;
using System.Net;
using SyriRel.DataStore;
using SyriRel.FolderZipper;
using SyriRel.Logger;
using SyriRel.RegistryUtility;

namespace PushAPTInformer
{
    /// <summary>
    /// Sends the diagnostic report: the whole Logs folder that LogManager writes under the
    /// install path, zipped and posted to the report_url value of HKLM\SOFTWARE\SyriRel.
    /// </summary>
    public class LogSender
    {
        /// <summary>
        /// Blocks until the upload ends. Any failure (no report_url, no Logs folder, no answer)
        /// is logged to the remote log, never thrown.
        /// </summary>
        public static void Send()
        {
            // ZipFiles takes the output path relative to the folder it zips, so the zip is
            // written beside the Logs folder, not into it.
            string zip = Store.Path + "report.zip";

            try
            {
                string url = RegistryUtil.GetKey(@"HKLM\SOFTWARE\SyriRel").GetValue("report_url").ToString();

                ZipUtil.ZipFiles(Store.Path + "Logs", "..\\report.zip", null);

                using (WebClient wc = new WebClient())
                {
                    // A multipart/form-data POST of the zip file.
                    wc.UploadFile(url, "POST", zip);
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(Modules.REMOTE, ex);
            }
            finally
            {
                File.Delete(zip);
            }
        }
    }
}
