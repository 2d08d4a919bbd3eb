using System;
using System.IO;
using System.Diagnostics;
using SyriRel.RegistryUtility;

namespace SyriRel.Logger
{
  /// <summary>
  /// Each call opens the file in append mode and then closes it, so the file is never held open
  /// between entries. All I/O errors are swallowed.
  /// </summary>
  public class TimeStampLogger:ILogger
  {
    private string filename;
    /// <summary>
    /// Constructor, defines the log file
    /// </summary>
    /// <param name="filename">Filename of the log file</param>
    public TimeStampLogger(string filename)
    {
      this.filename = filename;
    }

    /// <summary>
    /// Logs a a timestamp followed byu the text
    /// </summary>
    /// <param name="s">Text</param>
    public void Log(string s)
    {
      try
      {
        TextWriter tw = new StreamWriter(this.filename, true);
        // Only the time of day is written, without the date, so entries from different days cannot
        // be told apart by their stamp.
        tw.WriteLine("[" + DateTime.Now.ToLongTimeString() + "] " + s);
        tw.Close();
      }
      catch
      {
      }
    }

    /// <summary>
    /// Log an exception with timestamp
    /// </summary>
    /// <param name="ex">Exception to log</param>
    public void Log(Exception ex)
    {
      try
      {
        TextWriter tw = new StreamWriter(this.filename, true);
        // Passing true captures file and line information when symbols are available. Otherwise
        // the file name is null and the line number is 0.
        StackTrace stackTrace = new StackTrace(ex, true);
        tw.WriteLine("[" + DateTime.Now.ToLongTimeString() + "] *****  Exception occured: " + ex.Message + " *****");
        // TargetSite is null for an exception that was never thrown. The resulting
        // NullReferenceException is swallowed, and the entry is partly written or lost.
        tw.WriteLine("[" + DateTime.Now.ToLongTimeString() + "] *****      in method: " + ex.TargetSite.DeclaringType.ToString() + "::" + stackTrace.GetFrame(0).GetMethod() + " *****");        
        tw.WriteLine("[" + DateTime.Now.ToLongTimeString() + "] *****      in file: " + ex.TargetSite.Module.FullyQualifiedName.ToString() + "::" + stackTrace.GetFrame(0).GetFileName() + " *****");
        tw.WriteLine("[" + DateTime.Now.ToLongTimeString() + "] *****      at position: " + stackTrace.GetFrame(0).GetFileLineNumber() + ":" + stackTrace.GetFrame(0).GetFileColumnNumber() + " *****");
        tw.WriteLine("[" + DateTime.Now.ToLongTimeString() + "] *****      with trace: ");
        tw.WriteLine("[" + DateTime.Now.ToLongTimeString() + "] " + ex.StackTrace);
        tw.Close();
      }
      catch
      {
      }
    }

    /// <summary>
    /// Clears our logging file
    /// </summary>
    public void Clear()
    {
      try
      {
        // Clearing removes the file. The next Log call creates it again.
        File.Delete(this.filename);
      }
      catch
      {
      }
    }
  }

  /// <summary>
  /// This logger has the same append-per-call behaviour as TimeStampLogger but writes no time
  /// prefix.
  /// </summary>
  public class PlainTextLogger : ILogger
  {
    //local filename
    private string filename;

    /// <summary>
    /// Constructor, set up filename
    /// </summary>
    /// <param name="filename">Logging filename</param>
    public PlainTextLogger(string filename)
    {
      this.filename = filename;
    }

    /// <summary>
    /// Logs some text without timestamp
    /// </summary>
    /// <param name="s">Text</param>
    public void Log(string s)
    {
      try
      {
        TextWriter tw = new StreamWriter(this.filename, true);
        tw.WriteLine(s);
        tw.Close();
      }
      catch { }
    }
    /// <summary>
    /// Log an exception without timestamp
    /// </summary>
    /// <param name="ex">Exception description to log</param>
    public void Log(Exception ex)
    {
      try
      {
        TextWriter tw = new StreamWriter(this.filename, true);
        StackTrace stackTrace = new StackTrace(ex, true);
        tw.WriteLine("*****  Exception occured: " + ex.Message + " *****");
        // As in TimeStampLogger, an exception that was never thrown makes this line fail, and the
        // failure is swallowed.
        tw.WriteLine("*****      in method: " + ex.TargetSite.DeclaringType.ToString() + "::" + stackTrace.GetFrame(0).GetMethod() + " *****");
        tw.WriteLine("*****      in file: " + ex.TargetSite.Module.FullyQualifiedName.ToString() + "::" + stackTrace.GetFrame(0).GetFileName() + " *****");
        tw.WriteLine("*****      at position: " + stackTrace.GetFrame(0).GetFileLineNumber() + ":" + stackTrace.GetFrame(0).GetFileColumnNumber() + " *****");
        tw.WriteLine("*****      with trace: ");
        tw.WriteLine(ex.StackTrace);
        tw.Close();
      }
      catch { }
    }
    /// <summary>
    /// Wipe the log file clean
    /// </summary>
    public void Clear()
    {
      try
      {
        File.Delete(this.filename);
      }
      catch{}
    }
  }
}
