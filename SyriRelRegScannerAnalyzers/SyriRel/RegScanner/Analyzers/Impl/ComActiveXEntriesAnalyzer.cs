/*
 * Looks for COM registrations that point nowhere. It checks top-level entries whose CLSID subkey
 * names a class that is not registered, classes whose InProcServer32 file is missing, and type
 * libraries whose win32 files are all missing. routine runs ProcessCLSIDRoot on HKCR and then on
 * HKLM\Software\classes, each inside its own try. ProcessCLSIDRoot makes several passes over the
 * root and its CLSID, Interface and TypeLib subkeys, with one progress counter shared across them.
 * Most helpers treat a null key, an absent subkey or a value without a drive path as valid. Only a
 * file found missing on disk, or an unregistered GUID, produces an error.
 */
using System;
using SyriRel.Logger;
using SyriRel.RegistryUtility;
using SyriRel.RegScanner.Analyzers;
using SyriRel.RegScanner;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace SyriRel.RegScanner.Analyzers.Impl
{
    public class ComActiveXEntriesAnalyzer : AbstractAnalyzer
    {
        public ComActiveXEntriesAnalyzer()
        {
            FixLogModuleName = Modules.FIX_COM_ACTIVE_X;
            ScanLogModuleName = Modules.SCAN_COM_ACTIVE_X;
        }

        /// <summary>
        /// Treats a string as a GUID when it is at least 10 characters long, starts with '{', ends
        /// with '}' and splits into exactly five parts on '-'. For example,
        /// "{12345678-1234-1234-1234-123456789012}" passes, and "{abc}" fails on length. The
        /// characters between the hyphens are not checked.
        /// </summary>
        bool isID(string s)
        {
            try
            {
                if (s == null) return false;
                if (s.Length < 10) return false;

                if (s[0] == '{' && s[s.Length - 1] == '}')
                {
                    string[] tmp = s.Split('-');
                    if (tmp.Length == 5)
                        return true;
                    else return false;
                }
                else return false;
            }
            catch (Exception e)
            {
                LogManager.Log(Modules.SCAN_COM_ACTIVE_X, e);
                return false;
            }
        }

        /// <summary>
        /// Returns true when no character falls outside ASCII letters and digits. An empty string
        /// also returns true, because the pattern then finds nothing to match.
        /// </summary>
        private bool IsAlphaNumeric(string str)
        {
            Regex rg = new Regex(@"[^a-zA-Z0-9]");
            return !rg.IsMatch(str);
        }

        /// <summary>
        /// Accepts names shaped like ".txt": a leading dot followed only by ASCII letters or
        /// digits. ".tar.gz" fails on its second dot, and "." fails the length test.
        /// </summary>
        bool isExt(string s)
        {
            try
            {
                if (s == null) return false;
                if (s.Length <= 1) return false;
                if (s[0] != '.') return false;
                return IsAlphaNumeric(s.Substring(1));
            }
            catch (Exception e)
            {
                LogManager.Log(Modules.SCAN_COM_ACTIVE_X, e);
                return false;
            }
        }

        /// <summary>
        /// Returns false only when InProcServer32's default value contains ":\" and FileExists
        /// reports the file missing. A null class key, no InProcServer32 subkey, or a value without
        /// a drive path all count as valid. A missing default value makes s null, so Trim throws to
        /// the caller.
        /// </summary>
        private bool CheckInProcServer(RegistryKey clsid)
        {
            if (clsid == null) return true;
            if (clsid.OpenSubKey("InProcServer32") != null)
            {
                String s = (String)clsid.OpenSubKey("InProcServer32").GetValue("");
                if (s.Trim().Contains(":\\"))
                {
                    if (!FileExists(s))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the class's TypeLib default value, a library GUID, and validates it under
        /// root\TypeLib with CheckTypeLibValid. A blank value counts as valid.
        /// </summary>
        private bool CheckTypeLib(RegistryKey clsid, string root)
        {
            if (clsid == null) return true;
            if (clsid.OpenSubKey("TypeLib") != null)
            {
                String s = (String)clsid.OpenSubKey("TypeLib").GetValue("");
                if (s.Trim() != "")
                {
                    if (!CheckTypeLibValid(s, root))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Cuts the string at the first backslash that follows its last dot. For example,
        /// "C:\x\lib.tlb\2" becomes "C:\x\lib.tlb". A string with no backslash after its last dot,
        /// such as "C:\x\lib.tlb", is returned whole.
        /// </summary>
        private String MakeTheFile(string g)
        {
            int index = g.LastIndexOf(".");
            if (index >= 0)
            {
                int index2 = g.IndexOf("\\", index);
                if (index2 >= 0)
                {
                    return g.Substring(0, index2);
                }
            }
            return g;
        }

        /// <summary>
        /// Only drive paths, containing ":\", are checked on disk; anything else is reported as fine. The
        /// path is tried as given, under the system directory, and then both again with any suffix
        /// after the file name removed.
        /// </summary>
        private bool CheckFilePath(String path)
        {
            string g = path;
            if (!g.Contains(":\\"))
            {
                return true;// because it is usally HKCR
            }

            if (FileExists(g))
            {
                return true;
            }

            if (FileExists(System.Environment.SystemDirectory + "\\" + g))
            {
                return true;
            }

            string g2 = MakeTheFile(g);

            if (FileExists(g2))
            {
                return true;
            }

            if (FileExists(System.Environment.SystemDirectory + "\\" + g2))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// verifies if exist a path for the file; a library with no win32 entry counts as valid
        /// </summary>
        public bool CheckTypeLibPath(RegistryKey typelib)
        {
            if (typelib == null) return true;
            bool exists = true;

            // Walks each subkey of the library key and each of their subkeys, looking for a win32
            // subkey. It returns true at the first win32 path CheckFilePath accepts. Because of
            // that early return, the final result is false only when at least one win32 path was
            // checked and every one failed.
            foreach (String tlibindex in typelib.GetSubKeyNames())
            {
                RegistryKey index = typelib.OpenSubKey(tlibindex);
                foreach (String indexnumber in index.GetSubKeyNames())
                {
                    if (index.OpenSubKey(indexnumber) != null
                        &&
                        index.OpenSubKey(indexnumber).OpenSubKey("win32") != null)
                    {
                        String s = (String)index.OpenSubKey(indexnumber).OpenSubKey("win32").GetValue("");
                        exists = CheckFilePath(s);
                        if (exists)
                        {
                            return true;
                        }
                        else
                        {
                            LogManager.Log(Modules.SCAN_COM_ACTIVE_X, " !!");
                        }
                    }
                }
            }
            return exists;
        }

        /// <summary>
        /// A null GUID counts as valid, but a GUID with no key under root\TypeLib counts as
        /// invalid. Otherwise the result is CheckTypeLibPath's verdict on that key.
        /// </summary>
        public bool CheckTypeLibValid(string tlib, String root)
        {
            if (tlib == null) return true;
            if (RegistryUtil.GetKey(root + "\\TypeLib\\" + tlib) == null)
            {
                return false;
            }
            RegistryKey typelib = RegistryUtil.GetKey(root + "\\TypeLib\\" + tlib);
            return CheckTypeLibPath(typelib);
        }

        private void ProcessCLSIDRoot(RegistryKey root)
        {
            try
            {
                // If the CLSID or Interface subkey is missing, the loop that enumerates it throws
                // into the outer catch. The remaining passes for this root are then skipped.
                RegistryKey clsids = root.OpenSubKey("CLSID");
                RegistryKey interfaces = root.OpenSubKey("Interface");
                RegistryKey typelibs = root.OpenSubKey("TypeLib");
                // One counter drives progress across the first three passes, so the pause-th step
                // carries on from pass to pass instead of restarting.
                int count = 0;

                // First pass: each top-level key with a CLSID subkey whose default value passes
                // isID is checked. An unregistered GUID is a reference error. A registered class
                // with a missing server file is reported on both the entry and the class key. Any
                // exception skips the entry silently.
                foreach (string name in root.GetSubKeyNames())
                {
                    try
                    {
                        RegistryKey hkcr_entry = root.OpenSubKey(name);
                        if (hkcr_entry.OpenSubKey("CLSID") != null)
                        {
                            String clsid = (String)hkcr_entry.OpenSubKey("CLSID").GetValue("");
                            if (isID(clsid))
                            {
                                count++;
                                if (count % pause == 0)
                                    Current = hkcr_entry.Name;

                                if (clsids.OpenSubKey(clsid) == null)
                                {
                                    AddKeyError(hkcr_entry.Name, "CLSID reference error");
                                }
                                else
                                {
                                    RegistryKey cls = clsids.OpenSubKey(clsid);
                                    if (!CheckInProcServer(cls))
                                    {
                                        AddKeyError(hkcr_entry.Name, "InProcServer32 file reference error");
                                        AddKeyError(cls.Name, "InProcServer32 file reference error");
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // Second pass checks every registered class directly. A class already reported
                // from the first pass gets AddKeyError called again here.
                foreach (string clsid in clsids.GetSubKeyNames())
                {
                    try
                    {
                        RegistryKey cls = clsids.OpenSubKey(clsid);
                        count++;
                        if (count % pause == 0)
                            Current = cls.Name;

                        if (!CheckInProcServer(cls))
                        {
                            AddKeyError(cls.Name, "InProcServer32 file reference error");
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                foreach (string index in interfaces.GetSubKeyNames())
                {
                    try
                    {
                        RegistryKey inter = interfaces.OpenSubKey(index).OpenSubKey("TypeLib");
                        count++;
                        if (count % pause == 0) Current = inter.Name;
                    }
                    catch (Exception)
                    {
                    }
                }

                // Fourth pass reports each type library key whose win32 file paths all fail
                // CheckFilePath.
                foreach (string lib in typelibs.GetSubKeyNames())
                {
                    try
                    {
                        RegistryKey tlib = typelibs.OpenSubKey(lib);
                        if (!CheckTypeLibPath(tlib))
                            AddKeyError(tlib.Name, "TypeLib file reference error");
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Log(Modules.SCAN_COM_ACTIVE_X, e);
            }

        }

        public override void routine()
        {
            LogManager.Log(Modules.SCAN_COM_ACTIVE_X, " > routine");
            try
            {
                // HKCR is scanned first, then the machine-wide classes key. The exclamation-mark
                // lines only separate the two roots in the log.
                ProcessCLSIDRoot(RegistryUtil.GetKey("HKCR"));
                LogManager.Log(Modules.SCAN_COM_ACTIVE_X, "");

                LogManager.Log(Modules.SCAN_COM_ACTIVE_X, "!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                LogManager.Log(Modules.SCAN_COM_ACTIVE_X, "!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                LogManager.Log(Modules.SCAN_COM_ACTIVE_X, "!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                LogManager.Log(Modules.SCAN_COM_ACTIVE_X, "!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                LogManager.Log(Modules.SCAN_COM_ACTIVE_X, "");

                ProcessCLSIDRoot(RegistryUtil.GetKey("HKLM\\Software\\classes"));
            }
            catch (Exception e)
            {
                LogManager.Log(Modules.SCAN_COM_ACTIVE_X, e);
            }
            LogManager.Log(Modules.SCAN_COM_ACTIVE_X, " < routine");
        }

        #region IAnalyzer Members

        public override String Name
        {
            get { return "COM/ActiveX Entries"; }
        }

        #endregion
    }
}
