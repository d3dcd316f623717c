using PriveTec.ImportSubiekt;
using Soneta.Business;
using Soneta.Types;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace PriveTec.ImportSubiekt._dodatek.model.Tools
{
    public static class Utils
    {
        public static void MakeProgress(int i, int ile)
        {
            // Example: i = 3 and ile = 12 give 25. When ile is 0 the double division gives
            // infinity or NaN rather than an exception.
            double progress = ((double)i / ile) * 100;
            Trace.WriteLine((int)progress, "Progress");
        }
        public static string UsunCudzyslowy(string napis)
        {
            // Removes one pair of outer quotes only; a single lone quote is returned unchanged,
            // and a null argument throws.
            if (napis.Length > 1 && napis.StartsWith("\"") && napis.EndsWith("\""))
            {
                napis = napis.Substring(1, napis.Length - 2);
            }
            return napis;
        }
        /// <summary>
        /// Splits on the given delimiters outside quoted text; the quote characters themselves are
        /// dropped from the output.
        /// </summary>
        public static string[] Split(string stringToSplit, params char[] delimiters)
        {
            List<string> splitted = new List<string>();

            // split using coma separator
            // this erverything between "" would be a part of string
            string[] splittedOnComa = stringToSplit.Split(',');

            // helper variable to check if we are in the middle of our string
            Boolean isInTheMiddleOfString = false;

            // text between comas
            StringBuilder entry = new StringBuilder();

            for (int i = 0; i < stringToSplit.Length; i++)
            {
                // char from string to split
                char currentChar = stringToSplit[i];

                // The quote toggle does not treat doubled quotes as escaped quotes.
                if (currentChar == '"')
                {
                    // string starts or ends
                    isInTheMiddleOfString = !isInTheMiddleOfString;
                }
                else if (delimiters.Contains(currentChar) && !isInTheMiddleOfString)
                {
                    // coma separator is not between strings "a, b"

                    // get what we have to far
                    String splEntry = entry.ToString();

                    // add it to list of splitted entries
                    splitted.Add(splEntry);

                    // create the new splitted entry
                    entry = new StringBuilder();
                }
                else
                {
                    // we are in the middle of string, add this coma to our entry
                    entry.Append(currentChar);
                }
            }

            // add last entry
            String lastSplEntry = entry.ToString();
            // The last field is always added, so n unquoted delimiters give n + 1 entries, and an
            // empty input gives one empty entry.
            splitted.Add(lastSplEntry);

            return splitted.ToArray();
        }
    }
}
