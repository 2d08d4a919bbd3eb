using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace RSAgent
{
    public class Log
    {
        private static bool verifychar(string s, string chars)
        {
            for (int i = 0; i < s.Length; i++)
                if (!chars.Contains(s.Substring(i, 1)))
                    return false;
            return true;
        }

        /// <summary>
        /// A valid key has 17 characters: three groups of five, with dashes at index 5 and 11. The
        /// outer groups draw from n2 and the middle group from n1. A null key fails.
        /// </summary>
        public static bool check(string s)
        {
            if (s == null)
                return false;
            if (s.Length != 17)
                return false;
            string n1 = "2468bdgjmprtwy";
            string n2 = "3579cfhknqsvxz";
            // Adding the upper-case forms makes the check ignore case.
            n2 += n2.ToUpper();
            n1 += n1.ToUpper();
            if (s[5] != '-' || s[11] != '-')
                return false;

            return verifychar(s.Substring(0, 5), n2) &&
                verifychar(s.Substring(6, 5), n1) &&
                verifychar(s.Substring(12, 5), n2);
        }
    }
}

internal class CounterStore
{
    internal static Dictionary<string, int> Counts;
}
