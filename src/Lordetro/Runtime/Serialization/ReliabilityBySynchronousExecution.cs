namespace Lordetro.Runtime.Serialization
{
    /// <summary>
    /// Justifications for code-analysis suppressions about reliability.
    /// </summary>
    internal static class ReliabilityBySynchronousExecution
    {
        /// <summary>
        /// Justifies a lock that code analysis flags: the locked object is private to its class
        /// and the code under the lock runs synchronously, so no other code can take the lock or
        /// hold it across an await.
        /// </summary>
        public const string ReliabilityNotice =
            "The locked object is private to its class and the code under the lock runs synchronously, so no other code can take the lock or hold it across an await.";
    }
}
