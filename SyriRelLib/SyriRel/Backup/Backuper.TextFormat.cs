/*
 * Saves registry key trees to a line-based text format and restores them from it. writeKey prints
 * the key path, a count of values, each value as name, kind name and data lines, then a count of
 * subkeys, and recurses into each subkey in the same layout. readKey reads the same sequence back.
 * For each key it deletes the existing key, recreates it, and writes the values. It then recurses
 * once per subkey count, so the two methods must agree exactly on line order.
 */
using SyriRel.RegistryUtility;
using SyriRel.Logger;
using Microsoft.Win32;
using System;
using System.IO;

namespace SyriRel.Backup
{
    public partial class Backuper
    {
        static string currentBackupDir = "";
        static int idx=0;
        
        /// <summary>
        /// Reads key blocks until the reader returns null at end of input. Deleting each key before
        /// recreating it means the restored key holds only what the backup lists. Values or subkeys
        /// added since the backup are removed.
        /// </summary>
        private static void readKey(TextReader tr)
        {

            // Any parse or registry failure is logged and ends the whole restore. Keys restored
            // before the failure stay as written, and the rest of the input is not read.
            try
            {
                for (String strKey = tr.ReadLine(); strKey != null; strKey = tr.ReadLine())
                {
                    //Deleting old key
                    RegistryUtil.DeleteKey(strKey);
                    //Creating new key and adding values
                    RegistryUtil.CreateKey(strKey);

                    // The count line comes right after the key path. Each value then takes a name
                    // line, a kind line, and its data lines.
                    for (int valuesLength = int.Parse(tr.ReadLine()), i = 0; i < valuesLength; i++)
                    {
                        RegistryKey rk = RegistryUtil.GetWritableKey(strKey);
                        String name = tr.ReadLine();
                        String kind = tr.ReadLine();
                        RegistryValueKind rkind = RegistryValueKind.Unknown;


                        // The kind line is matched against RegistryValueKind names, as writeKey
                        // prints them with ToString.
                        if (RegistryValueKind.Binary.ToString() == kind)
                        {
                            rkind = RegistryValueKind.Binary;
                            // Binary data is a length line followed by one decimal byte per line.
                            // For example, bytes 0x01 and 0xFF are read as "2", "1", "255".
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
                                rkind = RegistryValueKind.DWord;
                                Int32 value = Int32.Parse(tr.ReadLine());
                                rk.SetValue(name, value, rkind);
                            }
                            else
                                if (RegistryValueKind.QWord.ToString() == kind)
                                {
                                    rkind = RegistryValueKind.QWord;
                                    Int64 value = Int64.Parse(tr.ReadLine());
                                    rk.SetValue(name, value, rkind);
                                }
                                else
                                    if (RegistryValueKind.MultiString.ToString() == kind)
                                    {
                                        rkind = RegistryValueKind.MultiString;
                                        // The string count line sizes the array, and each
                                        // following line becomes one element.
                                        String[] m = new String[int.Parse(tr.ReadLine())];
                                        for (int k = 0; k < m.Length; k++)
                                        {
                                            m[k] = tr.ReadLine();
                                        }
                                        rk.SetValue(name, m, rkind);
                                    }
                                else
                                {
                                    // Any other kind carries its data on a single line. The name
                                    // checks below only choose the RegistryValueKind used to store
                                    // that text.
                                    String value = tr.ReadLine();

                                    if (RegistryValueKind.ExpandString.ToString() == kind)
                                    {
                                        rkind = RegistryValueKind.ExpandString;
                                    }
                                    if (RegistryValueKind.MultiString.ToString() == kind)
                                    {
                                        rkind = RegistryValueKind.MultiString;
                                    }
                                    if (RegistryValueKind.String.ToString() == kind)
                                    {
                                        rkind = RegistryValueKind.String;
                                    }
                                    if (RegistryValueKind.Unknown.ToString() == kind)
                                    {
                                        rkind = RegistryValueKind.Unknown;
                                    }

                                    rk.SetValue(name, value, rkind);
                                }

                    }

                    //Recursivly add sub keys
                    for (int subKeysLength = int.Parse(tr.ReadLine()), i = 0; i < subKeysLength; i++)
                    {
                        // Each subkey block begins with its own full path line, which the
                        // recursive call reads.
                        readKey(tr);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged under the ERRORS module rather than rethrown, so callers get
                // no signal that the restore was partial.
                LogManager.Log(Modules.ERRORS, e);
            }

        }

        /// <summary>
        /// Writes key and its whole subtree in the layout readKey expects. If RegistryUtil.GetKey
        /// returns null, nothing at all is written for that key.
        /// </summary>
        private static void writeKey(String key, TextWriter output)
        {
            RegistryKey tmp = RegistryUtil.GetKey(key);

            if (tmp != null)
            {
                output.WriteLine(key);
                // The value count must come before the values, because readKey uses it to know how
                // many name/kind/data groups follow.
                output.WriteLine(tmp.GetValueNames().Length);

                foreach (String name in tmp.GetValueNames())
                {
                    output.WriteLine(name);

                    //Get a kind
                    RegistryValueKind kind = tmp.GetValueKind(name);

                    output.WriteLine(kind.ToString());

                    bool not_write = false;
                    switch (kind)
                    {
                        case RegistryValueKind.Binary:
                            byte[] b = (byte[])tmp.GetValue(name);
                            output.WriteLine(b.Length);
                            for (int i = 0; i < b.Length; i++)
                            {
                                // Bytes are written as their decimal integer value, one per line,
                                // which byte.Parse reads back.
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

                        case RegistryValueKind.MultiString:
                            // Like binary data: a count line, then one string per line.
                            string[] m = (string[])tmp.GetValue(name);
                            output.WriteLine(m.Length);
                            foreach (String line in m)
                            {
                                output.WriteLine(line);
                            }
                            not_write = true;
                            break;
                    }

                    // Kinds without their own case (String, ExpandString and others) are written
                    // as the ToString of the value on one line.
                    if (!not_write)
                    {
                        output.WriteLine(tmp.GetValue(name).ToString());
                    }
                }

                // The subkey count must be written before the subkeys themselves so the reader
                // knows how many recursive blocks to consume.
                output.WriteLine(tmp.GetSubKeyNames().Length);

                foreach (String name in tmp.GetSubKeyNames())
                {
                    // The subkey's full Name is passed, so each nested block starts with a
                    // complete path that the reader can delete and recreate directly.
                    writeKey(tmp.OpenSubKey(name).Name, output);
                }
            }
        }
    }
}
