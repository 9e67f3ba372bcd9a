namespace FendaVia.Em2s.Data.Sql
{
    /// <summary>
    /// The direction of an ORDER BY item, written by <see cref="SqlCommandBuilder.Write(SortOrder)"/>.
    /// </summary>
    internal enum SortOrder
    {
        /// <summary>
        /// Ascending order (ASC).
        /// </summary>
        Asc,
    }
}
