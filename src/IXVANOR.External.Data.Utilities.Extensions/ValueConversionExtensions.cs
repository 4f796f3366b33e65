using System;
using System.Globalization;

namespace IXVANOR.External.Data.Utilities.Extensions
{
    /// <summary>
    /// Converts between the engine's invariant-culture text and typed values.
    /// </summary>
    public static class ValueConversionExtensions
    {
        /// <summary>
        /// Null or empty text gives null; false where the text doesn't parse as the type.
        /// </summary>
        public static bool TryConvertValue(this string value, Type type, out object result)
        {
            result = null;

            if (string.IsNullOrEmpty(value))
            {
                return true;
            }

            try
            {
                result = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                return false;
            }
        }

        /// <summary>
        /// The value as the type, in invariant-culture text; null gives "".
        /// </summary>
        public static string ConvertToString(this object value, Type type)
        {
            return value == null ? string.Empty : Convert.ToString(Convert.ChangeType(value, type, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }
    }
}
