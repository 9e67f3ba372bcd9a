/*
 * Builds the command that reads every property row of the objects matched by a criteria, together
 * with details of the objects those properties reference. The FROM clause walks from each root
 * object to the objects under it by root id, then to each of those objects' property rows. It then
 * left-joins the object a property points at and, when asked, that object's Name, Mnemonic and
 * Description properties. The WHERE clause applies the repository context's object and property
 * filters and then the criteria, and rows are ordered by object, property name and index. Build
 * writes SELECT, FROM, WHERE and ORDER BY in that order into one command builder.
 */
using System;
using System.Data;
using System.Data.Common;

namespace FendaVia.Em2s.Data.Sql
{
    internal sealed class SqlSelectPropertyQueryBuilder : IDisposable
    {
        /// <summary>
        /// These are aliases for the extra joined copies of the object and property tables and for
        /// the columns they feed. Each optional reference detail gets its own table alias and its
        /// own column alias.
        /// </summary>
        private const string InnerObjectAlias = "InnerObject";
        private const string ObjectReferencedAlias = "ObjectReferenced";
        private const string ObjectReferencedNameAlias = "ObjectReferencedName";
        private const string ObjectReferencedMnemonicAlias = "ObjectReferencedMnemonic";
        private const string ObjectReferencedDescriptionAlias = "ObjectReferencedDescription";
        private const string ReferencedOwnerIdAlias = "ReferencedOwnerId";
        private const string ReferencedTypeNameAlias = "ReferencedTypeName";
        private const string ReferencedNameAlias = "ReferencedName";
        private const string ReferencedMnemonicAlias = "ReferencedMnemonic";
        private const string ReferencedDescriptionAlias = "ReferencedDescription";

        private readonly SqlObjectRepositoryProviderContext context;
        private readonly SqlObjectTableDescription objectTableDescription;
        private readonly SqlPropertyTableDescription propertyTableDescription;
        /// <summary>
        /// The command builder is owned by this builder; Dispose releases it and clears the field,
        /// so calling Dispose twice does nothing more.
        /// </summary>
        private SqlCommandBuilder commandBuilder;

        private SqlSelectPropertyQueryBuilder(SqlObjectRepositoryProviderContext context, DbProviderFactory databaseProviderFactory)
        {
            ValidationHelper.IsNotNull(context, nameof(context));
            ValidationHelper.IsNotNull(databaseProviderFactory, nameof(databaseProviderFactory));

            this.objectTableDescription = SqlObjectTableDescription.Instance;
            this.propertyTableDescription = SqlPropertyTableDescription.Instance;

            this.context = context;
            this.commandBuilder = new SqlCommandBuilder(databaseProviderFactory);
        }

        /// <summary>
        /// The criteria decides the user scope, the optional reference columns and the extra
        /// conditions; the context supplies the current user and the object and property filters.
        /// </summary>
        public static DbCommand Build(ObjectCriteria query, DbProviderFactory databaseProviderFactory, SqlObjectRepositoryProviderContext context)
        {
            ValidationHelper.IsNotNull(query, nameof(query));
            ValidationHelper.IsNotNull(databaseProviderFactory, nameof(databaseProviderFactory));
            ValidationHelper.IsNotNull(context, nameof(context));

            using (var builder = new SqlSelectPropertyQueryBuilder(context, databaseProviderFactory))
            {
                // When Latest is true, null is passed as the user id to every scoped table and
                // column writer; otherwise the current user's id is passed. A Latest with no value
                // counts as false, so it also uses the current user's id.
                var userId = query.Latest.GetValueOrDefault() ? null : context.RepositoryContext.User.UserId;

                // Clause order is fixed: the SELECT columns name aliases that only the FROM clause
                // defines, and WHERE and ORDER BY must follow them.
                builder.BuildSelectClause(query, userId);
                builder.BuildFromClause(query, userId);
                builder.BuildWhereClause(query);
                builder.BuildOrderByClause();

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

        /// <summary>
        /// The fixed columns come first, and the optional reference columns are added after the
        /// auto-config column, so the fixed columns keep their places whichever flags are set.
        /// </summary>
        private void BuildSelectClause(ObjectCriteria query, string userId)
        {
            commandBuilder.WriteLine("SELECT");
            commandBuilder.Indent();
            commandBuilder.WriteColumn(this.propertyTableDescription.NameColumn, this.propertyTableDescription.Name);
            commandBuilder.WriteColumnSeparator();
            commandBuilder.WriteLine();
            commandBuilder.WriteColumn(this.propertyTableDescription.IndexColumn, this.propertyTableDescription.Name);
            commandBuilder.WriteColumnSeparator();
            commandBuilder.WriteLine();
            commandBuilder.WriteColumn(this.propertyTableDescription.StringValueColumn, this.propertyTableDescription.Name);
            commandBuilder.WriteColumnSeparator();
            commandBuilder.WriteLine();
            commandBuilder.WriteColumn(this.propertyTableDescription.DecimalValueColumn, this.propertyTableDescription.Name);
            commandBuilder.WriteColumnSeparator();
            commandBuilder.WriteLine();
            commandBuilder.WriteColumn(this.propertyTableDescription.DateTimeValueColumn, this.propertyTableDescription.Name);
            commandBuilder.WriteColumnSeparator();
            commandBuilder.WriteLine();
            commandBuilder.WriteColumn(this.propertyTableDescription.GeometryValueColumn, this.propertyTableDescription.Name);
            commandBuilder.WriteColumnSeparator();
            commandBuilder.WriteLine();
            commandBuilder.WriteColumn(this.propertyTableDescription.GuidValueColumn, this.propertyTableDescription.Name);
            commandBuilder.WriteColumnSeparator();
            commandBuilder.WriteLine();
            commandBuilder.WriteColumn(this.propertyTableDescription.BinaryValueColumn, this.propertyTableDescription.Name);
            commandBuilder.WriteColumnSeparator();
            commandBuilder.WriteLine();
            commandBuilder.WriteColumn(this.propertyTableDescription.ObjectValueColumn, this.propertyTableDescription.Name);
            commandBuilder.WriteColumnSeparator();
            commandBuilder.WriteLine();
            commandBuilder.WriteColumn(this.propertyTableDescription.IsInnerObjectColumn, this.propertyTableDescription.Name);
            commandBuilder.WriteColumnSeparator();
            commandBuilder.WriteLine();
            commandBuilder.WriteColumn(this.propertyTableDescription.CollectionValueColumn, this.propertyTableDescription.Name);
            commandBuilder.WriteColumnSeparator();
            commandBuilder.WriteLine();
            commandBuilder.WriteColumn(this.propertyTableDescription.ObjectIdColumn, this.propertyTableDescription.Name);
            commandBuilder.WriteColumnSeparator();
            commandBuilder.WriteLine();
            commandBuilder.WriteColumn(this.propertyTableDescription.CollectionIdColumn, this.propertyTableDescription.Name);
            commandBuilder.WriteColumnSeparator();
            commandBuilder.WriteLine();
            // Both of these columns come from the left-joined referenced object, so they are null
            // for properties that reference no object.
            commandBuilder.WriteColumn(this.objectTableDescription.RootIdColumn, ObjectReferencedAlias, ReferencedOwnerIdAlias);
            commandBuilder.WriteColumnSeparator();
            commandBuilder.WriteLine();
            commandBuilder.WriteColumn(this.objectTableDescription.TypeNameColumn, ObjectReferencedAlias, ReferencedTypeNameAlias);
            commandBuilder.WriteColumnSeparator();
            commandBuilder.WriteLine();
            commandBuilder.WriteColumn(this.propertyTableDescription.StartConfigurationVersionIdColumn, this.propertyTableDescription.Name);
            commandBuilder.WriteColumnSeparator();
            commandBuilder.WriteLine();
            commandBuilder.WriteColumn(this.propertyTableDescription.EndConfigurationVersionIdColumn, this.propertyTableDescription.Name);
            commandBuilder.WriteColumnSeparator();
            commandBuilder.WriteLine();
            // Both user-dependent columns get the same user id as the tables, which is null when
            // the latest version is read.
            commandBuilder.WriteConflictedColumn(userId, this.propertyTableDescription.Name);
            commandBuilder.WriteColumnSeparator();
            commandBuilder.WriteLine();
            commandBuilder.WriteFromAutoConfigColumn(userId, this.propertyTableDescription.Name);

            // Each flag adds one column read through its own join alias; BuildFromClause checks
            // the same flags, so each column and its join are always written together.
            if (query.IncludeEntityReferencesName)
            {
                commandBuilder.WriteColumnSeparator();
                commandBuilder.WriteLine();
                commandBuilder.WriteColumn(this.propertyTableDescription.StringValueColumn, ObjectReferencedNameAlias, ReferencedNameAlias);                
            }

            if (query.IncludeEntityReferencesMnemonic)
            {
                commandBuilder.WriteColumnSeparator();
                commandBuilder.WriteLine();
                commandBuilder.WriteColumn(this.propertyTableDescription.StringValueColumn, ObjectReferencedMnemonicAlias, ReferencedMnemonicAlias);
            }

            if (query.IncludeEntityReferencesDescription)
            {
                commandBuilder.WriteColumnSeparator();
                commandBuilder.WriteLine();
                commandBuilder.WriteColumn(this.propertyTableDescription.StringValueColumn, ObjectReferencedDescriptionAlias, ReferencedDescriptionAlias);                
            }

            commandBuilder.WriteLine();
            commandBuilder.Unindent();
        }

        private void BuildFromClause(ObjectCriteria query, string userId)
        {
            // One user id value is reused for every scoped table in the FROM clause, so all joined
            // tables are read for the same user.
            SqlColumnValue userIdColumn = new SqlColumnValue(SqlUserObjectTableDescription.Instance.UserIdColumn, DbType.String, userId);

            commandBuilder.WriteLine("FROM");
            commandBuilder.Indent();


            // Root object's properties
            commandBuilder.Indent();
            // The root object table is written under the object table's own name, which the later
            // join conditions and filters refer to.
            commandBuilder.WriteScopedUserObjectTable(userIdColumn);
            commandBuilder.WriteLine();
            commandBuilder.Unindent();

            commandBuilder.WriteKeyword("INNER");
            commandBuilder.WriteKeyword("JOIN");
            commandBuilder.Indent();
            commandBuilder.WriteLine();

            // Child objects
            commandBuilder.WriteScopedUserObjectTable(userIdColumn, InnerObjectAlias);

            commandBuilder.WriteLine();
            commandBuilder.Unindent();
            commandBuilder.WriteSpace();
            commandBuilder.WriteKeyword("ON");

            // INNER JOIN ON
            commandBuilder.WriteOpenParenthesis();
            commandBuilder.WriteColumn(this.objectTableDescription.IdColumn, objectTableDescription.Name);
            commandBuilder.WriteOperator("=");
            commandBuilder.WriteColumn(this.objectTableDescription.RootIdColumn, InnerObjectAlias);
            commandBuilder.WriteCloseParenthesis();
            commandBuilder.WriteLine();
            commandBuilder.WriteKeyword("INNER");
            commandBuilder.WriteKeyword("JOIN");
            commandBuilder.WriteLine();

            commandBuilder.Indent();
            // Child objects properties
            commandBuilder.WriteScopedUserObjectPropertyTable(userIdColumn);

            commandBuilder.WriteLine();
            commandBuilder.Unindent();
            commandBuilder.WriteSpace();
            commandBuilder.WriteKeyword("ON");

            // INNER JOIN ON
            commandBuilder.WriteOpenParenthesis();
            commandBuilder.WriteColumn(this.objectTableDescription.IdColumn, InnerObjectAlias);
            commandBuilder.WriteOperator("=");
            commandBuilder.WriteColumn(this.propertyTableDescription.ObjectIdColumn, this.propertyTableDescription.Name);
            commandBuilder.WriteCloseParenthesis();
            
            // LEFT OUTER JOIN
            commandBuilder.WriteLine();
            // An outer join keeps properties whose object value is empty or matches no visible
            // object; their referenced columns come back null.
            commandBuilder.WriteKeyword("LEFT OUTER");
            commandBuilder.WriteLine("JOIN");
            commandBuilder.Indent();

            commandBuilder.WriteScopedUserObjectTable(userIdColumn, ObjectReferencedAlias);

            commandBuilder.WriteLine();
            commandBuilder.Unindent();
            commandBuilder.WriteSpace();
            commandBuilder.WriteKeyword("ON");

            // LEFT OUTER JOIN ON
            commandBuilder.WriteOpenParenthesis();
            // The joined object is the one that the property's object value points at.
            commandBuilder.WriteColumn(this.propertyTableDescription.ObjectValueColumn, this.propertyTableDescription.Name);
            commandBuilder.WriteOperator("=");
            commandBuilder.WriteColumn(this.objectTableDescription.IdColumn, ObjectReferencedAlias);
            // An object added again after its deletion has a row for each span of versions: only
            // the row that the version sees is joined, so that each property row comes once.
            commandBuilder.WriteOperator("AND");
            this.context.CommandBuilder.FilterObjects(ObjectReferencedAlias, commandBuilder);
            commandBuilder.WriteCloseParenthesis();

            // LEFT OUTER JOIN
            if (query.IncludeEntityReferencesName)
            {
                this.BuildEntityReferenceFromClause(userIdColumn, ObjectReferencedNameAlias, "Name");
            }

            // LEFT OUTER JOIN
            if (query.IncludeEntityReferencesMnemonic)
            {
                this.BuildEntityReferenceFromClause(userIdColumn, ObjectReferencedMnemonicAlias, "Mnemonic");
            }

            // LEFT OUTER JOIN
            if (query.IncludeEntityReferencesDescription)
            {
                this.BuildEntityReferenceFromClause(userIdColumn, ObjectReferencedDescriptionAlias, "Description");
            }

            commandBuilder.WriteLine();
            commandBuilder.Unindent();
        }

        /// <summary>
        /// Left-joins one more copy of the property table under aliasTable and keeps the referenced
        /// object's property named propertyName. For example, with the alias ObjectReferencedName
        /// and the name 'Name', each row gains that object's Name string, or null when the property
        /// is absent or the row's property is an inner object.
        /// </summary>
        private void BuildEntityReferenceFromClause(SqlColumnValue userIdColumnValue, string aliasTable, string propertyName)
        {
            commandBuilder.WriteLine();
            commandBuilder.WriteKeyword("LEFT OUTER");
            commandBuilder.WriteLine("JOIN");
            commandBuilder.Indent();

            // Properties of LEFT OUTER JOIN
            commandBuilder.WriteScopedUserObjectPropertyTable(userIdColumnValue, alias: aliasTable);

            commandBuilder.WriteLine();
            commandBuilder.Unindent();
            commandBuilder.WriteSpace();
            commandBuilder.WriteKeyword("ON");
            commandBuilder.WriteOpenParenthesis();            
            commandBuilder.WriteColumn(this.propertyTableDescription.ObjectValueColumn, this.propertyTableDescription.Name);
            commandBuilder.WriteOperator("=");
            commandBuilder.WriteColumn(this.propertyTableDescription.ObjectIdColumn, aliasTable);
            commandBuilder.WriteOperator("AND");
            // Names are only looked up for references to objects that are not inner objects; rows
            // with any other IsInnerObject value get nulls.
            commandBuilder.WriteColumn(this.propertyTableDescription.IsInnerObjectColumn, this.propertyTableDescription.Name);
            commandBuilder.WriteOperator("=");
            commandBuilder.Write(0);
            commandBuilder.WriteOperator("AND");
            commandBuilder.WriteColumn(this.propertyTableDescription.NameColumn, aliasTable);
            commandBuilder.WriteOperator("=");
            commandBuilder.Write(" '");
            commandBuilder.Write(propertyName);
            commandBuilder.Write("'");
            commandBuilder.WriteCloseParenthesis();
        }

        /// <summary>
        /// Applies the same visibility filter to the root objects and to the inner objects, then
        /// the property filter, and last the criteria conditions. The referenced object is filtered
        /// in its join instead, so a filtered-out reference leaves nulls rather than dropping the
        /// property row.
        /// </summary>
        private void BuildWhereClause(ObjectCriteria criteria)
        {
            commandBuilder.WriteLine("WHERE");
            commandBuilder.Indent();
            commandBuilder.Write("    ");

            this.context.CommandBuilder.FilterObjects(this.objectTableDescription.Name, commandBuilder);
            commandBuilder.WriteLine();
            commandBuilder.WriteOperator("AND");
            commandBuilder.WriteSpace();
            // Inner objects are filtered separately, because the filter on the root table does not
            // reach the InnerObject alias.
            this.context.CommandBuilder.FilterObjects(InnerObjectAlias, commandBuilder);
            commandBuilder.WriteLine();
            commandBuilder.WriteOperator("AND");
            commandBuilder.WriteSpace();

            // The property filter targets the property table by its own name, which is the alias
            // that the property columns in the select list use.
            this.context.CommandBuilder.FilterProperties(this.propertyTableDescription.Name, commandBuilder);
            commandBuilder.WriteLine();
            SqlQueryBuilderHelper.BuildCriteria(this.context, commandBuilder, criteria);
            commandBuilder.Unindent();
        }

        /// <summary>
        /// Sorting by object id, then property name, then index keeps each object's rows together
        /// and returns collection items in index order.
        /// </summary>
        private void BuildOrderByClause()
        {
            commandBuilder.WriteLine("ORDER BY");

            commandBuilder.Indent();
            commandBuilder.WriteColumn(this.propertyTableDescription.ObjectIdColumn, this.propertyTableDescription.Name);
            commandBuilder.WriteColumnSeparator();
            commandBuilder.WriteLine();
            commandBuilder.WriteColumn(this.propertyTableDescription.NameColumn, this.propertyTableDescription.Name);
            commandBuilder.WriteColumnSeparator();
            commandBuilder.WriteLine();
            commandBuilder.WriteColumn(this.propertyTableDescription.IndexColumn, this.propertyTableDescription.Name);
            commandBuilder.WriteLine();
            commandBuilder.Unindent();
        }

    }
}
