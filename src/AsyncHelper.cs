using System;
using System.Threading.Tasks;
using Nito.AsyncEx;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Runs asynchronous code from synchronous code.
    /// </summary>
    public static class AsyncHelper
    {
        /// <summary>
        /// Runs an asynchronous operation and waits for it.
        /// </summary>
        /// <param name="operation">The operation.</param>
        public static void RunSynchronously(Func<Task> operation)
        {
            AsyncContext.Run(operation);
        }

        /// <summary>
        /// Runs an asynchronous operation and waits for its result.
        /// </summary>
        /// <typeparam name="T">The type of the result.</typeparam>
        /// <param name="operation">The operation.</param>
        /// <returns>The result.</returns>
        public static T RunSynchronously<T>(Func<Task<T>> operation)
        {
            return AsyncContext.Run(operation);
        }
    }
}
