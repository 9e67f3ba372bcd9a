/*
 * Builds a command that returns, for each requested entity id, the string value of a parent
 * object's 'Name' property. A common table expression joins two selects with UNION: one follows
 * the object's root id to a different object, and the other follows the object's 'ParentReference'
 * property to the object it points at; both then read that object's 'Name' property. The outer
 * select reads the id and string value from the expression, and a WHERE clause keeps only the
 * requested ids. Build writes the WITH part and then the WHERE part into one command builder and
 * disposes the builder afterwards.
 */
using System;
using System.Data;
using System.Data.Common;

namespace FendaVia.Em2s.Data.Sql
{
    internal sealed class SqlSelectParentNameQueryBuilder : IDisposable
    {
        /// <summary>
        /// These are table aliases written into the SQL; the 'Name' and 'ParentReference' values
        /// are also written as quoted property-name literals.
        /// </summary>
        private const string ObjectsParentNamesAlias = "ObjectsParentNames";
        private const string InnerObjectPropertyAlias = "InnerObjectProperty";
        private const string InnerParentPropertyAlias = "InnerParentProperty";
        private const string ParentObjectAlias = "ParentObject";
        private const string NameAlias = "Name";
        private const string ParentReferenceAlias = "ParentReference";

        private readonly SqlObjectRepositoryProviderContext context;
        private readonly SqlObjectTableDescription objectTableDescription;
        private readonly SqlPropertyTableDescription propertyTableDescription;
        /// <summary>
        /// The command builder is owned by this builder; Dispose releases it and sets the field to
        /// null, so a second Dispose does nothing.
        /// </summary>
        private SqlCommandBuilder commandBuilder;

        private SqlSelectParentNameQueryBuilder(SqlObjectRepositoryProviderContext context, DbProviderFactory databaseProviderFactory)
        {
            ValidationHelper.IsNotNull(context, nameof(context));
            ValidationHelper.IsNotNull(databaseProviderFactory, nameof(databaseProviderFactory));

            this.objectTableDescription = SqlObjectTableDescription.Instance;
            this.propertyTableDescription = SqlPropertyTableDescription.Instance;

            this.context = context;
            this.commandBuilder = new SqlCommandBuilder(databaseProviderFactory);
        }

        /// <summary>
        /// Order matters: the WITH clause must come before the WHERE clause, which filters the
        /// expression's rows. The command is built before the using block disposes the command
        /// builder.
        /// </summary>
        public static DbCommand Build(ObjectCriteria query, Guid[] entityIds, DbProviderFactory databaseProviderFactory, SqlObjectRepositoryProviderContext context)
        {
            ValidationHelper.IsNotNull(query, nameof(query));
            ValidationHelper.IsNotNull(databaseProviderFactory, nameof(databaseProviderFactory));
            ValidationHelper.IsNotNull(context, nameof(context));

            using (var builder = new SqlSelectParentNameQueryBuilder(context, databaseProviderFactory))
            {
                // Every table reference in the expression is written with the current user's id
                // from the repository context.
                builder.BuildWithClause(context.RepositoryContext.User.UserId);
                builder.BuildWhereClause(entityIds);
                return builder.commandBuilder.Build();
            }
        }

        public void Dispose()
        {
            if (this.commandBuilder != null)
            {
                this.commandBuilder.Dispose();
                this.commandBuilder = null;
            }
        }

        private void BuildWithClause(string userId)
        {
            // The same value is passed to every scoped table reference, so the whole expression is
            // read for one user.
            SqlColumnValue userIdValue = new SqlColumnValue("userId", DbType.String, userId);

            commandBuilder.WriteKeyword("WITH");

            commandBuilder.WriteTable(ObjectsParentNamesAlias);

            commandBuilder.WriteKeyword("AS");
            commandBuilder.WriteLine();

            commandBuilder.WriteOpenParenthesis();
            commandBuilder.WriteLine();
            commandBuilder.Indent();

            // UNION rather than UNION ALL, so when both selects give the same id and name, only
            // one row is returned.
            this.BuildSelectByParentReference(userIdValue);

            commandBuilder.WriteKeyword("UNION");
            commandBuilder.WriteLine();

            this.BuildSelectByRootId(userIdValue);

            commandBuilder.Unindent();
            commandBuilder.WriteCloseParenthesis();
            commandBuilder.WriteLine();

            // The outer select reads the id and string value columns of the expression, which take
            // their names from its first select.
            commandBuilder.WriteLine("SELECT");
            commandBuilder.Indent();
            commandBuilder.WriteColumn(this.objectTableDescription.IdColumn, ObjectsParentNamesAlias);
            commandBuilder.WriteColumnSeparator();
            commandBuilder.WriteLine();
            commandBuilder.WriteColumn(this.propertyTableDescription.StringValueColumn, ObjectsParentNamesAlias);
            commandBuilder.WriteLine();
            commandBuilder.Unindent();
            commandBuilder.WriteLine("FROM");
            commandBuilder.Indent();

            commandBuilder.WriteTable(ObjectsParentNamesAlias);

            commandBuilder.Unindent();
            commandBuilder.WriteLine();
        }

        /// <summary>
        /// Writes the select that follows the 'ParentReference' property. The object joins its own
        /// property row named 'ParentReference', whose object value is the referenced object's id,
        /// and that object's 'Name' property row gives the string value. An object without such a
        /// property gives no row here.
        /// </summary>
        private void BuildSelectByRootId(SqlColumnValue userIdValue)
        {
            commandBuilder.WriteLine("SELECT");
            commandBuilder.Indent();
            commandBuilder.WriteColumn(objectTableDescription.IdColumn, objectTableDescription.Name);
            commandBuilder.WriteColumnSeparator();
            commandBuilder.WriteLine();
            commandBuilder.WriteColumn(propertyTableDescription.StringValueColumn, InnerParentPropertyAlias);
            commandBuilder.WriteLine();
            commandBuilder.Unindent();
            commandBuilder.WriteLine("FROM");
            commandBuilder.Indent();
            commandBuilder.WriteScopedUserObjectTable(userIdValue);
            commandBuilder.WriteLine();
            commandBuilder.Unindent();
            commandBuilder.WriteLine("JOIN");

            commandBuilder.WriteScopedUserObjectPropertyTable(userIdValue, alias: InnerObjectPropertyAlias);
            commandBuilder.WriteLine();

            commandBuilder.Unindent();
            commandBuilder.WriteOperator("ON");
            commandBuilder.WriteColumn(objectTableDescription.IdColumn, objectTableDescription.Name);
            commandBuilder.WriteOperator("=");
            commandBuilder.WriteColumn(propertyTableDescription.ObjectIdColumn, InnerObjectPropertyAlias);
            commandBuilder.WriteOperator("AND");
            commandBuilder.WriteColumn(propertyTableDescription.NameColumn, InnerObjectPropertyAlias);
            commandBuilder.WriteOperator("=");
            commandBuilder.WriteSpace();
            // The property name is written as a string literal, not as a parameter.
            commandBuilder.Write("'");
            commandBuilder.Write(ParentReferenceAlias);
            commandBuilder.Write("'");
            commandBuilder.WriteLine();
            commandBuilder.Unindent();
            commandBuilder.WriteLine("JOIN");
            commandBuilder.Indent();

            commandBuilder.WriteScopedUserObjectPropertyTable(userIdValue, alias: InnerParentPropertyAlias);
            commandBuilder.WriteLine();

            commandBuilder.Unindent();
            commandBuilder.WriteOperator("ON");
            // Links the reference value to the referenced object's property rows and keeps only
            // the row named 'Name'.
            commandBuilder.WriteColumn(propertyTableDescription.ObjectValueColumn, InnerObjectPropertyAlias);
            commandBuilder.WriteOperator("=");
            commandBuilder.WriteColumn(propertyTableDescription.ObjectIdColumn, InnerParentPropertyAlias);
            commandBuilder.WriteOperator("AND");
            commandBuilder.WriteColumn(propertyTableDescription.NameColumn, InnerParentPropertyAlias);
            commandBuilder.WriteOperator("=");
            commandBuilder.WriteSpace();
            commandBuilder.Write("'");
            commandBuilder.Write(NameAlias);
            commandBuilder.Write("'");
            commandBuilder.WriteLine();
        }

        /// <summary>
        /// Writes the select that follows the root id: each object is joined to the object whose id
        /// equals its root id, and that object's 'Name' property row gives the string value.
        /// </summary>
        private void BuildSelectByParentReference(SqlColumnValue userIdValue)
        {
            commandBuilder.WriteLine("SELECT");
            commandBuilder.Indent();
            commandBuilder.WriteColumn(objectTableDescription.IdColumn, objectTableDescription.Name);
            commandBuilder.WriteColumnSeparator();
            commandBuilder.WriteLine();
            commandBuilder.WriteColumn(propertyTableDescription.StringValueColumn, InnerParentPropertyAlias);
            commandBuilder.WriteLine();
            commandBuilder.Unindent();
            commandBuilder.WriteLine("FROM");
            commandBuilder.Indent();
            commandBuilder.WriteScopedUserObjectTable(userIdValue);
            commandBuilder.WriteLine();

            commandBuilder.Unindent();
            commandBuilder.WriteLine("JOIN");
            commandBuilder.Indent();
            commandBuilder.WriteScopedUserObjectTable(userIdValue, ParentObjectAlias);
            commandBuilder.WriteLine();

            commandBuilder.Unindent();
            commandBuilder.WriteOperator("ON");
            commandBuilder.WriteColumn(objectTableDescription.IdColumn, ParentObjectAlias);
            commandBuilder.WriteOperator("=");
            commandBuilder.WriteColumn(objectTableDescription.RootIdColumn, objectTableDescription.Name);
            // Objects whose root id equals their own id are left out, so no object reports itself
            // as its own parent.
            commandBuilder.WriteOperator("AND");
            commandBuilder.WriteColumn(objectTableDescription.RootIdColumn, objectTableDescription.Name);
            commandBuilder.WriteOperator("<>");
            commandBuilder.WriteColumn(objectTableDescription.IdColumn, objectTableDescription.Name);
            commandBuilder.WriteLine();
            commandBuilder.Unindent();
            commandBuilder.WriteLine("JOIN");
            commandBuilder.Indent();

            commandBuilder.WriteScopedUserObjectPropertyTable(userIdValue, alias: InnerParentPropertyAlias);
            commandBuilder.WriteLine();

            commandBuilder.Unindent();
            commandBuilder.WriteOperator("ON");
            commandBuilder.WriteColumn(objectTableDescription.IdColumn, ParentObjectAlias);
            commandBuilder.WriteOperator("=");
            commandBuilder.WriteColumn(propertyTableDescription.ObjectIdColumn, InnerParentPropertyAlias);
            commandBuilder.WriteOperator("AND");
            commandBuilder.WriteColumn(propertyTableDescription.NameColumn, InnerParentPropertyAlias);
            commandBuilder.WriteOperator("=");
            commandBuilder.WriteSpace();
            commandBuilder.Write("'");
            commandBuilder.Write(NameAlias);
            commandBuilder.Write("'");
            commandBuilder.WriteLine();
        }

        /// <summary>
        /// A single id is passed as a typed Guid parameter; several ids are written inline as
        /// quoted invariant-culture strings. For ids a, b and c, the clause compares the id column
        /// with IN ('a', 'b', 'c').
        /// </summary>
        private void BuildWhereClause(Guid[] entityIds)
        {
            commandBuilder.WriteKeyword("WHERE");
            commandBuilder.WriteLine();
            commandBuilder.Indent();

            commandBuilder.WriteColumn(SqlObjectTableDescription.Instance.IdColumn, ObjectsParentNamesAlias);
            // Only a count of exactly one takes the parameter branch; any other count uses the IN
            // list.
            if (entityIds.Length == 1)
            {
                commandBuilder.WriteOperator("=");
                commandBuilder.WriteParameter("id", DbType.Guid, entityIds[0]);
            }
            else
            {                
                commandBuilder.WriteOperator("IN");
                commandBuilder.WriteOpenParenthesis();
                // The separator is written before every id except the first, so three ids give two
                // separators.
                for (var i = 0; i < entityIds.Length; i++)
                {
                    if (i > 0)
                    {
                        commandBuilder.WriteColumnSeparator();
                    }
                    commandBuilder.Write("'");
                    commandBuilder.Write(Convert.ToString(entityIds[i], System.Globalization.CultureInfo.InvariantCulture));
                    commandBuilder.Write("'");
                }
                commandBuilder.WriteCloseParenthesis();
            }            
            commandBuilder.WriteLine();
        }
    }
}
