using System;
using System.Collections.Generic;
using System.Globalization;

namespace System.Diagnostics.Contracts
{
    /// <summary>
    /// Stand-in for the <see cref="Contract"/> methods used by this project, which check their conditions at run time
    /// without the Code Contracts rewriter. Files use it through <c>using Contract = System.Diagnostics.Contracts.ContractReboot;</c>.
    /// </summary>
    /// <remarks>
    /// Without the rewriter, <see cref="Contract.Requires{TException}(bool)"/> ends the process and
    /// <see cref="Contract.Requires(bool)"/> is compiled away; here every check is always evaluated and a failure
    /// throws an exception the caller can catch.
    /// </remarks>
    public static class ContractReboot
    {
        /// <summary>
        /// Checks a precondition, and throws <typeparamref name="TException"/> (created with its parameterless
        /// constructor) when it does not hold.
        /// </summary>
        /// <typeparam name="TException">The type of the exception to throw.</typeparam>
        /// <param name="condition">The condition that must be <see langword="true"/>.</param>
        public static void Requires<TException>(bool condition)
            where TException : Exception
        {
            if (!condition)
            {
                throw CreateException<TException>(null);
            }
        }

        /// <summary>
        /// Checks a precondition, and throws <typeparamref name="TException"/> carrying <paramref name="userMessage"/>
        /// when it does not hold (created with its parameterless constructor when the message is <see langword="null"/>).
        /// </summary>
        /// <typeparam name="TException">The type of the exception to throw.</typeparam>
        /// <param name="condition">The condition that must be <see langword="true"/>.</param>
        /// <param name="userMessage">The message of the exception, or <see langword="null"/>.</param>
        public static void Requires<TException>(bool condition, string userMessage)
            where TException : Exception
        {
            if (!condition)
            {
                throw CreateException<TException>(userMessage);
            }
        }

        /// <summary>
        /// Checks a precondition, and throws an <see cref="ArgumentException"/> when it does not hold.
        /// </summary>
        /// <param name="condition">The condition that must be <see langword="true"/>.</param>
        /// <exception cref="ArgumentException"><paramref name="condition"/> is <see langword="false"/>.</exception>
        public static void Requires(bool condition)
        {
            Requires(condition, null);
        }

        /// <summary>
        /// Checks a precondition, and throws an <see cref="ArgumentException"/> when it does not hold.
        /// </summary>
        /// <param name="condition">The condition that must be <see langword="true"/>.</param>
        /// <param name="userMessage">The message of the exception, or <see langword="null"/> for a default one.</param>
        /// <exception cref="ArgumentException"><paramref name="condition"/> is <see langword="false"/>.</exception>
        public static void Requires(bool condition, string userMessage)
        {
            if (!condition)
            {
                throw new ArgumentException(userMessage ?? "Precondition failed.");
            }
        }

        /// <summary>
        /// Checks a condition that the code itself guarantees, and throws an <see cref="InvalidOperationException"/>
        /// when it does not hold.
        /// </summary>
        /// <param name="condition">The condition that must be <see langword="true"/>.</param>
        /// <exception cref="InvalidOperationException"><paramref name="condition"/> is <see langword="false"/>.</exception>
        public static void Assert(bool condition)
        {
            Assert(condition, null);
        }

        /// <summary>
        /// Checks a condition that the code itself guarantees, and throws an <see cref="InvalidOperationException"/>
        /// when it does not hold.
        /// </summary>
        /// <param name="condition">The condition that must be <see langword="true"/>.</param>
        /// <param name="userMessage">The message of the exception, or <see langword="null"/> for a default one.</param>
        /// <exception cref="InvalidOperationException"><paramref name="condition"/> is <see langword="false"/>.</exception>
        public static void Assert(bool condition, string userMessage)
        {
            if (!condition)
            {
                throw new InvalidOperationException(userMessage ?? "Assertion failed.");
            }
        }

        /// <summary>
        /// Tells whether every item of a collection satisfies a predicate (<see langword="true"/> for an empty collection).
        /// </summary>
        /// <typeparam name="T">The type of the items.</typeparam>
        /// <param name="collection">The collection to test.</param>
        /// <param name="predicate">The predicate every item must satisfy.</param>
        /// <returns><see langword="true"/> when no item fails <paramref name="predicate"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="collection"/> or <paramref name="predicate"/> is <see langword="null"/>.</exception>
        public static bool ForAll<T>(IEnumerable<T> collection, Predicate<T> predicate)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            if (predicate == null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }

            foreach (T item in collection)
            {
                if (!predicate(item))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Tells whether every integer from <paramref name="fromInclusive"/> to <paramref name="toExclusive"/> (excluded)
        /// satisfies a predicate (<see langword="true"/> for an empty range).
        /// </summary>
        /// <param name="fromInclusive">The first integer tested.</param>
        /// <param name="toExclusive">The integer after the last one tested.</param>
        /// <param name="predicate">The predicate every integer must satisfy.</param>
        /// <returns><see langword="true"/> when no integer of the range fails <paramref name="predicate"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="predicate"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException"><paramref name="fromInclusive"/> is greater than <paramref name="toExclusive"/>.</exception>
        public static bool ForAll(int fromInclusive, int toExclusive, Predicate<int> predicate)
        {
            if (fromInclusive > toExclusive)
            {
                throw new ArgumentException(
                    string.Format(CultureInfo.InvariantCulture, "The range start {0} is greater than its end {1}.", fromInclusive, toExclusive),
                    nameof(fromInclusive));
            }

            if (predicate == null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }

            for (int i = fromInclusive; i < toExclusive; i++)
            {
                if (!predicate(i))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Creates the exception of a failed precondition. The argument exceptions whose single-string constructor takes
        /// a parameter name get the message through their (parameter name, message) constructor instead.
        /// </summary>
        private static TException CreateException<TException>(string userMessage)
            where TException : Exception
        {
            Type type = typeof(TException);
            Exception exception;
            if (userMessage == null)
            {
                exception = (Exception)Activator.CreateInstance(type);
            }
            else if (type == typeof(ArgumentNullException))
            {
                exception = new ArgumentNullException(null, userMessage);
            }
            else if (type == typeof(ArgumentOutOfRangeException))
            {
                exception = new ArgumentOutOfRangeException(null, userMessage);
            }
            else
            {
                try
                {
                    exception = (Exception)Activator.CreateInstance(type, userMessage);
                }
                catch (MissingMethodException)
                {
                    exception = (Exception)Activator.CreateInstance(type);
                }
            }

            return (TException)exception;
        }
    }
}
