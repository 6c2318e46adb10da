/*
 * Converts between DateTime and the database's fixed-width date text, always in the invariant
 * culture so digits and calendar do not follow the machine's settings.
 */
using System;
using System.Globalization;

namespace SoldeVex.PriveBex.Core.Util
{
    /// <summary>
    /// Dates as the database stores them: "yyyyMMddHHmmss" (DB14) and "yyyyMMdd" (DB8).
    /// </summary>
    public class DateConverter
    {
        private static DateConverter instance = null;

        public static DateConverter Instance
        {
            get { if (instance == null) instance = new DateConverter(); return instance; }
        }

        public string DatetimeToDateStrDB14(DateTime date)
        {
            return date.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }

        public string DatetimeToDateStrDB8(DateTime date)
        {
            return date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        public DateTime DateStrDB14ToDatetime(string date)
        {
            // ParseExact throws FormatException on any text not laid out as exactly fourteen
            // digits, for example an eight-digit DB8 value.
            return DateTime.ParseExact(date, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }
    }
}
