using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Argument checks shared by the whole project. Each method returns normally when the value is valid and throws an
    /// <see cref="ArgumentException"/> (or a subclass) naming the parameter otherwise.
    /// </summary>
    /// <remarks>
    /// The methods that callers also use on the value itself (<c>x.IsNotNull(nameof(x))</c>) are extension methods.
    /// The overloads taking a nullable value let <see langword="null"/> pass: only a value that is present is checked.
    /// </remarks>
    public static class ValidationHelper
    {
        /// <summary>
        /// Justification used in <c>SuppressMessage</c> attributes on internal code whose arguments are checked by its callers.
        /// </summary>
        public const string InternalCodeSuppressMessage = "Internal code: the arguments are validated by the callers.";

        #region Null and empty checks

        /// <summary>
        /// Checks that a value is not <see langword="null"/>.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="value">The value to check.</param>
        /// <param name="paramName">The name of the checked parameter.</param>
        /// <exception cref="ArgumentNullException"><paramref name="value"/> is <see langword="null"/>.</exception>
        public static void IsNotNull<T>(this T value, [CallerArgumentExpression(nameof(value))] string paramName = null)
        {
            if (value == null)
            {
                throw new ArgumentNullException(paramName);
            }
        }

        /// <summary>
        /// Checks that a sequence is not <see langword="null"/> and holds no <see langword="null"/> item.
        /// </summary>
        /// <param name="values">The sequence to check; it is enumerated once.</param>
        /// <param name="paramName">The name of the checked parameter.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="values"/> is <see langword="null"/> or one of its items is <see langword="null"/>
        /// (an <see cref="ArgumentNullException"/> is also an <see cref="ArgumentException"/>).
        /// </exception>
        public static void AllItemsAreNotNull(this IEnumerable values, [CallerArgumentExpression(nameof(values))] string paramName = null)
        {
            if (values == null)
            {
                throw new ArgumentNullException(paramName);
            }

            int index = 0;
            foreach (object item in values)
            {
                if (item == null)
                {
                    throw new ArgumentNullException(
                        paramName,
                        string.Format(CultureInfo.InvariantCulture, "The item at index {0} is null.", index));
                }

                index++;
            }
        }

        /// <summary>
        /// Checks that a string is not <see langword="null"/>, empty or made only of white-space characters.
        /// </summary>
        /// <param name="value">The string to check.</param>
        /// <param name="paramName">The name of the checked parameter.</param>
        /// <exception cref="ArgumentNullException"><paramref name="value"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException"><paramref name="value"/> is empty or white space.</exception>
        public static void IsNotNullOrWhiteSpace(string value, [CallerArgumentExpression(nameof(value))] string paramName = null)
        {
            if (value == null)
            {
                throw new ArgumentNullException(paramName);
            }

            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("The value cannot be empty or white space.", paramName);
            }
        }

        /// <summary>
        /// Checks that a localizable string is not <see langword="null"/> and that its text in the current UI culture is
        /// not <see langword="null"/>, empty or made only of white-space characters.
        /// </summary>
        /// <param name="value">The localizable string to check.</param>
        /// <param name="paramName">The name of the checked parameter.</param>
        /// <exception cref="ArgumentNullException"><paramref name="value"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException">The text of <paramref name="value"/> is <see langword="null"/>, empty or white space.</exception>
        public static void IsNotNullOrWhiteSpace(LocalizableString value, [CallerArgumentExpression(nameof(value))] string paramName = null)
        {
            if (value == null)
            {
                throw new ArgumentNullException(paramName);
            }

            if (string.IsNullOrWhiteSpace(value.Value))
            {
                throw new ArgumentException("The value cannot be empty or white space.", paramName);
            }
        }

        /// <summary>
        /// Checks that a string holds at least one character that is not white space; <see langword="null"/> is rejected too.
        /// </summary>
        /// <param name="value">The string to check.</param>
        /// <param name="paramName">The name of the checked parameter.</param>
        /// <exception cref="ArgumentNullException"><paramref name="value"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException"><paramref name="value"/> is empty or white space.</exception>
        public static void IsNotWhiteSpace(string value, [CallerArgumentExpression(nameof(value))] string paramName = null)
        {
            IsNotNullOrWhiteSpace(value, paramName);
        }

        /// <summary>
        /// Checks that a string is not <see langword="null"/> or empty; white space is accepted.
        /// </summary>
        /// <param name="value">The string to check.</param>
        /// <param name="paramName">The name of the checked parameter.</param>
        /// <exception cref="ArgumentNullException"><paramref name="value"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException"><paramref name="value"/> is empty.</exception>
        public static void IsNotEmpty(string value, [CallerArgumentExpression(nameof(value))] string paramName = null)
        {
            if (value == null)
            {
                throw new ArgumentNullException(paramName);
            }

            if (value.Length == 0)
            {
                throw new ArgumentException("The value cannot be empty.", paramName);
            }
        }

        #endregion

        #region Enums and identifiers

        /// <summary>
        /// Checks that an enum value is one of the named members of its type.
        /// </summary>
        /// <typeparam name="TEnum">The enum type, or <see cref="Enum"/> itself.</typeparam>
        /// <param name="value">The value to check.</param>
        /// <param name="paramName">The name of the checked parameter.</param>
        /// <exception cref="ArgumentNullException"><paramref name="value"/> is <see langword="null"/> (only possible when <typeparamref name="TEnum"/> is <see cref="Enum"/>).</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is not defined in its enum type.</exception>
        public static void IsDefined<TEnum>(TEnum value, [CallerArgumentExpression(nameof(value))] string paramName = null)
            where TEnum : Enum
        {
            if (value == null)
            {
                throw new ArgumentNullException(paramName);
            }

            Type enumType = value.GetType();
            if (!Enum.IsDefined(enumType, value))
            {
                throw new ArgumentOutOfRangeException(
                    paramName,
                    value,
                    string.Format(CultureInfo.InvariantCulture, "The value is not defined in the enum {0}.", enumType.Name));
            }
        }

        /// <summary>
        /// Checks that an identifier is not <see cref="Guid.Empty"/>.
        /// </summary>
        /// <param name="value">The identifier to check.</param>
        /// <param name="paramName">The name of the checked parameter.</param>
        /// <exception cref="ArgumentException"><paramref name="value"/> is <see cref="Guid.Empty"/>.</exception>
        public static void IsValidId(this Guid value, [CallerArgumentExpression(nameof(value))] string paramName = null)
        {
            if (value == Guid.Empty)
            {
                throw new ArgumentException("The identifier cannot be empty.", paramName);
            }
        }

        /// <summary>
        /// Checks that an optional identifier, when present, is not <see cref="Guid.Empty"/>; <see langword="null"/> passes.
        /// </summary>
        /// <param name="value">The identifier to check.</param>
        /// <param name="paramName">The name of the checked parameter.</param>
        /// <exception cref="ArgumentException"><paramref name="value"/> is <see cref="Guid.Empty"/>.</exception>
        public static void IsValidId(this Guid? value, [CallerArgumentExpression(nameof(value))] string paramName = null)
        {
            if (value.HasValue)
            {
                IsValidId(value.Value, paramName);
            }
        }

        /// <summary>
        /// Checks that a stored identifier is strictly positive (0 marks an object that has not been saved yet).
        /// </summary>
        /// <param name="value">The identifier to check.</param>
        /// <param name="paramName">The name of the checked parameter.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is zero or negative.</exception>
        public static void IsValidId(this int value, [CallerArgumentExpression(nameof(value))] string paramName = null)
        {
            if (value <= 0)
            {
                throw new ArgumentOutOfRangeException(paramName, value, "The identifier must be greater than zero.");
            }
        }

        /// <summary>
        /// Checks that an optional identifier, when present, is strictly positive; <see langword="null"/> passes.
        /// </summary>
        /// <param name="value">The identifier to check.</param>
        /// <param name="paramName">The name of the checked parameter.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is zero or negative.</exception>
        public static void IsValidId(this int? value, [CallerArgumentExpression(nameof(value))] string paramName = null)
        {
            if (value.HasValue)
            {
                IsValidId(value.Value, paramName);
            }
        }

        #endregion

        #region Conditions

        /// <summary>
        /// Checks that a condition holds, and throws <typeparamref name="TException"/> otherwise.
        /// </summary>
        /// <typeparam name="TException">The type of the exception thrown when <paramref name="condition"/> is <see langword="false"/>.</typeparam>
        /// <param name="condition">The condition that must be <see langword="true"/>.</param>
        /// <param name="paramName">The name of the parameter (or member) the condition is about, or <see langword="null"/>.</param>
        public static void IsTrue<TException>(bool condition, string paramName = null)
            where TException : Exception
        {
            if (!condition)
            {
                throw CreateException<TException>("The condition is not met.", paramName);
            }
        }

        /// <summary>
        /// Checks that a condition does not hold, and throws <typeparamref name="TException"/> otherwise.
        /// </summary>
        /// <typeparam name="TException">The type of the exception thrown when <paramref name="condition"/> is <see langword="true"/>.</typeparam>
        /// <param name="condition">The condition that must be <see langword="false"/>.</param>
        /// <param name="paramName">The name of the parameter (or member) the condition is about, or <see langword="null"/>.</param>
        public static void IsFalse<TException>(bool condition, string paramName = null)
            where TException : Exception
        {
            if (condition)
            {
                throw CreateException<TException>("The condition is not met.", paramName);
            }
        }

        #endregion

        #region Comparisons

        /// <summary>
        /// Checks that a value differs from a refused value.
        /// </summary>
        /// <typeparam name="T">The type of the compared values.</typeparam>
        /// <param name="value">The value to check.</param>
        /// <param name="refused">The refused value.</param>
        /// <param name="paramName">The name of the checked parameter.</param>
        /// <exception cref="ArgumentException"><paramref name="value"/> equals <paramref name="refused"/>.</exception>
        public static void AreNotEqual<T>(this T value, T refused, [CallerArgumentExpression(nameof(value))] string paramName = null)
        {
            if (EqualityComparer<T>.Default.Equals(value, refused))
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "The value must not be {0}.", refused), paramName);
            }
        }

        /// <summary>
        /// Checks that a value is strictly greater than a bound.
        /// </summary>
        /// <typeparam name="T">The type of the compared values.</typeparam>
        /// <param name="value">The value to check.</param>
        /// <param name="min">The exclusive lower bound.</param>
        /// <param name="paramName">The name of the checked parameter.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is less than or equal to <paramref name="min"/>.</exception>
        public static void IsGreaterThan<T>(this T value, T min, [CallerArgumentExpression(nameof(value))] string paramName = null)
            where T : IComparable<T>
        {
            if (Comparer<T>.Default.Compare(value, min) <= 0)
            {
                throw new ArgumentOutOfRangeException(paramName, value, FormatBoundMessage("greater than", min));
            }
        }

        /// <summary>
        /// Checks that a value is greater than or equal to a bound.
        /// </summary>
        /// <typeparam name="T">The type of the compared values.</typeparam>
        /// <param name="value">The value to check.</param>
        /// <param name="min">The inclusive lower bound.</param>
        /// <param name="paramName">The name of the checked parameter.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is less than <paramref name="min"/>.</exception>
        public static void IsGreaterOrEqualThan<T>(this T value, T min, [CallerArgumentExpression(nameof(value))] string paramName = null)
            where T : IComparable<T>
        {
            if (Comparer<T>.Default.Compare(value, min) < 0)
            {
                throw new ArgumentOutOfRangeException(paramName, value, FormatBoundMessage("greater than or equal to", min));
            }
        }

        /// <summary>
        /// Checks that a value is strictly less than a bound.
        /// </summary>
        /// <typeparam name="T">The type of the compared values.</typeparam>
        /// <param name="value">The value to check.</param>
        /// <param name="max">The exclusive upper bound.</param>
        /// <param name="paramName">The name of the checked parameter.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is greater than or equal to <paramref name="max"/>.</exception>
        public static void IsLessThan<T>(T value, T max, [CallerArgumentExpression(nameof(value))] string paramName = null)
            where T : IComparable<T>
        {
            if (Comparer<T>.Default.Compare(value, max) >= 0)
            {
                throw new ArgumentOutOfRangeException(paramName, value, FormatBoundMessage("less than", max));
            }
        }

        /// <summary>
        /// Checks that a value is less than or equal to a bound.
        /// </summary>
        /// <typeparam name="T">The type of the compared values.</typeparam>
        /// <param name="value">The value to check.</param>
        /// <param name="max">The inclusive upper bound.</param>
        /// <param name="paramName">The name of the checked parameter.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is greater than <paramref name="max"/>.</exception>
        public static void IsLessOrEqualThan<T>(T value, T max, [CallerArgumentExpression(nameof(value))] string paramName = null)
            where T : IComparable<T>
        {
            if (Comparer<T>.Default.Compare(value, max) > 0)
            {
                throw new ArgumentOutOfRangeException(paramName, value, FormatBoundMessage("less than or equal to", max));
            }
        }

        /// <summary>
        /// Checks that a value lies between two bounds, both included.
        /// </summary>
        /// <typeparam name="T">The type of the compared values.</typeparam>
        /// <param name="value">The value to check.</param>
        /// <param name="min">The inclusive lower bound.</param>
        /// <param name="max">The inclusive upper bound.</param>
        /// <param name="paramName">The name of the checked parameter.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is less than <paramref name="min"/> or greater than <paramref name="max"/>.</exception>
        public static void IsBetween<T>(T value, T min, T max, [CallerArgumentExpression(nameof(value))] string paramName = null)
            where T : IComparable<T>
        {
            if (Comparer<T>.Default.Compare(value, min) < 0 || Comparer<T>.Default.Compare(value, max) > 0)
            {
                throw new ArgumentOutOfRangeException(
                    paramName,
                    value,
                    string.Format(CultureInfo.InvariantCulture, "The value must be between {0} and {1}.", min, max));
            }
        }

        /// <summary>
        /// Checks that an optional value, when present, lies between two bounds, both included; <see langword="null"/> passes.
        /// </summary>
        /// <typeparam name="T">The type of the compared values.</typeparam>
        /// <param name="value">The value to check.</param>
        /// <param name="min">The inclusive lower bound.</param>
        /// <param name="max">The inclusive upper bound.</param>
        /// <param name="paramName">The name of the checked parameter.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is less than <paramref name="min"/> or greater than <paramref name="max"/>.</exception>
        public static void IsBetween<T>(T? value, T min, T max, [CallerArgumentExpression(nameof(value))] string paramName = null)
            where T : struct, IComparable<T>
        {
            if (value.HasValue)
            {
                IsBetween(value.Value, min, max, paramName);
            }
        }

        #endregion

        #region Dates and durations

        /// <summary>
        /// Checks that a date is expressed in UTC (<see cref="DateTime.Kind"/> is <see cref="DateTimeKind.Utc"/>).
        /// </summary>
        /// <param name="value">The date to check.</param>
        /// <param name="paramName">The name of the checked parameter.</param>
        /// <exception cref="ArgumentException"><paramref name="value"/> is not a UTC date.</exception>
        public static void IsUtcDateTime(this DateTime value, [CallerArgumentExpression(nameof(value))] string paramName = null)
        {
            if (value.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentException(
                    string.Format(CultureInfo.InvariantCulture, "The date must be expressed in UTC (its kind is {0}).", value.Kind),
                    paramName);
            }
        }

        /// <summary>
        /// Checks that an optional date, when present, is expressed in UTC; <see langword="null"/> passes.
        /// </summary>
        /// <param name="value">The date to check.</param>
        /// <param name="paramName">The name of the checked parameter.</param>
        /// <exception cref="ArgumentException"><paramref name="value"/> is not a UTC date.</exception>
        public static void IsUtcDateTime(this DateTime? value, [CallerArgumentExpression(nameof(value))] string paramName = null)
        {
            if (value.HasValue)
            {
                IsUtcDateTime(value.Value, paramName);
            }
        }

        /// <summary>
        /// Checks that a date has no part below the second (whole seconds only).
        /// </summary>
        /// <param name="value">The date to check.</param>
        /// <param name="paramName">The name of the checked parameter.</param>
        /// <exception cref="ArgumentException"><paramref name="value"/> has a sub-second part.</exception>
        public static void HasNoMillisecond(this DateTime value, [CallerArgumentExpression(nameof(value))] string paramName = null)
        {
            if (value.Ticks % TimeSpan.TicksPerSecond != 0)
            {
                throw new ArgumentException("The date cannot have a part smaller than one second.", paramName);
            }
        }

        /// <summary>
        /// Checks that an optional date, when present, has no part below the second; <see langword="null"/> passes.
        /// </summary>
        /// <param name="value">The date to check.</param>
        /// <param name="paramName">The name of the checked parameter.</param>
        /// <exception cref="ArgumentException"><paramref name="value"/> has a sub-second part.</exception>
        public static void HasNoMillisecond(this DateTime? value, [CallerArgumentExpression(nameof(value))] string paramName = null)
        {
            if (value.HasValue)
            {
                HasNoMillisecond(value.Value, paramName);
            }
        }

        /// <summary>
        /// Checks that a duration is a whole number of seconds.
        /// </summary>
        /// <param name="value">The duration to check.</param>
        /// <param name="paramName">The name of the checked parameter.</param>
        /// <exception cref="ArgumentException"><paramref name="value"/> has a sub-second part.</exception>
        public static void HasNoMillisecond(this TimeSpan value, [CallerArgumentExpression(nameof(value))] string paramName = null)
        {
            if (value.Ticks % TimeSpan.TicksPerSecond != 0)
            {
                throw new ArgumentException("The duration cannot have a part smaller than one second.", paramName);
            }
        }

        /// <summary>
        /// Checks that an optional duration, when present, is a whole number of seconds; <see langword="null"/> passes.
        /// </summary>
        /// <param name="value">The duration to check.</param>
        /// <param name="paramName">The name of the checked parameter.</param>
        /// <exception cref="ArgumentException"><paramref name="value"/> has a sub-second part.</exception>
        public static void HasNoMillisecond(this TimeSpan? value, [CallerArgumentExpression(nameof(value))] string paramName = null)
        {
            if (value.HasValue)
            {
                HasNoMillisecond(value.Value, paramName);
            }
        }

        #endregion

        #region Geography

        /// <summary>
        /// Checks that a latitude in decimal degrees lies between -90 and 90, both included.
        /// </summary>
        /// <param name="value">The latitude to check.</param>
        /// <param name="paramName">The name of the checked parameter.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is outside [-90, 90] or is not a number.</exception>
        public static void IsLatitude(double value, [CallerArgumentExpression(nameof(value))] string paramName = null)
        {
            if (!(value >= -90.0 && value <= 90.0))
            {
                throw new ArgumentOutOfRangeException(paramName, value, "The latitude must be between -90 and 90 degrees.");
            }
        }

        /// <summary>
        /// Checks that a longitude in decimal degrees lies between -180 and 180, both included.
        /// </summary>
        /// <param name="value">The longitude to check.</param>
        /// <param name="paramName">The name of the checked parameter.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is outside [-180, 180] or is not a number.</exception>
        public static void IsLongitude(double value, [CallerArgumentExpression(nameof(value))] string paramName = null)
        {
            if (!(value >= -180.0 && value <= 180.0))
            {
                throw new ArgumentOutOfRangeException(paramName, value, "The longitude must be between -180 and 180 degrees.");
            }
        }

        #endregion

        #region Private helpers

        /// <summary>
        /// Builds the message of a failed bound check.
        /// </summary>
        private static string FormatBoundMessage(string relation, object bound)
        {
            return string.Format(CultureInfo.InvariantCulture, "The value must be {0} {1}.", relation, bound);
        }

        /// <summary>
        /// Creates the exception of a failed condition, passing the parameter name to the argument exceptions
        /// (whose constructors do not all take it in the same position).
        /// </summary>
        private static TException CreateException<TException>(string message, string paramName)
            where TException : Exception
        {
            Type type = typeof(TException);
            Exception exception;
            if (type == typeof(ArgumentNullException))
            {
                exception = new ArgumentNullException(paramName, message);
            }
            else if (type == typeof(ArgumentOutOfRangeException))
            {
                exception = new ArgumentOutOfRangeException(paramName, message);
            }
            else if (type == typeof(ArgumentException))
            {
                exception = new ArgumentException(message, paramName);
            }
            else
            {
                string fullMessage = paramName == null
                    ? message
                    : string.Format(CultureInfo.InvariantCulture, "{0} ({1})", message, paramName);
                try
                {
                    exception = (Exception)Activator.CreateInstance(type, fullMessage);
                }
                catch (MissingMethodException)
                {
                    exception = (Exception)Activator.CreateInstance(type);
                }
            }

            return (TException)exception;
        }

        #endregion
    }
}
