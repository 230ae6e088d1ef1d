/*
 * Filters text against one fixed set of punctuation and symbol characters. One method swaps each
 * forbidden character for an underscore, one drops it, and one tests a single character. All three
 * read the shared forbiddenChars string, so editing it changes every method.
 */
using System;
using System.Linq;

namespace dravevo
{
    public class CheckSpelling
    {
        /// <summary>
        /// Letters, digits, spaces and the underscore are not in the set, so they always pass
        /// through.
        /// </summary>
        public static string forbiddenChars = @"!@#$%^&*()+-={}[]:|;'\/?,.<>" + "\"";

        /// <summary>
        /// Example: "a.b" becomes "a_b". The output always has the same length as the input.
        /// </summary>
        public static string ReplaceForbiddenChars(string textIn)
        {
            string result = string.Empty;
            for (int cnt = 0; cnt < textIn.Length; cnt++)
            {
                if (!forbiddenChars.Contains<char>(textIn[cnt]))
                    result += textIn[cnt].ToString();
                else
                    result += "_";
            }
            return result;
        }
        /// <summary>
        /// Example: "a.b" becomes "ab".
        /// </summary>
        public static string RemoveForbiddenChars(string textIn)
        {
            string result = string.Empty;
            for (int cnt = 0; cnt < textIn.Length; cnt++)
            {
                if (!forbiddenChars.Contains<char>(textIn[cnt]))
                    result += textIn[cnt].ToString();
            }
            return result;
        }
        /// <summary>
        /// Returns false only when ch appears in forbiddenChars.
        /// </summary>
        public static bool CheckIfCharAllowed(char ch)
        {
            foreach (char c in forbiddenChars)
            {
                if (c == ch)
                    return false;
            }
            return true;
        }
    }
}
