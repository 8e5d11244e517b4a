/*
 * Parses and formats dates with the fixed en-US culture, logging parse failures and handing them
 * to ErrorHandler instead of throwing. Text input is parsed once and then goes through the
 * DateTime? overloads. Those overloads blank out missing or pre-1980 values and finally turn every
 * dash or dot in the output into a slash.
 */
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Globalization;

namespace Evritra.Vantage.Snapshot.Core.Helper
{
    public static class DateHelper
    {
        /// <summary>
        /// The default pattern uses 24-hour time; under en-US the "/" date separator stays a slash.
        /// </summary>
        private static readonly string _defaultTimeStamp = "MM/dd/yyyy HH:mm:ss";
        private static readonly string _defaultCulture = "en-US";
        private static readonly int _minimumUsefulYear = 1980;

        /// <summary>
        /// "g" is the culture's short date plus short time pattern; an unknown culture name makes
        /// CreateSpecificCulture throw, and nothing here catches it.
        /// </summary>
        public static string ConvertToString(DateTime dateTime, string culture)
        {
            return dateTime.ToString("g", CultureInfo.CreateSpecificCulture(culture));
        }

        /// <summary>
        /// Null or empty input returns null without logging; only text that fails to parse is
        /// logged and reported.
        /// </summary>
        public static DateTime? ConvertToDateDefaultCulture(string dateString)
        {
            if (string.IsNullOrEmpty(dateString))
            {
                return null;
            }

            try
            {
                return Convert.ToDateTime(dateString, new CultureInfo(_defaultCulture));
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn("Couldn't parse date -> " + dateString);
                ErrorHandler.GetInstance().Handle(ex);
            }

            return null;
        }

        public static string GetFormattedDate(string dateString)
        {
            // Only null is short-circuited here; an empty string reaches Convert.ToDateTime, fails
            // to parse, and still ends as an empty result through the null DateTime? path.
            if (dateString == null)
            {
                return string.Empty;
            }

            DateTime? dateParsed = null;

            try
            {
                dateParsed = Convert.ToDateTime(dateString, new CultureInfo(_defaultCulture));                
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn("Couldn't parse date -> " + dateString);
                ErrorHandler.GetInstance().Handle(ex);
            }

            return GetFormattedDate(dateParsed);
        }

        public static string GetFormattedDate(DateTime? date)
        {
            return GetFormattedDate(date, _defaultTimeStamp);
        }

        /// <summary>
        /// A null date, a date before _minimumUsefulYear such as DateTime.MinValue with year 1, or
        /// a format that throws all yield an empty string.
        /// </summary>
        public static string GetFormattedDate(DateTime? date, string format)
        {
            CultureInfo defaultCulture = new CultureInfo(_defaultCulture);

            string strDate;
            try
            {
                if (date.HasValue && date.Value.Year >= _minimumUsefulYear)
                {
                    strDate = date.Value.ToString(format, defaultCulture);
                }
                else
                {
                    strDate = string.Empty;
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Handle(ex);
                strDate = string.Empty;
            }

            return FormatDateOutput(strDate);
        }

        /// <summary>
        /// Applied to the finished text, so a pattern like yyyy-MM-dd or dd.MM.yyyy comes out with
        /// slashes; literal dashes or dots in a custom format are replaced as well.
        /// </summary>
        private static string FormatDateOutput(string strDate)
        {
            return strDate.Replace('-', '/').Replace('.', '/');
        }
    }
}
