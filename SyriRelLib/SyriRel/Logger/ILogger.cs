using System;

namespace SyriRel.Logger
{
    /// <summary>
    /// ILogger object can be used to log messages externally.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Logs a certain message. Can be any plain text.
        /// </summary>
        /// <param name="s"></param>
        void Log(String s);

        /// <summary>
        /// Logs a certain exception
        /// </summary>
        /// <param name="e"></param>
        void Log(Exception e);

        /// <summary>
        /// Clears the file opened for logging.
        /// </summary>
        void Clear();
    }

    /// <summary>
    /// LogType determines the type of log that will be created.
    /// We need a TimeStamp log or just a plain Text log.
    /// </summary>
    public enum LogType { PlainText, TimeStamped };
}
