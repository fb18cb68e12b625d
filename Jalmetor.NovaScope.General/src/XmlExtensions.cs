using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;

namespace Jalmetor.NovaScope.General
{
    /// <summary>
    /// Static helper class for easy parsing of several data types out of an XML element or attribute.
    /// </summary>
    public static class XmlExtensions
    {
        /// <summary>
        /// Handling bool parsing (using XML conventions)
        /// </summary>
        /// <param name="value"/>
        /// <param name="result"/>
        /// <returns/>
        private static bool XmlBoolTryParse(string value, out bool result)
        {
            // XmlConvert only accepts "true", "false", "1" and "0", so the value is lower-cased
            // first to let "True" or "FALSE" through as well.
            try
            {
                result = XmlConvert.ToBoolean(value.ToLowerInvariant());
                return true;
            }
            catch (ArgumentNullException)
            {
            }
            catch (FormatException)
            {
            }

            // A null or unrecognised value lands here; result is set to false only because an out
            // parameter must always be assigned.
            result = false;
            return false;
        }
        #region Handle failure

        /// <summary>
        /// Invoked if the specified attribute value cannot be parsed to the requested data type.
        /// </summary>
        /// <typeparam name="T">The data type that was requested during the parsing operation.</typeparam>
        /// <param name="xAttribute">The atttribute to which the ParseXXXX was applied.</param>
        /// <param name="defaultValue">The defaultValue provided as parameter to the parse operation</param>
        /// <returns>The value provided in <paramref name="defaultValue"/>.</returns>
        private static T HandleFailure<T>(XAttribute xAttribute, T defaultValue)
        {
            // Always returns the supplied default. Every parse failure for attributes passes
            // through here, so this is the one place to change failure handling.
            return defaultValue;
        }

        /// <summary>
        /// Invoked if the specified attribute value cannot be parsed to the requested data type.
        /// </summary>
        /// <typeparam name="T">The data type that was requested during the parsing operation.</typeparam>
        /// <param name="xElement">The element to which the ParseXXXX was applied.</param>
        /// <param name="defaultValue">The defaultValue provided as parameter to the parse operation</param>
        /// <returns>The value provided in <paramref name="defaultValue"/>.</returns>
        private static T HandleFailure<T>(XElement xElement, T defaultValue)
        {
            // Same as the attribute overload: the element is not examined and the default is
            // returned unchanged.
            return defaultValue;
        }

        #endregion

        #region XAttribute

        /// <summary>
        /// Parses the XML attribute representing an Int32 number.
        /// </summary>
        /// <param name="xAttribute">The XML attribute to parse.</param>
        /// <param name="defaultValue">The default value/marker.</param>
        /// <returns>The parsed value or the provided <paramref name="defaultValue"/> if the parsing failed.</returns>
        public static Int32 ParseNumber(this XAttribute xAttribute, Int32 defaultValue = 0)
        {
            // A missing attribute falls straight through to the default; it is not treated as
            // zero.
            if (xAttribute != null)
            {
                // then we can try to parse decimal
                if (Int32.TryParse(xAttribute.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out Int32 val))
                {
                    // Decimal is tried first, so "10" is always ten and never read as hex 0x10.
                    return val;
                }
                else
                {
                    // if decimal fails, then we try hex after removing "0x"
                    if (Int32.TryParse(xAttribute.Value.Replace("0x", String.Empty), System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture, out val))
                    {
                        // Hex fallback: "0x1F" becomes "1F", which is 31. Because Replace removes
                        // every "0x", a value such as "0x10x2" turns into "102" and is read as
                        // 258.
                        return val;
                    }
                }
            }

            // Reached for a null attribute or when both the decimal and the hex attempt fail.
            return HandleFailure(xAttribute, defaultValue);
        }

        [SuppressMessage("ReSharper", "SwitchStatementHandlesSomeKnownEnumValuesWithDefault")]
        public static long ParseLong(this XAttribute xAttribute, long defaultValue)
        {
            // Decimal only, unlike ParseNumber: a value such as "0x10" gives the default here.
            return xAttribute != null && Int64.TryParse(xAttribute.Value, System.Globalization.NumberStyles.Number,
                                                        System.Globalization.CultureInfo.InvariantCulture, out long result)
                ? result
                : HandleFailure(xAttribute, defaultValue);
        }

        /// <summary>
        /// Parses a string of hexadecimal numbers (pattern "0x33") to int. If the number is missing or ill-formed, returns the default value.
        /// </summary>
        /// <param name="xAttribute">The XML attribute to parse.</param>
        /// <param name="defaultValue">The default value/marker.</param>
        /// <returns>The parsed value or the provided <paramref name="defaultValue"/> if the parsing failed.</returns>
        public static Int32 ParseHexNumber(this XAttribute xAttribute, Int32 defaultValue)
        {
            // A null attribute returns the default before its Value is read.
            if (xAttribute == null)
            {
                return HandleFailure(xAttribute, defaultValue);
            }

            string xml = xAttribute.Value;

            // The "0x" or "0X" prefix is required and must be followed by at least one digit, so
            // "0x" alone and a bare "33" both give the default. "0x33" gives 51.
            return (xml.Length > 2 && xml.Substring(0, 2).ToUpperInvariant().Equals("0X") &&
                    Int32.TryParse(xml.Substring(2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out int n))
                ? n
                : HandleFailure(xAttribute, defaultValue);
        }

        /// <summary>
        /// Parses the XML attribute representing an double number, using Number and Float formats in constant culture.
        /// </summary>
        /// <param name="xAttribute">The XML attribute to parse.</param>
        /// <param name="defaultValue">The default value/marker.</param>
        /// <returns>The parsed value or the provided <paramref name="defaultValue"/> if the parsing failed.</returns>
        public static double ParseDouble(this XAttribute xAttribute, double defaultValue = 0)
        {
            // A null attribute returns the default before either parse attempt.
            if (xAttribute == null)
            {
                return HandleFailure(xAttribute, defaultValue);
            }

            // First try straight parse (covers for example "36.")
            if (Double.TryParse(xAttribute.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out double result))
            {
                // NumberStyles.Number allows thousands separators, so "1,000.5" gives 1000.5 in
                // the invariant culture.
                return result;
            }

            // Then try float (covers for example exponentials)
            return Double.TryParse(xAttribute.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result)
                ? result
                : HandleFailure(xAttribute, defaultValue);
        }

        /// <summary>
        /// Parses the XML attribute representing a string.
        /// </summary>
        /// <param name="xAttribute">The XML attribute to parse.</param>
        /// <param name="defaultValue">The default value/marker.</param>
        /// <returns>The parsed value or the provided <paramref name="defaultValue"/> if the parsing failed.</returns>
        public static string ParseString(this XAttribute xAttribute, string defaultValue)
        {
            // An empty attribute value counts as a failure, so "" is never returned here.
            return xAttribute == null || String.IsNullOrEmpty(xAttribute.Value) ? HandleFailure(xAttribute, defaultValue) : xAttribute.Value;
        }

        /// <summary>
        /// Parses the XML attribute representing a string.
        /// </summary>
        /// <param name="xAttribute">The XML attribute to parse.</param>
        /// <param name="defaultValue">The default value/marker.</param>
        /// <param name="allowWhiteSpace">Set to <see langword="true" /> if a white-space value is allowed; it is kept as it is.</param>
        /// <returns>The parsed value or the provided <paramref name="defaultValue"/> if the parsing failed.</returns>
        public static string ParseString(this XAttribute xAttribute, string defaultValue, bool allowWhiteSpace)
        {
            // With allowWhiteSpace the default is returned directly instead of going through
            // HandleFailure. Both paths give the same value; only the failure path is skipped.
            return xAttribute == null || String.IsNullOrEmpty(xAttribute.Value) ? (allowWhiteSpace ? defaultValue : HandleFailure(xAttribute, defaultValue)) : xAttribute.Value;
        }

        /// <summary>
        /// Parses the XML attribute representing a boolean.
        /// </summary>
        /// <param name="xAttribute">The XML attribute to parse.</param>
        /// <param name="defaultValue">The default value/marker.</param>
        /// <returns>The parsed value or the provided <paramref name="defaultValue"/> if the parsing failed.</returns>
        public static bool ParseBoolean(this XAttribute xAttribute, bool defaultValue)
        {
            // Needs both a present attribute and a valid XML boolean; anything else gives the
            // default.
            return xAttribute != null && XmlBoolTryParse(xAttribute.Value, out bool result) ? result : HandleFailure(xAttribute, defaultValue);
        }

        /// <summary>
        /// Parses the XML attribute representing a DateTime as defined in xsd:dateTime in constant culture. 
        /// Also handles integer values.
        /// </summary>
        /// <param name="xAttribute">The XML attribute to parse.</param>
        /// <param name="defaultValue">The default value/marker.</param>
        /// <returns>The parsed value or the provided <paramref name="defaultValue"/> if the parsing failed.</returns>
        public static DateTime ParseDateTime(this XAttribute xAttribute, DateTime defaultValue)
        {
            // Previous setting of local date time flag (AssumeLocal) prevents trying UTC when the date was not provided in UTC
            DateTime val = DateTime.MinValue;
            // A null attribute skips every parse attempt and goes to the failure branch.
            if (xAttribute != null)
            {
                // A text date is parsed twice. The local-time parse decides whether the value is a
                // date at all; the result that is kept comes from the second parse.
                if (DateTime.TryParse(xAttribute.Value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out val))
                {
                    // Parsing with AssumeUniversal replaces val, so a date without an offset is
                    // read as UTC. DateTime.MinValue from the first parse is kept as it is.
                    if (val != DateTime.MinValue && !DateTime.TryParse(xAttribute.Value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out val))
                    {
                        // Only reached if the UTC parse fails after the local parse has succeeded.
                        val = HandleFailure(xAttribute, defaultValue);
                    }
                }
                else
                {
                    // We ensured above that xAttribute cannot be null; text that is not a
                    // non-negative integer gives the default.
                    long units = ParseLong(xAttribute!, -1);
                    val = units >= 0 ? new DateTime(units * 1000L) : HandleFailure(xAttribute, defaultValue);
                }
            }
            else
            {
                // Covers a null attribute only; a non-date text value goes to the numeric branch
                // instead.
                val = HandleFailure(xAttribute, defaultValue);
            }

            // When the value is not a date, it is read as a long and multiplied by 1000 to give
            // ticks, so each unit is 1000 ticks, which is 0.1 ms. For example, 10000 gives
            // 10,000,000 ticks, which is 1 second. A value that is neither gives the default.
            return val;
        }

        /// <summary>
        /// Parses the XML attribute representing a value of specified enumeration type.
        /// </summary>
        /// <param name="xAttribute">The XML attribute to parse.</param>
        /// <param name="defaultValue">The default value/marker.</param>
        /// <returns>The parsed value or the provided <paramref name="defaultValue"/> if the parsing failed.</returns>
        public static T ParseEnum<T>(this XAttribute xAttribute, T defaultValue)
        {
            // First get value as string
            if (xAttribute == null)
            {
                // A null attribute returns the default before Value is read.
                return HandleFailure(xAttribute, defaultValue);
            }

            // Enum.IsDefined with a string is case-sensitive and matches member names only, so
            // "Left" matches but "left" and numeric text such as "1" do not.
            string val = xAttribute.Value;

            // Then check if value is non existing
            if (String.IsNullOrEmpty(val))
            {
                // An empty value goes through HandleFailure; an unknown name returns the default
                // directly below.
                return HandleFailure(xAttribute, defaultValue);
            }

            // Then check if value is defined within enum
            // For legacy reasons return default in case it does not exist
            return Enum.IsDefined(typeof(T), val)
                ? (T)Enum.Parse(typeof(T), val)
                : defaultValue;
        }

        /// <summary>
        /// Parses the XML attribute representing a Color.
        /// </summary>
        /// <param name="xAttribute">The XML attribute to parse.</param>
        /// <param name="defaultColor">The default value/marker.</param>
        /// <returns>The parsed value or the provided <paramref name="defaultColor"/> if the parsing failed.</returns>
        public static Color ParseColor(this XAttribute xAttribute, Color defaultColor)
        {
            // An unrecognised colour string returns the default, like a missing attribute.
            try
            {
                return xAttribute == null ? HandleFailure(xAttribute, defaultColor) : (Color)ColorConverter.ConvertFromString(xAttribute.Value)!;
            }
            catch (FormatException)
            {
                return HandleFailure(xAttribute, defaultColor);
            }
        }

        #endregion // XAttribute

        #region XElement

        /// <summary>
        /// Parses the XML element representing an Int32 number.
        /// </summary>
        /// <param name="xElement">The XML element to parse.</param>
        /// <param name="defaultValue">The default value/marker.</param>
        /// <returns>The parsed value or the provided <paramref name="defaultValue"/> if the parsing failed.</returns>
        public static Int32 ParseNumber(this XElement xElement, Int32 defaultValue)
        {
            // Decimal only; unlike the attribute overload there is no hex fallback, so "0x10"
            // gives the default.
            return xElement == null || !Int32.TryParse(xElement.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out Int32 result)
                ? HandleFailure(xElement, defaultValue)
                : result;
        }

        /// <summary>
        /// Parses the XML element representing a DateTime as defined in xsd:dateTime in constant culture.
        /// </summary>
        /// <param name="xElement">The XML element to parse.</param>
        /// <param name="defaultValue">The default value/marker.</param>
        /// <returns>The parsed value or the provided <paramref name="defaultValue"/> if the parsing failed.</returns>
        public static DateTime ParseDateTime(this XElement xElement, DateTime defaultValue)
        {
            // Parsed once with AssumeUniversal, so a date without an offset is read as UTC. Unlike
            // the attribute overload, integer text is not read as ticks and gives the default.
            return xElement == null || !DateTime.TryParse(xElement.Value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out DateTime result)
                ? HandleFailure(xElement, defaultValue)
                : result;
        }

        /// <summary>
        /// Parses a string of hexadecimal numbers (pattern "0x33") to int. If the number is missing or ill-formed, returns the default value.
        /// </summary>
        /// <param name="xElement">The XML attribute to parse.</param>
        /// <param name="defaultValue">The default value/marker.</param>
        /// <returns>The parsed value or the provided <paramref name="defaultValue"/> if the parsing failed.</returns>
        public static Int32 ParseHexNumber(this XElement xElement, Int32 defaultValue)
        {
            // A null element returns the default before Value is read.
            if (xElement == null)
            {
                return HandleFailure(xElement, defaultValue);
            }

            string xml = xElement.Value;

            // Requires a "0x" or "0X" prefix followed by hex digits, the same as the attribute
            // overload.
            return (xml.Length > 2 && xml.Substring(0, 2).ToUpperInvariant().Equals("0X") &&
                    Int32.TryParse(xml.Substring(2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out int n))
                ? n
                : HandleFailure(xElement, defaultValue);
        }

        /// <summary>
        /// Parses the XML element representing an double number, using Number and Float formats in constant culture.
        /// </summary>
        /// <param name="xElement">The XML element to parse.</param>
        /// <param name="defaultValue">The default value/marker.</param>
        /// <returns>The parsed value or the provided <paramref name="defaultValue"/> if the parsing failed.</returns>
        public static double ParseDouble(this XElement xElement, double defaultValue)
        {
            // A null element returns the default before either parse attempt.
            if (xElement == null)
            {
                return HandleFailure(xElement, defaultValue);
            }

            // First try straight parse (covers for example "36.")
            if (Double.TryParse(xElement.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out double result))
            {
                // Float is tried second so that exponent forms such as "1e3" still parse.
                return result;
            }

            // Then try float (covers for example exponentials)
            return Double.TryParse(xElement.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result)
                ? result
                : HandleFailure(xElement, defaultValue);
        }

        /// <summary>
        /// Parses the XML element representing a long number
        /// </summary>
        /// <param name="xElement"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        [SuppressMessage("ReSharper", "SwitchStatementHandlesSomeKnownEnumValuesWithDefault")]
        public static long ParseLong(this XElement xElement, long defaultValue)
        {
            // Decimal only, with thousands separators allowed in the invariant culture.
            return xElement == null || !Int64.TryParse(xElement.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out long result)
                ? HandleFailure(xElement, defaultValue)
                : result;
        }

        /// <summary>
        /// Parses the XML element representing a string.
        /// </summary>
        /// <param name="xElement">The XML element to parse.</param>
        /// <param name="defaultValue">The default value/marker.</param>
        /// <returns>The parsed value or the provided <paramref name="defaultValue"/> if the parsing failed.</returns>
        public static string ParseString(this XElement xElement, string defaultValue)
        {
            // Empty text is treated as a failure, because allowEmpty is false.
            return ParseString(xElement, defaultValue, false);
        }

        /// <summary>
        /// Parses the XML element representing a string.
        /// </summary>
        /// <param name="xElement">The XML element to parse.</param>
        /// <param name="defaultValue">The default value/marker.</param>
        /// <param name="allowEmpty">If set to <c>true</c> accepts empty string and returns <c>defaultValue</c>, otherwise handles it as failure..</param>
        /// <returns>The parsed value or the provided <paramref name="defaultValue"/> if the parsing failed.</returns>
        public static string ParseString(this XElement xElement, string defaultValue, bool allowEmpty)
        {
            // XElement.Value joins all descendant text, so an element that holds only child
            // elements with no text counts as empty.
            return xElement == null || xElement.Value == null || String.IsNullOrEmpty(xElement.Value)
                ? (allowEmpty ? defaultValue : HandleFailure(xElement, defaultValue))
                : xElement.Value;
        }

        /// <summary>
        /// Parses the XML attribute representing a boolean.
        /// </summary>
        /// <param name="xElement">The XML element to parse.</param>
        /// <param name="defaultValue">The default value/marker.</param>
        /// <returns>The parsed value or the provided <paramref name="defaultValue"/> if the parsing failed.</returns>
        public static bool ParseBoolean(this XElement xElement, bool defaultValue)
        {
            // The value is lower-cased before XmlConvert reads it, so "TRUE" is accepted.
            return xElement == null || !XmlBoolTryParse(xElement.Value, out bool result)
                ? HandleFailure(xElement, defaultValue)
                : result;
        }

        /// <summary>
        /// Parses the XML element representing a value of specified enumeration type.
        /// </summary>
        /// <param name="xElement">The XML element to parse.</param>
        /// <param name="defaultValue">The default value/marker.</param>
        /// <returns>The parsed value or the provided <paramref name="defaultValue"/> if the parsing failed.</returns>
        /// <remarks>
        /// For legacy (and currently not resolved reasons) in case the actual string representation value is not
        /// part of the enum the default value will be provided instead.
        /// Further the empty string and null value are handled as failure.
        /// </remarks>
        public static T ParseEnum<T>(this XElement xElement, T defaultValue)
        {
            // First get value as string
            if (xElement == null)
            {
                // A null element returns the default before Value is read.
                return HandleFailure(xElement, defaultValue);
            }

            // Enum lookup is by case-sensitive member name only; numeric text is never matched.
            string val = xElement.Value;

            // Then check if value is non existing
            if (String.IsNullOrEmpty(val))
            {
                // An empty value is a failure; an unknown name returns the default directly below.
                return HandleFailure(xElement, defaultValue);
            }

            // Then check if value is defined within enum
            // For legacy reasons return default in case it does not exist
            return Enum.IsDefined(typeof(T), val)
                ? (T)Enum.Parse(typeof(T), val)
                : defaultValue;
        }

        /// <summary>
        /// Parses the XML element representing a value of specified enumeration type.
        /// </summary>
        /// <param name="xElement">The XML element to parse.</param>
        /// <param name="defaultValue">The default value/marker.</param>
        /// <param name="allowEmpty">If set to <c>true</c> accepts empty string and treats it as success, otherwise handles it as failure.</param>
        /// <returns>The parsed value or the provided <paramref name="defaultValue"/> if the parsing failed.</returns>
        /// <remarks>
        /// For legacy (and currently not resolved reasons) in case the actual string representation value is not
        /// part of the enum the default value will be provided instead.
        /// Further depending on the <paramref name="allowEmpty"/> the empty string The null value are either handled as failure or as success.
        /// </remarks>
        public static T ParseEnum<T>(this XElement xElement, T defaultValue, bool allowEmpty)
        {
            // First get value as string
            if (xElement == null)
            {
                // A null element is always a failure, whatever allowEmpty says.
                return HandleFailure(xElement, defaultValue);
            }

            // Value is the concatenated text of the element and all its descendants.
            string val = xElement.Value;

            // Then check if empty value is allowed
            if (String.IsNullOrEmpty(val))
            {
                // Both branches return defaultValue; allowEmpty only decides whether HandleFailure
                // is passed through.
                return allowEmpty ? defaultValue : HandleFailure(xElement, defaultValue);
            }

            // Then check if value is defined within enum
            // For legacy reasons return default in case it does not exist
            return Enum.IsDefined(typeof(T), val)
                ? (T)Enum.Parse(typeof(T), val)
                : defaultValue;
        }
        #endregion Parse XML attributes
        
        #region XAttribute array

        /// <summary>
        /// Parses the XML attribute representing a double[].
        /// </summary>
        /// <param name="xAttribute">The XML attribute to parse.</param>
        /// <param name="defaultValue">The default value/marker.</param>
        /// <returns>The parsed value or the provided <paramref name="defaultValue"/> if the parsing failed.</returns>
        public static double[] ParseDoubleArray(this XAttribute xAttribute, double[] defaultValue)
        {
            // A missing or empty attribute gives the default, never an empty array.
            if (xAttribute == null || String.IsNullOrEmpty(xAttribute.Value))
            {
                return HandleFailure(xAttribute, defaultValue);
            }

            // Values are collected first, so a partly parsed list is never returned.
            System.Collections.Generic.List<double> result = new System.Collections.Generic.List<double>();
            // Only single spaces separate values. Runs of spaces collapse because empty entries
            // are removed, but tabs and commas are not separators.
            string[] values = xAttribute.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // One bad token fails the whole array, so "1 x 3" gives the default.
            foreach (string value in values)
            {
                // Invariant culture, like the other parses, so "0.5" reads the same on every
                // machine.
                if (Double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double val))
                {
                    result.Add(val);
                }
                else
                {
                    return HandleFailure(xAttribute, defaultValue);
                }
            }
            // A value made only of spaces gives an empty array, not the default.
            return result.ToArray();
        }
        #endregion Parse XML attributes as array
    }
}
