using System;
using System.Linq;
namespace AT.Helpers
{
    /// <summary>
    /// Utility class to handle parsing numbers
    /// </summary>
    public static class NumberParsing
    {
        /// <summary>
        /// Tries to generically parse a double from a string, if it fails it returns the specified default.
        /// </summary>
        /// <param name="value">String value to be parsed</param>
        /// <param name="defaultResult">Default result if it fails to parse</param>
        /// <returns>Either the parsed result or the default value</returns>
        public static double TryParseDouble(string value, double defaultResult)
        {
            try
            {
                // Parses with the current culture, so "1.5" can fail or mean something else where
                // the comma is the decimal separator. A null value also returns the default.
                return double.Parse(value);
            }
            catch
            {
                return defaultResult;
            }
        }

        /// <summary>
        /// Tries to generically parse an integer from a string, if it fails it returns the specified default.
        /// </summary>
        /// <param name="value">String value to be parsed</param>
        /// <param name="defaultResult">Default result if it fails to parse</param>
        /// <returns>Either the parsed result or the default value</returns>
        public static int TryParseInt(string value, int defaultResult)
        {
            try
            {
                // Values outside the int range, decimals such as "1.5" and null all return the
                // default.
                return int.Parse(value);
            }
            catch
            {
                return defaultResult;
            }
        }
    }
}
