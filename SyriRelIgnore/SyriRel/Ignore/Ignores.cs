/*
 * Keeps named flags in the Windows registry, where each entry is a value under a key and its
 * presence alone marks the entry. IgnoreManager does the registry work on a key path given as
 * text, through RegistryUtil, and logs entry and exit. Ignores and Blacklist build that path from
 * a fixed base plus the analyzer name; for two-part entries they join k and v with an underscore
 * before calling IgnoreManager. Ignores also keeps a keyword list as one multi-string value that
 * is read, changed and rewritten whole on each edit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using SyriRel.RegistryUtility;
using SyriRel.Logger;



namespace SyriRel.Ignore
{
    /// <summary>
    /// Works on any registry path passed as root, so the same three calls serve both the ignore and
    /// the black lists.
    /// </summary>
    public class IgnoreManager
    {
        public static void Add(String value, String root)
        {
            LogManager.Log(SyriRel.Logger.Modules.INGORELIST, " > IgnoreManager.add( " + value + ", " + root + " )");

            // The key is created before it is opened for writing, so the first entry under a new
            // analyzer has a key to go into.
            RegistryUtil.CreateKey(root);
            RegistryKey key = RegistryUtil.GetWritableKey(root);
            // The data 1 is never read back; IsIgnored only checks that the value exists, and
            // adding the same name again overwrites it rather than duplicating it.
            key.SetValue(value, 1);
            key.Close();

            LogManager.Log(SyriRel.Logger.Modules.INGORELIST, " < IgnoreManager.add()");
        }

        public static void Remove(String value, String root)
        {
            LogManager.Log(SyriRel.Logger.Modules.INGORELIST, " > IgnoreManager.remove( " + value + ", " + root + " )");

            // Any failure is logged and swallowed, including DeleteValue throwing because the
            // value is absent, so removing a missing entry leaves the caller unaffected.
            try
            {
                using (RegistryKey key = RegistryUtil.GetWritableKey(root))
                    key.DeleteValue(value);
            }
            catch (Exception exc)
            {
                LogManager.Log(SyriRel.Logger.Modules.INGORELIST, exc);
            }

            LogManager.Log(SyriRel.Logger.Modules.INGORELIST, " < IgnoreManager.remove()");
        }

        public static Boolean IsIgnored(String value, String root)
        {
            LogManager.Log(SyriRel.Logger.Modules.INGORELIST, " > IgnoreManager.is_ignored( " + value + ", " + root + " )");

            try
            {
                // A missing key means nothing was ever stored for this root, which falls through
                // to false.
                RegistryKey key = RegistryUtil.GetKey(root);
                if (key != null)
                {
                    // GetValue yields null when the value name is absent, so any stored data, even
                    // zero, counts as ignored; this early return skips the exit log line.
                    if (key.GetValue(value) != null)
                    { key.Close(); return true; }
                    key.Close();
                }
            }
            catch (Exception exc)
            {
                LogManager.Log(SyriRel.Logger.Modules.INGORELIST, exc);
            }

            LogManager.Log(SyriRel.Logger.Modules.INGORELIST, " < IgnoreManager.is_ignored()");
            // Reached on a missing key, a missing value or any exception, all of which read as not
            // ignored.
            return false;
        }
    }

    /// <summary>
    /// Per-analyzer ignore lists stored under HKLM\SOFTWARE\SyriRel\Ignore\&lt;analyzer&gt;, plus
    /// a keyword list kept as a multi-string value on HKLM\SOFTWARE\SyriRel.
    /// </summary>
    public class Ignores
    {
        /// <summary>
        /// Returns the keyword list, never null.
        /// </summary>
        public static String[] get_keywords()
        {
            RegistryKey key = RegistryUtil.GetKey("HKLM\\SOFTWARE\\SyriRel");

            String[] tmp = null;

            if (key != null)
            {
                tmp = (String[])key.GetValue("keywords");
                key.Close();
            }

            // A missing key or missing value both give an empty array, so callers can loop without
            // a null check.
            if (tmp == null)
            { tmp = new String[0]; }

            return tmp;
        }

        /// <summary>
        /// Rebuilds the list without every entry equal to keyword when compared case-insensitively.
        /// </summary>
        public static void remove_keyword(String keyword)
        {
            List<String> newKeywords = new List<string>();

            RegistryKey key = RegistryUtil.GetKey("HKLM\\SOFTWARE\\SyriRel");
            if (key != null)
            {
                String[] tmp = (String[])key.GetValue("keywords");

                if (tmp != null)
                {
                    foreach (String str in tmp)
                    {
                        // Both sides are lowered, so removing "foo" also drops "FOO" and "Foo".
                        if (str.ToLower() != keyword.ToLower())
                        {
                            newKeywords.Add(str);
                        }
                    }
                }
                key.Close();
            }

            // The filtered list is written back whole even when nothing matched; if no list was
            // stored, an empty one is written when the writable key opens.
            key = RegistryUtil.GetWritableKey("HKLM\\SOFTWARE\\SyriRel");
            if (key != null)
            {
                key.SetValue("keywords", newKeywords.ToArray());
                key.Close();
            }
        }

        /// <summary>
        /// Puts keyword first and then copies the stored list, skipping entries that match it
        /// case-insensitively.
        /// </summary>
        public static void add_keyword(String keyword)
        {

            List<String> newKeywords = new List<string>();
            // Adding the new keyword before the old ones means a re-add replaces the stored casing
            // and moves it to the front: stored ["alpha","Beta"] plus "beta" gives
            // ["beta","alpha"].
            newKeywords.Add(keyword);
            RegistryKey key = RegistryUtil.GetKey("HKLM\\SOFTWARE\\SyriRel");
            if (key != null)
            {
                String[] tmp = (String[])key.GetValue("keywords");

                if (tmp != null)
                {
                    foreach (String str in tmp)
                    {
                        if (str.ToLower() != keyword.ToLower())
                        {
                            newKeywords.Add(str);
                        }
                    }
                }
                key.Close();
            }

            // A second, writable open is used for the write because the first key was opened only
            // for reading and is already closed.
            key = RegistryUtil.GetWritableKey("HKLM\\SOFTWARE\\SyriRel");
            if (key != null)
            {
                key.SetValue("keywords", newKeywords.ToArray());
                key.Close();
            }

        }


        /// <summary>
        /// One-part entry: the value name is k itself, stored under Ignore plus the analyzer name.
        /// </summary>
        public static void add(String k, String analyzer)
        {
            LogManager.Log(SyriRel.Logger.Modules.INGORELIST, " > Ignores.add( " + k + ", " + analyzer + " )");

            // With analyzer "net" the key is HKLM\SOFTWARE\SyriRel\Ignore\net, so each analyzer's
            // list is kept apart.
            IgnoreManager.Add(k, "HKLM\\SOFTWARE\\SyriRel\\Ignore\\" + analyzer);

            LogManager.Log(SyriRel.Logger.Modules.INGORELIST, " < Ignores.add()");
        }

        public static void remove(String k, String analyzer)
        {
            LogManager.Log(SyriRel.Logger.Modules.INGORELIST, " > Ignores.remove( " + k + ", " + analyzer + " )");

            IgnoreManager.Remove(k, "HKLM\\SOFTWARE\\SyriRel\\Ignore\\" + analyzer);

            LogManager.Log(SyriRel.Logger.Modules.INGORELIST, " < Ignores.remove()");
        }

        public static Boolean is_ignored(String k, String analyzer)
        {
            LogManager.Log(SyriRel.Logger.Modules.INGORELIST, " > Ignores.is_ignored( " + k + ", " + analyzer + " )");

            Boolean ret = IgnoreManager.IsIgnored(k, "HKLM\\SOFTWARE\\SyriRel\\Ignore\\" + analyzer);

            LogManager.Log(SyriRel.Logger.Modules.INGORELIST, " < Ignores.is_ignored()");

            return ret;
        }

        /// <summary>
        /// Two-part entry stored as one value name: k "proc" and v "x.exe" become "proc_x.exe".
        /// </summary>
        public static void add(String k, String v, String analyzer)
        {
            LogManager.Log(SyriRel.Logger.Modules.INGORELIST, " > Ignores.add( " + k + ", " + analyzer + " )");

            // Since the parts are joined with a plain underscore, k "a" with v "b_c" and k "a_b"
            // with v "c" give the same name "a_b_c".
            IgnoreManager.Add(k + "_" + v, "HKLM\\SOFTWARE\\SyriRel\\Ignore\\" + analyzer);

            LogManager.Log(SyriRel.Logger.Modules.INGORELIST, " < Ignores.add()");
        }

        public static void remove(String k, String v, String analyzer)
        {
            LogManager.Log(SyriRel.Logger.Modules.INGORELIST, " > Ignores.remove( " + k + ", " + analyzer + " )");

            IgnoreManager.Remove(k + "_" + v, "HKLM\\SOFTWARE\\SyriRel\\Ignore\\" + analyzer);

            LogManager.Log(SyriRel.Logger.Modules.INGORELIST, " < Ignores.remove()");
        }

        /// <summary>
        /// Must be called with the same k and v split as add to build the same name and find the
        /// entry.
        /// </summary>
        public static Boolean is_ignored(String k, String v, String analyzer)
        {
            LogManager.Log(SyriRel.Logger.Modules.INGORELIST, " > Ignores.is_ignored( " + k + ", " + analyzer + " )");

            Boolean ret = IgnoreManager.IsIgnored(k + "_" + v, "HKLM\\SOFTWARE\\SyriRel\\Ignore\\" + analyzer);

            LogManager.Log(SyriRel.Logger.Modules.INGORELIST, " < Ignores.is_ignored()");

            return ret;
        }
    }

    /// <summary>
    /// Same layout as Ignores but under HKLM\SOFTWARE\SyriRel\BlackList\&lt;analyzer&gt; and
    /// logged to the BLACKLIST module; an entry here is separate from an entry of the same name in
    /// the ignore list.
    /// </summary>
    public class Blacklist
    {
        /// <summary>
        /// Each call here matches its Ignores counterpart, differing only in the base key and the
        /// log module.
        /// </summary>
        public static void add(String k, String analyzer)
        {
            LogManager.Log(SyriRel.Logger.Modules.BLACKLIST, " > BlackList.add( " + k + ", " + analyzer + " )");

            IgnoreManager.Add(k, "HKLM\\SOFTWARE\\SyriRel\\BlackList\\" + analyzer);

            LogManager.Log(SyriRel.Logger.Modules.BLACKLIST, " < BlackList.add()");
        }

        public static void remove(String k, String analyzer)
        {
            LogManager.Log(SyriRel.Logger.Modules.BLACKLIST, " > BlackList.remove( " + k + ", " + analyzer + " )");

            IgnoreManager.Remove(k, "HKLM\\SOFTWARE\\SyriRel\\BlackList\\" + analyzer);

            LogManager.Log(SyriRel.Logger.Modules.BLACKLIST, " < BlackList.remove()");
        }

        public static Boolean is_ignored(String k, String analyzer)
        {
            LogManager.Log(SyriRel.Logger.Modules.BLACKLIST, " > BlackList.is_ignored( " + k + ", " + analyzer + " )");

            Boolean ret = IgnoreManager.IsIgnored(k, "HKLM\\SOFTWARE\\SyriRel\\BlackList\\" + analyzer);

            LogManager.Log(SyriRel.Logger.Modules.BLACKLIST, " < BlackList.is_ignored()");

            return ret;
        }

        /// <summary>
        /// Joins k and v with an underscore exactly as Ignores does, so a pair's name is the same
        /// in both lists, yet the two are stored under different keys.
        /// </summary>
        public static void add(String k, String v, String analyzer)
        {
            LogManager.Log(SyriRel.Logger.Modules.BLACKLIST, " > BlackList.add( " + k + ", " + analyzer + " )");

            IgnoreManager.Add(k + "_" + v, "HKLM\\SOFTWARE\\SyriRel\\BlackList\\" + analyzer);

            LogManager.Log(SyriRel.Logger.Modules.BLACKLIST, " < BlackList.add()");
        }

        public static void remove(String k, String v, String analyzer)
        {
            LogManager.Log(SyriRel.Logger.Modules.BLACKLIST, " > BlackList.remove( " + k + ", " + analyzer + " )");

            IgnoreManager.Remove(k + "_" + v, "HKLM\\SOFTWARE\\SyriRel\\BlackList\\" + analyzer);

            LogManager.Log(SyriRel.Logger.Modules.BLACKLIST, " < BlackList.remove()");
        }

        public static Boolean is_ignored(String k, String v, String analyzer)
        {
            LogManager.Log(SyriRel.Logger.Modules.BLACKLIST, " > BlackList.is_ignored( " + k + ", " + analyzer + " )");

            // True only if the joined name exists under BlackList for this analyzer; an entry in
            // the ignore list does not count.
            Boolean ret = IgnoreManager.IsIgnored(k + "_" + v, "HKLM\\SOFTWARE\\SyriRel\\BlackList\\" + analyzer);

            LogManager.Log(SyriRel.Logger.Modules.BLACKLIST, " < BlackList.is_ignored()");

            return ret;
        }
    }
}
