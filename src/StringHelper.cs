using System;
using System.Globalization;
using System.Text;

namespace FendaVia.Em2s
{
    /// <summary>
    /// String formatting helpers, usable as static calls or as extension methods on the format string.
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// The text written for a <see langword="null"/> value by <see cref="ToString(object)"/>.
        /// </summary>
        private const string NullText = "null";

        /// <summary>
        /// Formats a composite format string with the current culture (<see cref="CultureInfo.CurrentCulture"/>).
        /// </summary>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">The objects to format.</param>
        /// <returns>The formatted string.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="format"/> or <paramref name="args"/> is <see langword="null"/>.</exception>
        /// <exception cref="FormatException"><paramref name="format"/> is not a valid composite format string for <paramref name="args"/>.</exception>
        public static string FormatCurrentCulture(this string format, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }

        /// <summary>
        /// Formats a composite format string with the current UI culture (<see cref="CultureInfo.CurrentUICulture"/>),
        /// for texts shown to the user.
        /// </summary>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">The objects to format.</param>
        /// <returns>The formatted string.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="format"/> or <paramref name="args"/> is <see langword="null"/>.</exception>
        /// <exception cref="FormatException"><paramref name="format"/> is not a valid composite format string for <paramref name="args"/>.</exception>
        public static string FormatCurrentUICulture(this string format, params object[] args)
        {
            return string.Format(CultureInfo.CurrentUICulture, format, args);
        }

        /// <summary>
        /// Formats a composite format string with the invariant culture, for texts read by programs.
        /// </summary>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">The objects to format.</param>
        /// <returns>The formatted string.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="format"/> or <paramref name="args"/> is <see langword="null"/>.</exception>
        /// <exception cref="FormatException"><paramref name="format"/> is not a valid composite format string for <paramref name="args"/>.</exception>
        public static string FormatInvariantCulture(this string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// Converts a value to its text in the current culture, writing <c>null</c> for a <see langword="null"/> value.
        /// </summary>
        /// <param name="value">The value, possibly <see langword="null"/>.</param>
        /// <returns>The text of <paramref name="value"/>, or <c>"null"</c>.</returns>
        public static string ToString(object value)
        {
            if (value == null)
            {
                return NullText;
            }

            return Convert.ToString(value, CultureInfo.CurrentCulture) ?? NullText;
        }

        /// <summary>
        /// Combines the hash codes of several strings (compared ordinally) into one; the order of the strings matters
        /// and a <see langword="null"/> item counts as 0.
        /// </summary>
        /// <param name="values">The strings to hash.</param>
        /// <returns>The combined hash code; 0 for a <see langword="null"/> array.</returns>
        public static int ComputeHashCode(string[] values)
        {
            if (values == null)
            {
                return 0;
            }

            unchecked
            {
                int hash = 17;
                foreach (string value in values)
                {
                    hash = (hash * 31) + (value == null ? 0 : StringComparer.Ordinal.GetHashCode(value));
                }

                return hash;
            }
        }

        /// <summary>
        /// Returns the string with its first character in lower case (invariant culture), for example
        /// <c>UserId</c> gives <c>userId</c>.
        /// </summary>
        /// <param name="value">The string, possibly <see langword="null"/> or empty.</param>
        /// <returns>The converted string; <paramref name="value"/> itself when it is <see langword="null"/> or empty.</returns>
        public static string ToLowerFirstLetter(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            return char.ToLowerInvariant(value[0]) + value.Substring(1);
        }

        /// <summary>
        /// Makes a text safe to write in a log: line breaks and other control characters are replaced by a space, so a
        /// value cannot forge extra log lines.
        /// </summary>
        /// <param name="value">The text, possibly <see langword="null"/>.</param>
        /// <returns>The cleaned text; <see langword="null"/> when <paramref name="value"/> is <see langword="null"/>.</returns>
        public static string Sanitize(this string value)
        {
            if (value == null)
            {
                return null;
            }

            StringBuilder builder = null;
            for (int i = 0; i < value.Length; i++)
            {
                if (char.IsControl(value[i]))
                {
                    builder ??= new StringBuilder(value);
                    builder[i] = ' ';
                }
            }

            return builder == null ? value : builder.ToString();
        }
    }
}
