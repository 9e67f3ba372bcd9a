/*
 * Builds a recursive query that takes each object referenced from objects under roots matching the
 * criteria. For each one, it lists the referenced object and the chain of objects that own it
 * through inner-object properties, along with each object's Name property. BuildWithClause writes
 * the whole statement: the common table expression InnerObjectReferencedPath, then the outer
 * SELECT, GROUP BY and ORDER BY. The CTE's anchor comes from BuildStartingSelectClause and its
 * FROM and WHERE helpers, and its recursive member comes from BuildRecursiveSelectClause. Every
 * clause is appended in text order to one SqlCommandBuilder, so the helpers must run in the
 * sequence shown. Each Indent in these methods is paired with an Unindent.
 */
using System;
using System.Data;
using System.Data.Common;

using FendaVia.Em2s;
using FendaVia.Em2s.Data;

namespace FendaVia.Em2s.Data.Sql
{
    internal sealed class SqlSelectOwnerPathQueryBuilder : IDisposable
    {
        /// <summary>
        /// Name of the recursive common table expression. Each of its rows holds a referenced
        /// entity id, the id of one object on that entity's owner path, and that object's Level.
        /// </summary>
        private const string InnerObjectReferencedPathAlias = "InnerObjectReferencedPath";
        /// <summary>
        /// Used twice: as an alias of the object table in the anchor, and of the property table in
        /// the recursive member. The two members are separate query scopes, so the reuse does not
        /// clash.
        /// </summary>
        private const string InnerObjectAlias = "InnerObject";
        private const string InnerObjectNameAlias = "InnerObjectName";
        /// <summary>
        /// Alias of the object table copy that the anchor joins to require the referenced object to
        /// exist in the user's scoped table.
        /// </summary>
        private const string ObjectReferencedAlias = "ObjectReferenced";
        private const string ObjectReferencedNameAlias = "ObjectReferencedName";
        private const string EntityReferenceIdAlias = "EntityReferenceId";
        /// <summary>
        /// Also written between quotes as the property name to look up. The outer query therefore
        /// matches properties named 'Name' and returns their value under the column Name.
        /// </summary>
        private const string NameAlias = "Name";
        /// <summary>
        /// Depth along the owner path: 1 for the referenced object itself, plus one for each
        /// ownership step.
        /// </summary>
        private const string LevelAlias = "Level";

        private readonly SqlObjectRepositoryProviderContext context;
        private readonly SqlObjectTableDescription objectTableDescription;
        private readonly SqlPropertyTableDescription propertyTableDescription;

        /// <summary>
        /// Set to null by Dispose, which makes repeated Dispose calls do nothing.
        /// </summary>
        private SqlCommandBuilder commandBuilder;

        private SqlSelectOwnerPathQueryBuilder(SqlObjectRepositoryProviderContext context, DbProviderFactory databaseProviderFactory)
        {
            ValidationHelper.IsNotNull(context, nameof(context));
            ValidationHelper.IsNotNull(databaseProviderFactory, nameof(databaseProviderFactory));

            this.objectTableDescription = SqlObjectTableDescription.Instance;
            this.propertyTableDescription = SqlPropertyTableDescription.Instance;
            this.context = context;
            this.commandBuilder = new SqlCommandBuilder(databaseProviderFactory);
        }

        public static DbCommand Build(ObjectCriteria query, DbProviderFactory databaseProviderFactory, SqlObjectRepositoryProviderContext context)
        {
            ValidationHelper.IsNotNull(query, nameof(query));
            ValidationHelper.IsNotNull(databaseProviderFactory, nameof(databaseProviderFactory));
            ValidationHelper.IsNotNull(context, nameof(context));

            using (var builder = new SqlSelectOwnerPathQueryBuilder(context, databaseProviderFactory))
            {
                builder.BuildWithClause(query, context.RepositoryContext);
                // The command is built inside the using block, before Dispose releases the
                // builder.
                return builder.commandBuilder.Build();
            }
        }

        public void Dispose()
        {
            if (null != this.commandBuilder)
            {
                this.commandBuilder.Dispose();
                this.commandBuilder = null;
            }
        }

        /// <summary>
        /// The anchor and recursive selects are joined by UNION ALL inside the CTE's parentheses,
        /// and the outer query then attaches a name to each path row.
        /// </summary>
        private void BuildWithClause(ObjectCriteria query, ObjectRepositoryContext context)
        {
            var userIdColumnValue = new SqlColumnValue("userId", DbType.String, context.User.UserId);

            this.commandBuilder.WriteKeyword("WITH");
            this.commandBuilder.WriteTable(SqlSelectOwnerPathQueryBuilder.InnerObjectReferencedPathAlias);
            this.commandBuilder.WriteKeyword("AS");
            this.commandBuilder.WriteLine();
            this.commandBuilder.WriteOpenParenthesis();
            this.commandBuilder.WriteLine();
            this.commandBuilder.Indent();

            BuildStartingSelectClause(query, context);

            this.commandBuilder.Unindent();
            this.commandBuilder.WriteKeyword("UNION");
            this.commandBuilder.WriteKeyword("ALL");
            this.commandBuilder.WriteLine();
            this.commandBuilder.Indent();

            BuildRecursiveSelectClause(query, context);

            this.commandBuilder.Unindent();
            this.commandBuilder.WriteCloseParenthesis();
            this.commandBuilder.WriteLine();

            this.commandBuilder.WriteLine("SELECT");
            this.commandBuilder.Indent();

            // Example: referenced object C is owned by B through an inner-object property, and B
            // is owned by A. The CTE yields (C, C, 1), (C, B, 2) and (C, A, 3), and the outer
            // query returns C three times with the names of C, B and A in that order.
            this.commandBuilder.WriteColumn(SqlSelectOwnerPathQueryBuilder.EntityReferenceIdAlias, SqlSelectOwnerPathQueryBuilder.InnerObjectReferencedPathAlias);
            this.commandBuilder.WriteColumnSeparator();
            this.commandBuilder.WriteLine();

            // An object with no Name property still keeps its row through the LEFT OUTER JOIN, and
            // COALESCE turns the missing value into an empty string.
            this.commandBuilder.WriteOperator("COALESCE");
            this.commandBuilder.WriteOpenParenthesis();
            this.commandBuilder.WriteColumn(this.propertyTableDescription.StringValueColumn, SqlSelectOwnerPathQueryBuilder.InnerObjectNameAlias);
            this.commandBuilder.WriteColumnSeparator();
            this.commandBuilder.Write("''");
            this.commandBuilder.WriteCloseParenthesis();
            this.commandBuilder.WriteKeyword("AS");
            this.commandBuilder.WriteColumn(SqlSelectOwnerPathQueryBuilder.NameAlias);
            this.commandBuilder.WriteLine();

            this.commandBuilder.Unindent();

            this.commandBuilder.WriteLine("FROM");
            this.commandBuilder.Indent();
            this.commandBuilder.Indent();
            this.commandBuilder.WriteTable(SqlSelectOwnerPathQueryBuilder.InnerObjectReferencedPathAlias);
            this.commandBuilder.Unindent();
            this.commandBuilder.WriteLine();
            this.commandBuilder.WriteKeyword("LEFT OUTER");
            this.commandBuilder.WriteKeyword("JOIN");
            this.commandBuilder.Indent();
            this.commandBuilder.WriteLine();
            // The userId value built at the start of this method scopes the property table used
            // for the name lookup.
            this.commandBuilder.WriteScopedUserObjectPropertyTable(userIdColumnValue, SqlSelectOwnerPathQueryBuilder.InnerObjectNameAlias);
            this.commandBuilder.WriteLine();
            this.commandBuilder.Unindent();
            this.commandBuilder.WriteSpace();

            this.commandBuilder.WriteKeyword("ON");
            this.commandBuilder.WriteOpenParenthesis();
            this.commandBuilder.WriteColumn(this.objectTableDescription.IdColumn, SqlSelectOwnerPathQueryBuilder.InnerObjectReferencedPathAlias);
            this.commandBuilder.WriteOperator("=");
            this.commandBuilder.WriteColumn(this.propertyTableDescription.ObjectIdColumn, SqlSelectOwnerPathQueryBuilder.InnerObjectNameAlias);
            this.commandBuilder.WriteOperator("AND");
            this.commandBuilder.WriteColumn(this.propertyTableDescription.NameColumn, SqlSelectOwnerPathQueryBuilder.InnerObjectNameAlias);
            this.commandBuilder.WriteOperator("=");
            this.commandBuilder.Write("'");
            this.commandBuilder.Write(SqlSelectOwnerPathQueryBuilder.NameAlias);
            this.commandBuilder.Write("'");
            this.commandBuilder.WriteCloseParenthesis();
            this.commandBuilder.WriteLine();
            this.commandBuilder.Unindent();

            // Grouping on entity, object id, name and level collapses identical path rows, such as
            // those produced when the same entity is referenced from more than one property.
            this.commandBuilder.WriteLine("GROUP BY");
            this.commandBuilder.Indent();

            this.commandBuilder.WriteColumn(SqlSelectOwnerPathQueryBuilder.EntityReferenceIdAlias, SqlSelectOwnerPathQueryBuilder.InnerObjectReferencedPathAlias);
            this.commandBuilder.WriteColumnSeparator();
            this.commandBuilder.WriteLine();
            this.commandBuilder.WriteColumn(this.objectTableDescription.IdColumn, SqlSelectOwnerPathQueryBuilder.InnerObjectReferencedPathAlias);
            this.commandBuilder.WriteColumnSeparator();
            this.commandBuilder.WriteLine();
            this.commandBuilder.WriteColumn(this.propertyTableDescription.StringValueColumn, SqlSelectOwnerPathQueryBuilder.InnerObjectNameAlias);
            this.commandBuilder.WriteColumnSeparator();
            this.commandBuilder.WriteLine();
            this.commandBuilder.WriteColumn(SqlSelectOwnerPathQueryBuilder.LevelAlias, SqlSelectOwnerPathQueryBuilder.InnerObjectReferencedPathAlias);
            this.commandBuilder.WriteLine();
            this.commandBuilder.Unindent();

            // Rows are ordered by entity and then by ascending Level, so each entity's path runs
            // from the referenced object outward to its outermost owner.
            this.commandBuilder.WriteLine("ORDER BY");
            this.commandBuilder.Indent();
            this.commandBuilder.WriteColumn(SqlSelectOwnerPathQueryBuilder.EntityReferenceIdAlias, SqlSelectOwnerPathQueryBuilder.InnerObjectReferencedPathAlias);
            this.commandBuilder.WriteColumnSeparator();
            this.commandBuilder.WriteLine();
            this.commandBuilder.WriteColumn(SqlSelectOwnerPathQueryBuilder.LevelAlias, SqlSelectOwnerPathQueryBuilder.InnerObjectReferencedPathAlias);
            this.commandBuilder.Write(SortOrder.Asc);
            this.commandBuilder.WriteLine();
            this.commandBuilder.Unindent();
        }

        /// <summary>
        /// Anchor member: each row pairs a referenced entity id with the referenced object's id and
        /// starts Level at 1.
        /// </summary>
        private void BuildStartingSelectClause(ObjectCriteria query, ObjectRepositoryContext context)
        {
            this.commandBuilder.WriteLine("SELECT");
            this.commandBuilder.Indent();
            // EntityReferenceId is the property's ObjectValue. ObjectReferenced is joined on
            // ObjectValue equal to its Id, so the second column written here holds the same id as
            // the first in every anchor row.
            this.commandBuilder.WriteColumn(this.propertyTableDescription.ObjectValueColumn, this.propertyTableDescription.Name, SqlSelectOwnerPathQueryBuilder.EntityReferenceIdAlias);
            this.commandBuilder.WriteColumnSeparator();
            this.commandBuilder.WriteLine();
            this.commandBuilder.WriteColumn(this.propertyTableDescription.IdColumn, SqlSelectOwnerPathQueryBuilder.ObjectReferencedAlias);
            this.commandBuilder.WriteColumnSeparator();
            this.commandBuilder.WriteLine();
            this.commandBuilder.Write(1);
            this.commandBuilder.WriteKeyword("AS");
            this.commandBuilder.WriteColumn(SqlSelectOwnerPathQueryBuilder.LevelAlias);
            this.commandBuilder.WriteLine();
            this.commandBuilder.Unindent();

            BuildStartingSelectFromClause(query, context);
            BuildStartingSelectWhereClause(query);
        }

        /// <summary>
        /// Recursive member: for a path row's object id, it finds the property that holds that
        /// object as an inner-object value and steps to the object owning that property, adding one
        /// to Level. Recursion stops for a row when no such property exists.
        /// </summary>
        private void BuildRecursiveSelectClause(ObjectCriteria query, ObjectRepositoryContext context)
        {
            var userIdColumnValue = new SqlColumnValue("userId", DbType.String, context.User.UserId);

            this.commandBuilder.WriteLine("SELECT");
            this.commandBuilder.Indent();
            this.commandBuilder.WriteColumn(SqlSelectOwnerPathQueryBuilder.EntityReferenceIdAlias, SqlSelectOwnerPathQueryBuilder.InnerObjectReferencedPathAlias);
            this.commandBuilder.WriteColumnSeparator();
            this.commandBuilder.WriteLine();
            // The owning object's id comes from the property's ObjectId and is aliased with the
            // object table's Id column name, the column the outer query reads from the CTE.
            this.commandBuilder.WriteColumn(this.propertyTableDescription.ObjectIdColumn, SqlSelectOwnerPathQueryBuilder.InnerObjectAlias, this.objectTableDescription.IdColumn);
            this.commandBuilder.WriteColumnSeparator();
            this.commandBuilder.WriteLine();
            this.commandBuilder.WriteColumn(SqlSelectOwnerPathQueryBuilder.LevelAlias);
            this.commandBuilder.WriteOperator("+");
            this.commandBuilder.Write(1);
            this.commandBuilder.WriteKeyword("AS");
            this.commandBuilder.WriteColumn(SqlSelectOwnerPathQueryBuilder.LevelAlias);
            this.commandBuilder.WriteLine();
            this.commandBuilder.Unindent();

            this.commandBuilder.WriteLine("FROM");
            this.commandBuilder.Indent();
            this.commandBuilder.Indent();
            this.commandBuilder.WriteTable(SqlSelectOwnerPathQueryBuilder.InnerObjectReferencedPathAlias);
            this.commandBuilder.WriteLine();
            this.commandBuilder.Unindent();
            this.commandBuilder.WriteKeyword("INNER");
            this.commandBuilder.WriteKeyword("JOIN");
            this.commandBuilder.Indent();
            this.commandBuilder.WriteLine();
            this.commandBuilder.WriteScopedUserObjectPropertyTable(userIdColumnValue, SqlSelectOwnerPathQueryBuilder.InnerObjectAlias);
            this.commandBuilder.WriteLine();
            this.commandBuilder.Unindent();
            this.commandBuilder.WriteSpace();

            // IsInnerObject = 1 limits each step to ownership links, whereas the anchor takes only
            // plain references with IsInnerObject = 0.
            this.commandBuilder.WriteKeyword("ON");
            this.commandBuilder.WriteOpenParenthesis();
            this.commandBuilder.WriteColumn(this.objectTableDescription.IdColumn, SqlSelectOwnerPathQueryBuilder.InnerObjectReferencedPathAlias);
            this.commandBuilder.WriteOperator("=");
            this.commandBuilder.WriteColumn(this.propertyTableDescription.ObjectValueColumn, SqlSelectOwnerPathQueryBuilder.InnerObjectAlias);
            this.commandBuilder.WriteOperator("AND");
            this.commandBuilder.WriteColumn(this.propertyTableDescription.IsInnerObjectColumn, SqlSelectOwnerPathQueryBuilder.InnerObjectAlias);
            this.commandBuilder.WriteOperator("=");
            this.commandBuilder.Write(1);
            this.commandBuilder.WriteCloseParenthesis();
            this.commandBuilder.WriteLine();
            this.commandBuilder.Unindent();
        }

        /// <summary>
        /// Joins, in order: the scoped object table as the root; InnerObject for objects whose
        /// RootId is that root; the unaliased property table for InnerObject's object references;
        /// and ObjectReferenced for the referenced object itself.
        /// </summary>
        private void BuildStartingSelectFromClause(ObjectCriteria query, ObjectRepositoryContext context)
        {
            var userIdColumnValue = new SqlColumnValue("userId", DbType.String, context.User.UserId);
            
            this.commandBuilder.WriteLine("FROM");
            this.commandBuilder.Indent();
            this.commandBuilder.Indent();
            // Each scoped table is written with the userId value created above. The unaliased
            // copies are later qualified by their table description names.
            this.commandBuilder.WriteScopedUserObjectTable(userIdColumnValue, null);
            this.commandBuilder.WriteLine();
            this.commandBuilder.Unindent();

            this.commandBuilder.WriteKeyword("INNER");
            this.commandBuilder.WriteKeyword("JOIN");
            this.commandBuilder.Indent();
            this.commandBuilder.WriteLine();
            this.commandBuilder.WriteScopedUserObjectTable(userIdColumnValue, SqlSelectOwnerPathQueryBuilder.InnerObjectAlias);
            this.commandBuilder.WriteLine();
            this.commandBuilder.Unindent();
            this.commandBuilder.WriteSpace();

            this.commandBuilder.WriteKeyword("ON");
            this.commandBuilder.WriteOpenParenthesis();
            this.commandBuilder.WriteColumn(this.objectTableDescription.IdColumn, this.objectTableDescription.Name);
            this.commandBuilder.WriteOperator("=");
            this.commandBuilder.WriteColumn(this.objectTableDescription.RootIdColumn, SqlSelectOwnerPathQueryBuilder.InnerObjectAlias);
            this.commandBuilder.WriteCloseParenthesis();
            this.commandBuilder.WriteLine();

            this.commandBuilder.WriteKeyword("INNER");
            this.commandBuilder.WriteKeyword("JOIN");
            this.commandBuilder.WriteLine();
            this.commandBuilder.Indent();
            this.commandBuilder.WriteScopedUserObjectPropertyTable(userIdColumnValue, null);
            this.commandBuilder.WriteLine();
            this.commandBuilder.Unindent();
            this.commandBuilder.WriteSpace();

            this.commandBuilder.WriteKeyword("ON");
            this.commandBuilder.WriteOpenParenthesis();
            this.commandBuilder.WriteColumn(this.objectTableDescription.IdColumn, SqlSelectOwnerPathQueryBuilder.InnerObjectAlias);
            this.commandBuilder.WriteOperator("=");
            this.commandBuilder.WriteColumn(this.propertyTableDescription.ObjectIdColumn, this.propertyTableDescription.Name);
            this.commandBuilder.WriteOperator("AND");
            this.commandBuilder.WriteColumn(this.propertyTableDescription.ObjectValueColumn, this.propertyTableDescription.Name);
            // IS NOT NULL drops properties without an object value, and = 0 excludes inner-object
            // properties, which the recursive member follows instead.
            this.commandBuilder.WriteOperator("IS NOT NULL");
            this.commandBuilder.WriteOperator("AND");
            this.commandBuilder.WriteColumn(this.propertyTableDescription.IsInnerObjectColumn, this.propertyTableDescription.Name);
            this.commandBuilder.WriteOperator("=");
            this.commandBuilder.Write(0);
            this.commandBuilder.WriteCloseParenthesis();
            this.commandBuilder.WriteLine();

            this.commandBuilder.WriteKeyword("INNER");
            this.commandBuilder.WriteLine("JOIN");
            this.commandBuilder.Indent();
            this.commandBuilder.WriteScopedUserObjectTable(userIdColumnValue, SqlSelectOwnerPathQueryBuilder.ObjectReferencedAlias);
            this.commandBuilder.WriteLine();
            this.commandBuilder.Unindent();
            this.commandBuilder.WriteSpace();

            // Because this is an INNER JOIN, a reference to an object missing from the user's
            // scoped object table produces no anchor row.
            this.commandBuilder.WriteKeyword("ON");
            this.commandBuilder.WriteOpenParenthesis();
            this.commandBuilder.WriteColumn(this.propertyTableDescription.ObjectValueColumn, this.propertyTableDescription.Name);
            this.commandBuilder.WriteOperator("=");
            this.commandBuilder.WriteColumn(this.objectTableDescription.IdColumn, SqlSelectOwnerPathQueryBuilder.ObjectReferencedAlias);
            this.commandBuilder.WriteCloseParenthesis();
            this.commandBuilder.WriteLine();

            this.commandBuilder.Unindent();
        }

        /// <summary>
        /// Applies the context's object filter to the root object table and its property filter to
        /// the property table, then appends the criteria conditions. Only the anchor is filtered
        /// this way; the recursive steps and the name lookup are limited only by the user scope of
        /// their tables.
        /// </summary>
        private void BuildStartingSelectWhereClause(ObjectCriteria criteria)
        {
            this.commandBuilder.WriteLine("WHERE");
            this.commandBuilder.Indent();
            // These spaces only align the first condition in the generated text.
            this.commandBuilder.Write("    ");

            this.context.CommandBuilder.FilterObjects(this.objectTableDescription.Name, this.commandBuilder);
            this.commandBuilder.WriteLine();
            this.commandBuilder.WriteOperator("AND");
            this.commandBuilder.WriteSpace();

            this.context.CommandBuilder.FilterProperties(this.propertyTableDescription.Name, this.commandBuilder);
            this.commandBuilder.WriteLine();
            SqlQueryBuilderHelper.BuildCriteria(this.context, this.commandBuilder, criteria);

            this.commandBuilder.Unindent();
        }
    }
}
