/*
 * Typed visitor over the SQL property value kinds, with nine Visit overloads: binary, collection,
 * date-time, decimal, entity reference, geometry, guid, inner object and string. Each overload
 * returns TResult.
 */
namespace FendaVia.Em2s.Data.Sql
{
    internal interface ISqlPropertyValueVisitor<TResult>
    {
        TResult Visit(SqlPropertyBinaryValue value);
        TResult Visit(SqlPropertyCollectionValue collection);
        TResult Visit(SqlPropertyDateTimeValue value);
        TResult Visit(SqlPropertyDecimalValue value);
        TResult Visit(SqlPropertyEntityReferenceValue value);
        TResult Visit(SqlPropertyGeometryValue value);
        TResult Visit(SqlPropertyGuidValue value);
        TResult Visit(SqlPropertyInnerObjectValue innerObject);
        TResult Visit(SqlPropertyStringValue value);
    }
}
