using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace FT.GenericBL
{
    /// <summary>
    /// Appends lines to the log file in the folder that the LOG_PATH setting names
    /// </summary>
    public static class ErrorLog
    {
        private static readonly object fileLock = new object();

        public static void WriteLog(string page, string method, string text)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["LOG_PATH"]);
            lock (fileLock)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, "FT.log"), string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}: {3}{4}", DateTime.Now, page, method, text, Environment.NewLine));
            }
        }

        /// <summary>
        /// Logs the exception's message, or the whole exception with its stack trace when stackTraceStatus is set
        /// </summary>
        public static void WriteLog(string page, string method, bool stackTraceStatus, Exception ex)
        {
            WriteLog(page, method, stackTraceStatus ? ex.ToString() : ex.Message);
        }
    }

    /// <summary>
    /// Settings of the site's own
    /// </summary>
    public static class ConfigManager
    {
        public static string WAVE_API_KEY
        {
            get { return ConfigurationManager.AppSettings["WAVE_API_KEY"]; }
        }
    }

    /// <summary>
    /// Settings shared by the FT sites
    /// </summary>
    public static class GenericConfigManager
    {
        public static bool EXCEPTION_STACKTRACE_STATUS
        {
            get { return Convert.ToBoolean(ConfigurationManager.AppSettings["EXCEPTION_STACKTRACE_STATUS"]); }
        }

        /// <summary>
        /// Name of the WebAdmin database's connection string
        /// </summary>
        public static string WEBADMIN_CONN_STRING
        {
            get { return ConfigurationManager.AppSettings["WEBADMIN_CONN_STRING"]; }
        }
    }

    public static class GenericMethods
    {
        /// <summary>
        /// Masks a value of the given type, "A" (account number): all but its last four characters
        /// </summary>
        public static string GetDataMaskValue(string value, string type)
        {
            if (type != "A" || value.Length <= 4)
                return value;
            return new string('X', value.Length - 4) + value.Substring(value.Length - 4);
        }

        /// <summary>
        /// true when the value is a number with an optional decimal point, signed only when allowNegative
        /// </summary>
        public static bool IsPrice(string value, bool allowNegative)
        {
            NumberStyles style = allowNegative ? NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign : NumberStyles.AllowDecimalPoint;
            decimal price;
            return decimal.TryParse(value, style, CultureInfo.InvariantCulture, out price);
        }

        /// <summary>
        /// true when the value has at most the given number of decimals
        /// </summary>
        public static bool IsDecimalDigits(decimal value, int digits)
        {
            return decimal.Round(value, digits) == value;
        }

        /// <summary>
        /// true when the value holds only letters and digits
        /// </summary>
        public static bool IsAlphaAndNumeric(string value)
        {
            return Regex.IsMatch(value, "^[A-Za-z0-9]+$");
        }
    }
}
