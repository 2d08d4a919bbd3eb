/*
 * Appends lines to one file, each prefixed with the current long time string in brackets. Each
 * call opens the file in append mode and closes it again, so no handle stays open between calls.
 * I/O and formatting errors are swallowed by empty catch blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
namespace SyriRel.Logger
{
    /// <summary>
    /// The TimeStampLogger adds a current timestamp to every logged item
    /// </summary>
    public class TimeStampLogger : ILogger
    {
        /// <summary>
        /// Full path given by LogManager; it is not checked until the first write.
        /// </summary>
        String filename;

        public TimeStampLogger(String filename)
        {
            this.filename = filename;
        }

        public void Log(string s)
        {
            try
            {
                TextWriter tw = new StreamWriter(filename, true);
                // The file and its folder must be writable; otherwise the empty catch drops the
                // message.
                tw.WriteLine("[" + DateTime.Now.ToLongTimeString() + "] " + s);
                tw.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// The six lines are written with six separate timestamps, so their times can differ. An
        /// exception that was never thrown has a null TargetSite, so building the second line
        /// raises an error that the catch swallows; the first line was already written and stays in
        /// the file.
        /// </summary>
        public void Log(Exception ex)
        {
            try
            {
                using (TextWriter tw = new StreamWriter(filename, true))
                {
                    StackTrace st = new StackTrace(ex, true);
                    tw.WriteLine("[" + DateTime.Now.ToLongTimeString() +
                        "] *****  Exception occured: " + ex.Message + " *****");
                    tw.WriteLine("[" + DateTime.Now.ToLongTimeString() +
                        "] *****      in method: " + ex.TargetSite.DeclaringType +
                        "::" + st.GetFrame(0).GetMethod() + " *****");
                    tw.WriteLine("[" + DateTime.Now.ToLongTimeString() +
                        "] *****      in file: " + ex.TargetSite.Module.FullyQualifiedName +
                        "::" + st.GetFrame(0).GetFileName() + " *****");
                    tw.WriteLine("[" + DateTime.Now.ToLongTimeString() +
                        "] *****      at position: " + st.GetFrame(0).GetFileLineNumber() +
                        ":" + st.GetFrame(0).GetFileColumnNumber() + " *****");
                    tw.WriteLine("[" + DateTime.Now.ToLongTimeString() +
                        "] *****      with trace: ");
                    tw.WriteLine("[" + DateTime.Now.ToLongTimeString() +
                        "] " + ex.StackTrace);
                    tw.Close();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Later Log calls recreate the deleted file.
        /// </summary>
        public void Clear()
        {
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
