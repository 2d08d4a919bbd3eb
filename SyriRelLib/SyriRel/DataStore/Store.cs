/*
 * Holds process-wide static state: a processing flag, a silent-scan flag, the main thread name,
 * and an in-memory table of named boolean options. Path resolves the program's base folder from
 * the registry.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using SyriRel.RegistryUtility;

namespace SyriRel.DataStore
{
  public class Store
  {

    private static bool processing = false;
    private static bool silentScan = false;
    private static string mainThreadName;
    private static Dictionary<string, bool> boolOptions=new Dictionary<string, bool>();


    public static bool Processing
    {
      get
      {
        return processing;
      }
      set
      {
        processing = value;
      }
    }


    /// <summary>
    /// Reads the "Path" value under HKLM\SOFTWARE\SyriRel. If the key or value is missing or
    /// reading fails, it falls back to the current directory. Either way the result ends with a
    /// backslash.
    /// </summary>
    public static string Path
    {
        get
        {
          string path="";
          try
          {
            path = RegistryUtil.GetKey("HKLM\\SOFTWARE\\SyriRel").GetValue("Path").ToString() + "\\";
          }catch(Exception)
          {
            path = Environment.CurrentDirectory + "\\";
          }

          return path;
        }
    }

    public static string MainThreadName
    {
      get { return mainThreadName; }
      set { mainThreadName = value; }
    }
    public static bool SilentScan
    {
      get { return silentScan; }
      set { silentScan = value; }
    }

    /// <summary>
    /// Names that were never set read as false.
    /// </summary>
    public static bool GetOption(string name)
    {
      bool value=false;

      if (boolOptions.ContainsKey(name))
      {
        value = boolOptions[name];
      }

      return value;
    }

    /// <summary>
    /// Setting an existing name overwrites its value, and a new name is added.
    /// </summary>
    public static void SetOption(string name, bool value)
    {
      boolOptions[name] = value;
    }
  }

}
