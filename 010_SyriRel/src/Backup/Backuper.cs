using SyriRel.RegistryUtility;
using SyriRel.Logger;
using Microsoft.Win32;
using System;
using System.IO;

namespace SyriRel.Backup
{
    /// <summary>
    /// Each backup file is plain text with one item per line. A key is written as its path, its
    /// value count, then name, kind and data for each value, then its subkey count, followed by
    /// each subkey recursively in the same format.
    /// </summary>
    public class Backuper
    {
        static string currentBackupDir = "";
        /// <summary>
        /// This path is read once, when the type is first used, so later changes to the stored Path
        /// do not move the backup folder.
        /// </summary>
        static string backupsDir = DataStore.Store.Path;
        static int idx=0;
        
        public static void newBackup()
        {
            // The timestamp depends on the current culture. Spaces, slashes and colons are
            // replaced so that the result is a valid single directory name.
            currentBackupDir = backupsDir+"Backups/"+DateTime.Now.ToString().Replace(" ", "_").Replace("/", "-").Replace("\\", "-").Replace(":", "-");
            System.IO.Directory.CreateDirectory(currentBackupDir);
            // Files inside each backup folder are numbered from 0 upward, one file for each
            // backup() call.
            idx = 0;
        }

        public static void backup(String strRegistrySection)
        {
            try
            {
                // newBackup must be called first. Otherwise the file goes under "\" plus the
                // index, and any failure, including a missing key, is silently swallowed.
                TextWriter tw = new StreamWriter(currentBackupDir + "\\" + idx.ToString() + ".rdb");
                idx++;
                writeKey(strRegistrySection, tw);
                tw.Close();

            }catch(Exception)
            {
            }
        }

        private static void readKey(TextReader tr)
        {

            try
            {
                // Each loop pass consumes exactly one full key record. A parse failure anywhere
                // stops the whole restore for this file, and only a log entry is written.
                for (String strKey = tr.ReadLine(); strKey != null; strKey = tr.ReadLine())
                {
                    //Deleting old key
                    RegistryUtil.DeleteKey(strKey);
                    //Creating new key and adding values
                    RegistryUtil.CreateKey(strKey);

                    // The existing key is deleted before it is recreated, so values or subkeys
                    // that are absent from the backup do not survive the restore.
                    for (int valuesLength = int.Parse(tr.ReadLine()), i = 0; i < valuesLength; i++)
                    {
                        RegistryKey rk = RegistryUtil.GetWritableKey(strKey);
                        String name = tr.ReadLine();
                        String kind = tr.ReadLine();
                        RegistryValueKind rkind = (RegistryValueKind)RegistryValueKind.Unknown;


                        if (RegistryValueKind.Binary.ToString() == kind)
                        {
                            rkind = (RegistryValueKind)RegistryValueKind.Binary;
                            // Binary data is stored as a length line followed by one decimal byte
                            // per line, matching writeKey.
                            int len = int.Parse(tr.ReadLine());
                            byte[] b = new byte[len];
                            for (int k = 0; k < len; k++)
                            {
                                b[k] = byte.Parse(tr.ReadLine());
                            }
                            rk.SetValue(name, b, rkind);
                        }
                        else
                            if (RegistryValueKind.DWord.ToString() == kind)
                            {
                                rkind = (RegistryValueKind)RegistryValueKind.DWord;
                                Int32 value = Int32.Parse(tr.ReadLine());
                                rk.SetValue(name, value, rkind);
                            }
                            else
                                if (RegistryValueKind.QWord.ToString() == kind)
                                {
                                    rkind = (RegistryValueKind)RegistryValueKind.QWord;
                                    Int64 value = Int64.Parse(tr.ReadLine());
                                    rk.SetValue(name, value, rkind);
                                }
                                else
                                {
                                    // Every other kind is restored from a single text line. A kind
                                    // name not matched below falls back to Unknown.
                                    String value = tr.ReadLine();

                                    if (RegistryValueKind.ExpandString.ToString() == kind)
                                    {
                                        rkind = (RegistryValueKind)RegistryValueKind.ExpandString;
                                    }
                                    if (RegistryValueKind.MultiString.ToString() == kind)
                                    {
                                        rkind = (RegistryValueKind)RegistryValueKind.MultiString;
                                    }
                                    if (RegistryValueKind.String.ToString() == kind)
                                    {
                                        rkind = (RegistryValueKind)RegistryValueKind.String;
                                    }
                                    if (RegistryValueKind.Unknown.ToString() == kind)
                                    {
                                        rkind = (RegistryValueKind)RegistryValueKind.Unknown;
                                    }

                                    rk.SetValue(name, value, rkind);
                                }

                    }

                    //Recursivly add sub keys
                    for (int subKeysLength = int.Parse(tr.ReadLine()), i = 0; i < subKeysLength; i++)
                    {
                        // Each nested call reads exactly one key record. Because that key's own
                        // outer loop continues, the stream must contain only well-formed records.
                        readKey(tr);
                    }
                }
            }
            catch (Exception rik)
            {
                LogManager.Log(Modules.ERRORS, rik);
            }

        }

        public static void restore(String dir)
        {
            // Backup files are replayed in the order Directory.GetFiles returns them. Those
            // numbered names are not guaranteed to be sorted.
            foreach (String pathToBackup in Directory.GetFiles(dir))
            {
                TextReader tr = new StreamReader(pathToBackup);
                readKey(tr);
            }
        }

        private static void writeKey(String key, TextWriter output)
        {
            RegistryKey tmp = RegistryUtil.GetKey(key);

            if (tmp != null)
            {
                output.WriteLine(key);
                output.WriteLine(tmp.GetValueNames().Length);

                foreach (String name in tmp.GetValueNames())
                {
                    output.WriteLine(name);

                    //Get a kind
                    RegistryValueKind kind = tmp.GetValueKind(name);

                    // The kind is written by enum name, and readKey matches it back with the same
                    // ToString text.
                    output.WriteLine(kind.ToString());

                    bool not_write = false;
                    switch (kind)
                    {
                        case RegistryValueKind.Binary:
                            byte[] b = (byte[])tmp.GetValue(name);
                            output.WriteLine(b.Length);
                            for (int i = 0; i < b.Length; i++)
                            {
                                output.WriteLine((int)b[i]);
                            }
                            not_write = true;
                            break;

                        case RegistryValueKind.DWord:
                            output.WriteLine(((Int32)tmp.GetValue(name)).ToString());
                            not_write = true;
                            break;

                        case RegistryValueKind.QWord:
                            output.WriteLine(((Int64)tmp.GetValue(name)).ToString());
                            not_write = true;
                            break;
                    }

                    if (!not_write)
                    {
                        // Strings and other kinds are written with ToString on one line. A value
                        // that contains line breaks would break the line-based format when it is
                        // read back.
                        output.WriteLine(tmp.GetValue(name).ToString());
                    }
                }

                output.WriteLine(tmp.GetSubKeyNames().Length);

                foreach (String name in tmp.GetSubKeyNames())
                {
                    // The child is written by its full name, so the record can be reopened through
                    // GetKey using the long hive name.
                    writeKey(tmp.OpenSubKey(name).Name, output);
                }
            }
        }

        public static void remove(String dir)
        {
            Directory.Delete(dir,true);
        }
    }
}
