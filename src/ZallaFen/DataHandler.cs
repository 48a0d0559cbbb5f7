using System;
using System.Globalization;

namespace ZallaFen
{
    /// <summary>
    /// VBA-like conversions that never throw: what does not convert gives "", 0, false or
    /// DateTime.MinValue.
    /// </summary>
    public static class DataHandler
    {
        public static string CString(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return "";
            }

            return Convert.ToString(value);
        }

        public static int CInt(object value)
        {
            int result;

            if (int.TryParse(CString(value).Trim(), out result) == true)
            {
                return result;
            }

            try
            {
                // numbers of other types are rounded, text that is no whole number gives 0
                return Convert.ToInt32(value);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// "True"/"False" in any case, or a number (0 is false, anything else true).
        /// </summary>
        public static bool CBoolean(object value)
        {
            if (value is bool)
            {
                return (bool)value;
            }

            string text = CString(value).Trim();
            bool result;
            double number;

            if (bool.TryParse(text, out result) == true)
            {
                return result;
            }

            if (double.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out number) == true)
            {
                return number != 0;
            }

            return false;
        }

        /// <summary>
        /// Parsed in the current culture, as DateTime.ToShortDateString writes it.
        /// </summary>
        public static DateTime CDate(object value)
        {
            if (value is DateTime)
            {
                return (DateTime)value;
            }

            DateTime result;

            if (DateTime.TryParse(CString(value).Trim(), CultureInfo.CurrentCulture, DateTimeStyles.None, out result) == true)
            {
                return result;
            }

            return DateTime.MinValue;
        }

        public static bool IsNumeric(object value)
        {
            double number;
            return double.TryParse(CString(value).Trim(), NumberStyles.Any, CultureInfo.CurrentCulture, out number);
        }
    }
}
