/*
 * Produces the SQL command that selects objects together with a date from their configuration
 * version. The private constructor gives each Build call its own SqlCommandBuilder. Build appends
 * the SELECT, FROM, WHERE and ORDER BY clauses to that builder in that order, then produces the
 * command before the using block disposes it. The FROM clause pairs each row of the scoped object
 * table with every object whose RootId equals that row's Id, and left joins the version table on
 * the unaliased row's starting version. The object columns therefore come from the inner alias,
 * while the date comes from the version row.
 */
using System;
using System.Data;
using System.Data.Common;

using FendaVia.Em2s;
using FendaVia.Em2s.Data;

namespace FendaVia.Em2s.Data.Sql
{
    internal sealed class SqlSelectObjectQueryBuilder : IDisposable
    {
        /// <summary>
        /// Alias for the second copy of the scoped object table. Every selected object column and
        /// the ORDER BY read from it, while the unaliased copy supplies the join target and the
        /// version link.
        /// </summary>
        private const string InnerObjectAlias = "InnerObject";
        /// <summary>
        /// Alias under which the version table's EndDate column is returned.
        /// </summary>
        private const string ConfigurationVersionStartDateAlias = "FirstVersionDate";
        private readonly SqlObjectRepositoryProviderContext context;
        private readonly SqlObjectTableDescription objectTableDescription;

        /// <summary>
        /// Accumulates the clauses written by the Build* methods, and is set to null by Dispose.
        /// </summary>
        private SqlCommandBuilder commandBuilder;

        private SqlSelectObjectQueryBuilder(SqlObjectRepositoryProviderContext context, DbProviderFactory databaseProviderFactory)
        {
            ValidationHelper.IsNotNull(context, nameof(context));
            ValidationHelper.IsNotNull(databaseProviderFactory, nameof(databaseProviderFactory));

            this.objectTableDescription = SqlObjectTableDescription.Instance;
            this.context = context;
            this.commandBuilder = new SqlCommandBuilder(databaseProviderFactory);
        }

        public static DbCommand Build(ObjectCriteria query, DbProviderFactory databaseProviderFactory, SqlObjectRepositoryProviderContext context)
        {
            ValidationHelper.IsNotNull(query, nameof(query));
            ValidationHelper.IsNotNull(databaseProviderFactory, nameof(databaseProviderFactory));
            ValidationHelper.IsNotNull(context, nameof(context));

            using (var builder = new SqlSelectObjectQueryBuilder(context, databaseProviderFactory))
            {
                // NOTE: This means user requested data in the latest published version.
                var userId = query.Latest.GetValueOrDefault() ? null : context.RepositoryContext.User;

                // Each clause is appended to the end of the same text, so reordering these calls
                // would produce invalid SQL. userId is null when Latest is true, and the SELECT
                // and FROM clauses receive the same value.
                builder.BuildSelectClause((string)userId);
                builder.BuildFromClause((string)userId);
                builder.BuildWhereClause(query);
                builder.BuildOrderByClause();

                // The command is produced inside the using block, before Dispose sets
                // commandBuilder to null.
                return builder.commandBuilder.Build();
            }
        }

        /// <summary>
        /// Disposes the command builder once; later calls see null and do nothing.
        /// </summary>
        public void Dispose()
        {
            if (null != this.commandBuilder)
            {
                this.commandBuilder.Dispose();
                this.commandBuilder = null;
            }
        }

        /// <summary>
        /// Writes eight columns, each followed by a separator except the last: five plain
        /// InnerObject columns, then the conflicted and auto-configuration columns, then the
        /// version date.
        /// </summary>
        private void BuildSelectClause(string userId)
        {
            this.commandBuilder.WriteLine("SELECT");
            this.commandBuilder.Indent();

            this.commandBuilder.WriteColumn(this.objectTableDescription.IdColumn, SqlSelectObjectQueryBuilder.InnerObjectAlias);
            this.commandBuilder.WriteColumnSeparator();
            this.commandBuilder.WriteLine();
            this.commandBuilder.WriteColumn(this.objectTableDescription.RootIdColumn, SqlSelectObjectQueryBuilder.InnerObjectAlias);
            this.commandBuilder.WriteColumnSeparator();
            this.commandBuilder.WriteLine();
            this.commandBuilder.WriteColumn(this.objectTableDescription.TypeNameColumn, SqlSelectObjectQueryBuilder.InnerObjectAlias);
            this.commandBuilder.WriteColumnSeparator();
            this.commandBuilder.WriteLine();
            this.commandBuilder.WriteColumn(this.objectTableDescription.StartConfigurationVersionIdColumn, SqlSelectObjectQueryBuilder.InnerObjectAlias);
            this.commandBuilder.WriteColumnSeparator();
            this.commandBuilder.WriteLine();
            this.commandBuilder.WriteColumn(this.objectTableDescription.EndConfigurationVersionIdColumn, SqlSelectObjectQueryBuilder.InnerObjectAlias);
            this.commandBuilder.WriteColumnSeparator();
            this.commandBuilder.WriteLine();
            // Unlike the plain columns, these two take userId, so their output can differ between
            // latest and user-scoped requests.
            this.commandBuilder.WriteConflictedColumn(userId, SqlSelectObjectQueryBuilder.InnerObjectAlias);
            this.commandBuilder.WriteColumnSeparator();
            this.commandBuilder.WriteLine();
            this.commandBuilder.WriteFromAutoConfigColumn(userId, SqlSelectObjectQueryBuilder.InnerObjectAlias);
            this.commandBuilder.WriteColumnSeparator();
            this.commandBuilder.WriteLine();
            // This column is qualified with the version table's name and schema because that table
            // is joined without an alias. No separator follows because it is the last column.
            this.commandBuilder.WriteColumn(
                SqlConfigurationVersionTableDescription.Instance.EndDateColumn,
                SqlConfigurationVersionTableDescription.Instance.Name,
                SqlSelectObjectQueryBuilder.ConfigurationVersionStartDateAlias,
                SqlConfigurationVersionTableDescription.Instance.Schema);
            this.commandBuilder.WriteLine();

            this.commandBuilder.Unindent();
        }

        /// <summary>
        /// The same userId value scopes both copies of the object table. The first copy has no
        /// alias, so later references to it use objectTableDescription.Name.
        /// </summary>
        private void BuildFromClause(string userId)
        {
            var userIdColumnValue = new SqlColumnValue("userId", DbType.String, userId);

            this.commandBuilder.WriteLine( "FROM" );
            this.commandBuilder.Indent();

            this.commandBuilder.WriteScopedUserObjectTable(userIdColumnValue, null);
            this.commandBuilder.WriteLine();

            this.commandBuilder.Unindent();

            this.commandBuilder.WriteKeyword("INNER");
            this.commandBuilder.WriteKeyword("JOIN");
            this.commandBuilder.WriteLine();

            this.commandBuilder.Indent();

            this.commandBuilder.WriteScopedUserObjectTable(userIdColumnValue, SqlSelectObjectQueryBuilder.InnerObjectAlias);
            this.commandBuilder.WriteLine();

            this.commandBuilder.WriteKeyword("ON");
            this.commandBuilder.WriteOpenParenthesis();
            // Each InnerObject row is an object whose RootId is the Id of the unaliased row, so
            // output has one row per object under a given root.
            this.commandBuilder.WriteColumn(this.objectTableDescription.IdColumn, this.objectTableDescription.Name);
            this.commandBuilder.WriteOperator("=");
            this.commandBuilder.WriteColumn(this.objectTableDescription.RootIdColumn, SqlSelectObjectQueryBuilder.InnerObjectAlias);
            this.commandBuilder.WriteCloseParenthesis();
            this.commandBuilder.WriteLine();

            this.commandBuilder.Unindent();

            // NOTE: Since we support configurations inheritance InnerJoin logic doesn't fit here.
            this.commandBuilder.WriteKeyword("LEFT OUTER");
            // The LEFT OUTER join keeps objects whose starting version has no matching version
            // row; their FirstVersionDate is then NULL.
            this.commandBuilder.WriteKeyword("JOIN");
            this.commandBuilder.WriteLine();

            this.commandBuilder.Indent();

            // NOTE: Because we do not support inheritance for configuration versions this table is written without the scoping (active-range) logic
            this.commandBuilder.WriteTable(
                SqlConfigurationVersionTableDescription.Instance.Name, 
                null, 
                SqlConfigurationVersionTableDescription.Instance.Schema);
            this.commandBuilder.WriteLine();

            // The version row is matched on the unaliased object's starting version, not on
            // InnerObject's, so every object under one root shares that root's date.
            this.commandBuilder.WriteKeyword("ON");
            this.commandBuilder.WriteOpenParenthesis();
            this.commandBuilder.WriteColumn(
                SqlConfigurationVersionTableDescription.Instance.IdColumn,
                SqlConfigurationVersionTableDescription.Instance.Name,
                null, 
                SqlConfigurationVersionTableDescription.Instance.Schema);
            this.commandBuilder.WriteOperator("=");
            this.commandBuilder.WriteColumn(this.objectTableDescription.StartConfigurationVersionIdColumn, this.objectTableDescription.Name);
            this.commandBuilder.WriteCloseParenthesis();
            this.commandBuilder.WriteLine();

            this.commandBuilder.Unindent();
        }

        private void BuildWhereClause(ObjectCriteria criteria)
        {
            this.commandBuilder.WriteLine("WHERE");
            this.commandBuilder.Indent();

            // FilterObjects is called once per table reference, first with the table name and then
            // with the InnerObject alias, so the context's filter applies to both sides of the
            // self-join. SqlQueryBuilderHelper.BuildCriteria then appends the criteria conditions
            // after both filters.
            this.context.CommandBuilder.FilterObjects(this.objectTableDescription.Name, this.commandBuilder);
            this.commandBuilder.WriteLine();

            // NOTE: Constrain inner joined objects in the same way as we constrain ones defined in the FROM clause!
            this.commandBuilder.WriteKeyword("AND");
            this.context.CommandBuilder.FilterObjects(SqlSelectObjectQueryBuilder.InnerObjectAlias, this.commandBuilder);
            this.commandBuilder.WriteLine();

            SqlQueryBuilderHelper.BuildCriteria(this.context, this.commandBuilder, criteria);

            this.commandBuilder.Unindent();
        }

        /// <summary>
        /// Orders by InnerObject.Id with no direction written, so SQL's default ascending order
        /// applies.
        /// </summary>
        private void BuildOrderByClause()
        {
            this.commandBuilder.WriteLine("ORDER BY");
            this.commandBuilder.Indent();

            this.commandBuilder.WriteColumn(this.objectTableDescription.IdColumn, SqlSelectObjectQueryBuilder.InnerObjectAlias);

            this.commandBuilder.Unindent();
        }
    }
}
