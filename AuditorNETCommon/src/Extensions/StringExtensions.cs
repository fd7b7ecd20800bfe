/*
 * Extension methods that turn strings into bool, DateTime, decimal and int with a fallback value,
 * plus one that appends a Mod 10 check digit through AuditorHelper.
 */
using System;

namespace AuditorNET.Common.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The match ignores case: only Y, T, TRUE and 1 are true, any other text is false, and a
        /// null string throws at ToUpper.
        /// </summary>
        public static bool parseBoolean(this string s)
        {
            var strUpper = s.ToUpper();
            if (strUpper == "Y")
            {
                return true;
            }
            if (strUpper == "T")
            {
                return true;
            }
            if (strUpper == "TRUE")
            {
                return true;
            }
            if (strUpper == "1")
            {
                return true;
            }
            return false;
            
        }

        /// <summary>
        /// Empty input, unparseable text and a parsed DateTime.MinValue all return the supplied
        /// default.
        /// </summary>
        public static DateTime parseDate(this string s, DateTime defaultDateTime)
        {
            if (string.IsNullOrEmpty(s))
            {
                return defaultDateTime;
            }

            DateTime dateTime;
            return DateTime.TryParse(s, out dateTime) && dateTime > DateTime.MinValue ? dateTime : defaultDateTime;
        }

        public static decimal parseDecimal(this string s, decimal defaultDecimal = 0)
        {
            decimal value;
            return decimal.TryParse(s, out value) ? value : defaultDecimal;
        }

        public static int parseInt(this string s, int defaultInt = 0)
        {
            int value;
            return int.TryParse(s, out value) ? value : defaultInt;
        }

        /// <summary>
        /// Appends the check digit to the string as given, so "123" becomes "1236"; only the digit
        /// computation trims, so leading or trailing spaces stay in the result.
        /// </summary>
        public static string GetItemLookupCode(this string itemLookupCode, bool addCheckDigit)
        {
            if (!addCheckDigit)
            {
                return itemLookupCode;
            }
         
            return itemLookupCode + AuditorHelper.Mod10CheckDigit(itemLookupCode);
        }
    }
}
