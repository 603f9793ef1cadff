/*
 * Shared date constants and small helpers. Dates are read as eight-digit day-month-year strings
 * with the invariant culture, a random picker returns distinct integers, and two conversions
 * return a caller-supplied default instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace LOTAS
{
    public static class UtilsLoTas
    {
        public static CultureInfo DATE_PROVIDER = CultureInfo.InvariantCulture;
        public static string DATE_FORMAT = "ddMMyyyy";
        public static string DATE_FORMAT_4_TEXTFILE = "yyyy-MM-dd HH:mm:ss";


        /// <summary>
        /// Static initializers run in textual order, so DATE_FORMAT and DATE_PROVIDER must stay
        /// declared above these two fields or the parse would see null.
        /// </summary>
        public static  DateTime DATE_DEB_DEFAUT = DateTime.ParseExact("01101900", DATE_FORMAT, DATE_PROVIDER);
        public static  DateTime DATE_FIN_DEFAUT = DateTime.ParseExact("01093000", DATE_FORMAT, DATE_PROVIDER); 

        static  Random rand = new Random(DateTime.Now.Millisecond);

        public static  IEnumerable<int> PickDistinctRandoms(int quantity, int range)
        {
            int q = quantity;
            // Only range distinct values exist in [0, range), so the count is capped; quantity 5
            // with range 3 yields 3 values instead of looping forever.
            if (q > range)
            {
                q = range;
            }

            List<int> result = new List<int>();

            for (int i = 0; i < q; i++)
            {
                int val = rand.Next(range);
                // Redraws until the value is unseen; the Contains check scans the whole list each
                // time.
                while (result.Contains(val))
                {
                    val = rand.Next(range);
                }
                result.Add(val);
            }

            return result;
        }

        public static T SafeConvert<T>(string s, T defaultValue)
        {
            try
            {
                if (string.IsNullOrEmpty(s))
                {
                    return defaultValue;
                }
                else
                {
                    return (T)Convert.ChangeType(s, typeof(T));
                }
            }
            catch
            {
                return defaultValue;
            }
        }
        public static DateTime Parse2DateTimeOrDefault(string str2parse, DateTime default_datime)
        {
            try
            {
                // Rebuilds the first eight characters, so anything after them is ignored:
                // "25122020 10:00" gives 25 Dec 2020, while a null or shorter string throws and
                // the default is returned.
                return DateTime.ParseExact(String.Format("{0}{1}{2}", str2parse.Substring(0, 2), str2parse.Substring(2, 2), str2parse.Substring(4, 4)),
                                           DATE_FORMAT,
                                           DATE_PROVIDER);
            }
            catch
            {
                return default_datime;
            }
        }
    }
}
