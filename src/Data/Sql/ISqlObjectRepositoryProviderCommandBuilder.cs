/*
 * Produces the SQL parts an object repository provider needs. The filter methods add conditions
 * for one table to a shared command builder, one for object rows and one for property rows. The
 * build methods create persistence commands that insert, update or delete object rows and property
 * rows. Property commands take the row and its ISqlPropertyValue, and update commands take both
 * the old and the new form.
 */
namespace FendaVia.Em2s.Data.Sql
{
    internal interface ISqlObjectRepositoryProviderCommandBuilder
    {
        void FilterObjects(string tableName, SqlCommandBuilder commandBuilder);
        void FilterProperties(string tableName, SqlCommandBuilder commandBuilder);
        ISqlObjectRepositoryPersistanceCommand BuildInsertObjectCommand(SqlObjectRow @object);
        ISqlObjectRepositoryPersistanceCommand BuildInsertPropertyCommand(SqlPropertyRow property, ISqlPropertyValue value);
        ISqlObjectRepositoryPersistanceCommand BuildUpdateObjectCommand(SqlObjectRow oldObject, SqlObjectRow newObject);
        ISqlObjectRepositoryPersistanceCommand BuildUpdatePropertyCommand(SqlPropertyRow property, ISqlPropertyValue oldValue, ISqlPropertyValue newValue);
        ISqlObjectRepositoryPersistanceCommand BuildDeleteObjectCommand(SqlObjectRow @object);
        ISqlObjectRepositoryPersistanceCommand BuildDeletePropertyCommand(SqlPropertyRow property, ISqlPropertyValue value);
    }
}
