/*
 * Stored property value that can join a collection at an optional index, with nullable version,
 * conflict and auto-config markers. It accepts a typed visitor and yields a hash as bytes.
 */
namespace FendaVia.Em2s.Data.Sql
{
    internal interface ISqlPropertyValue
    {
        SqlPropertyCollectionValue Collection { get; }
        int? Index { get; }
        int? Version { get; set; }
        bool? Conflicted { get; set; }
        bool? FromAutoConfig { get; set; }

        void AttachToCollection(SqlPropertyCollectionValue collection, int? index = null);
        TResult Accept<TResult>(ISqlPropertyValueVisitor<TResult> visitor);
        byte[] GetHash();
    }
}
