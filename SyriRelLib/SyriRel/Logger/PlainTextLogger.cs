using System;
using System.Diagnostics;
using System.IO;
namespace SyriRel.Logger
{
    /// <summary>
    /// The PlainTextLogger logs messages to a plain text file. There will be
    /// no timestamping option.
    /// </summary>
    public class PlainTextLogger : ILogger
    {
        String filename;

        /// <summary>
        /// The file is opened anew for every call, so no handle stays open between writes.
        /// </summary>
        public PlainTextLogger(String filename)
        {
            this.filename = filename;
        }

        /// <summary>
        /// Logs a certain message to the text file
        /// </summary>
        /// <param name="s"></param>
        public void Log(string s)
        {
            // Write failures are swallowed so that logging can never break the caller.
            try
            {
                TextWriter tw = new StreamWriter(filename, true);
                tw.WriteLine(s);
                tw.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Logs a certain complete exception trace to the text file.
        /// </summary>
        /// <param name="ex"></param>
        public void Log(Exception ex)
        {
            // Any part that fails, such as a null TargetSite or a trace without frames, aborts the
            // rest of the record quietly. The lines written before that point stay in the file.
            try
            {
                using (TextWriter tw = new StreamWriter(filename, true))
                {
                    // Passing true asks for file and line information, which is available only when
                    // debug symbols are present. Otherwise the file is null and the position is 0:0.
                    StackTrace st = new StackTrace(ex, true);
                    tw.WriteLine("*****  Exception occured: " + ex.Message + " *****");
                    tw.WriteLine("*****      in method: " + ex.TargetSite.DeclaringType +
                        "::" + st.GetFrame(0).GetMethod() + " *****");
                    tw.WriteLine("*****      in file: " + ex.TargetSite.Module.FullyQualifiedName +
                        "::" + st.GetFrame(0).GetFileName() + " *****");
                    tw.WriteLine("*****      at position: " + st.GetFrame(0).GetFileLineNumber() +
                        ":" + st.GetFrame(0).GetFileColumnNumber() + " *****");
                    tw.WriteLine("*****      with trace: ");
                    tw.WriteLine(ex.StackTrace);
                    tw.Close();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Deletes the corresponding log file from the disk
        /// </summary>
        public void Clear()
        {
            // Clearing deletes the file itself; the next Log call creates it again.
            try
            {
                File.Delete(filename);
            }
            catch
            {
            }
        }
    }
}
