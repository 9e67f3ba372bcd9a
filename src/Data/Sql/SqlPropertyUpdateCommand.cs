using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics.Contracts;
using System.Linq;

namespace FendaVia.Em2s.Data.Sql
{
    /// <summary>
    /// Writes a new value over one stored property value, or closes a stored value at the
    /// previous configuration version; for a defined user, only that user's draft row changes (it
    /// is copied from the shared row first when the user has none).
    /// </summary>
    internal sealed class SqlPropertyUpdateCommand : ISqlObjectRepositoryPersistanceCommand, IDisposable
    {
        /// <summary>
        /// Type 0 marks configuration rows; the shared rows changed here are only those.
        /// </summary>
        private const byte ConfigurationPropertyTypeId = 0;

        /// <summary>
        /// Type 1 marks simulation rows.
        /// </summary>
        private const byte SimulationPropertyTypeId = 1;

        /// <summary>
        /// The prefix of the parameters of the values a copied draft row takes, so they stay apart
        /// from the parameters of the existence test.
        /// </summary>
        private const string NewValuePrefix = "new";

        private DbCommand command;

        private SqlPropertyUpdateCommand(DbCommand command)
        {
            ValidationHelper.IsNotNull(command, nameof(command));

            this.command = command;
        }

        /// <summary>
        /// Writes a new configuration value over the stored row of the old value, found by its
        /// object, name, collection item and version range.
        /// </summary>
        /// <param name="provider">The provider whose command is built.</param>
        /// <param name="property">The property the value belongs to.</param>
        /// <param name="oldValue">The stored value.</param>
        /// <param name="newValue">The value written.</param>
        /// <param name="startConfigurationVersionId">The start version of the stored row; null for a row without one.</param>
        /// <param name="endConfigurationVersionId">The end version of the stored row; null for an open row.</param>
        /// <param name="context">The repository context.</param>
        /// <returns>The command.</returns>
        public static SqlPropertyUpdateCommand CreateForConfiguration(
            DbProviderFactory provider,
            SqlPropertyRow property,
            ISqlPropertyValue oldValue,
            ISqlPropertyValue newValue,
            int? startConfigurationVersionId,
            int? endConfigurationVersionId,
            ObjectRepositoryContext context)
        {
            ValidationHelper.IsNotNull(provider, nameof(provider));
            ValidationHelper.IsNotNull(property, nameof(property));
            ValidationHelper.IsNotNull(oldValue, nameof(oldValue));
            ValidationHelper.IsNotNull(newValue, nameof(newValue));
            ValidationHelper.IsValidId(startConfigurationVersionId, nameof(startConfigurationVersionId));
            ValidationHelper.IsValidId(endConfigurationVersionId, nameof(endConfigurationVersionId));
            ValidationHelper.IsNotNull(context, nameof(context));

            SqlColumnValue[] values = GetUpdateValues(oldValue, newValue).ToArray();

            if (context.User.IsDefined)
            {
                var builder = new SqlCommandBuilder(provider);
                WriteInsertOrUpdateUserObjectProperty(builder, provider, property, oldValue, startConfigurationVersionId, endConfigurationVersionId, values, context);
                return new SqlPropertyUpdateCommand(builder.Build());
            }

            var updateBuilder = new SqlUpdateCommandBuilder(SqlPropertyTableDescription.Instance.Name);
            updateBuilder.Values.AddRange(values);
            updateBuilder.Where.AddRange(GetWhereValues(property, oldValue, SqlPropertyTableDescription.Instance, startConfigurationVersionId, endConfigurationVersionId));
            updateBuilder.Where.Add(new SqlColumnValue(SqlPropertyTableDescription.Instance.TypeColumn, DbType.Byte, ConfigurationPropertyTypeId));

            return new SqlPropertyUpdateCommand(updateBuilder.Build(provider));
        }

        /// <summary>
        /// Closes the open stored row of a value from an earlier version: its end version becomes
        /// the previous configuration version, so the current version no longer sees it.
        /// </summary>
        /// <param name="provider">The provider whose command is built.</param>
        /// <param name="property">The property the value belongs to.</param>
        /// <param name="value">The stored value.</param>
        /// <param name="context">The repository context, which has a previous version.</param>
        /// <returns>The command.</returns>
        public static SqlPropertyUpdateCommand CreateForCloseVersion(DbProviderFactory provider, SqlPropertyRow property, ISqlPropertyValue value, ObjectRepositoryContext context)
        {
            ValidationHelper.IsNotNull(provider, nameof(provider));
            ValidationHelper.IsNotNull(property, nameof(property));
            ValidationHelper.IsNotNull(value, nameof(value));
            ValidationHelper.IsNotNull(context, nameof(context));
            ValidationHelper.IsGreaterThan<int>(context.PreviousConfigurationVersionId.Value, 0);

            var values = new[]
            {
                new SqlColumnValue(SqlPropertyTableDescription.Instance.EndConfigurationVersionIdColumn, DbType.Int32, context.PreviousConfigurationVersionId.Value),
            };

            if (context.User.IsDefined)
            {
                var builder = new SqlCommandBuilder(provider);
                WriteInsertOrUpdateUserObjectProperty(builder, provider, property, value, value.Version, null, values, context);
                return new SqlPropertyUpdateCommand(builder.Build());
            }

            var updateBuilder = new SqlUpdateCommandBuilder(SqlPropertyTableDescription.Instance.Name);
            updateBuilder.Values.AddRange(values);
            updateBuilder.Where.AddRange(GetWhereValues(property, value, SqlPropertyTableDescription.Instance, value.Version, null));
            updateBuilder.Where.Add(new SqlColumnValue(SqlPropertyTableDescription.Instance.TypeColumn, DbType.Byte, ConfigurationPropertyTypeId));

            return new SqlPropertyUpdateCommand(updateBuilder.Build(provider));
        }

        /// <summary>
        /// Writes a new simulation value over the stored simulation row of the old value.
        /// </summary>
        /// <param name="provider">The provider whose command is built.</param>
        /// <param name="property">The property the value belongs to.</param>
        /// <param name="oldValue">The stored value.</param>
        /// <param name="newValue">The value written.</param>
        /// <param name="simulationId">The simulation of the row; null for a row without one.</param>
        /// <returns>The command.</returns>
        public static SqlPropertyUpdateCommand CreateForSimulation(DbProviderFactory provider, SqlPropertyRow property, ISqlPropertyValue oldValue, ISqlPropertyValue newValue, int? simulationId)
        {
            ValidationHelper.IsNotNull(provider, nameof(provider));
            ValidationHelper.IsNotNull(property, nameof(property));
            ValidationHelper.IsNotNull(oldValue, nameof(oldValue));
            ValidationHelper.IsNotNull(newValue, nameof(newValue));
            ValidationHelper.IsValidId(simulationId, nameof(simulationId));

            var updateBuilder = new SqlUpdateCommandBuilder(SqlPropertyTableDescription.Instance.Name);
            updateBuilder.Values.AddRange(GetUpdateValues(oldValue, newValue));
            updateBuilder.Where.AddRange(GetKeyValues(property, oldValue, SqlPropertyTableDescription.Instance));
            updateBuilder.Where.Add(new SqlColumnValue(SqlPropertyTableDescription.Instance.TypeColumn, DbType.Byte, SimulationPropertyTypeId));
            updateBuilder.Where.Add(new SqlColumnValue(SqlPropertyTableDescription.Instance.SimulationIdColumn, DbType.Int32, simulationId));

            return new SqlPropertyUpdateCommand(updateBuilder.Build(provider));
        }

        /// <summary>
        /// Binds the command to the transaction's open connection and runs it; returns the count
        /// of rows written.
        /// </summary>
        /// <param name="transaction">The transaction to run in.</param>
        /// <returns>The count of rows written.</returns>
        public int Execute(DbTransaction transaction)
        {
            ValidationHelper.IsNotNull(transaction, nameof(transaction));
            ValidationHelper.IsNotNull(transaction.Connection, nameof(DbTransaction.Connection));
            ContractReboot.Requires<ArgumentException>(transaction.Connection.State == ConnectionState.Open, null);

            this.command.Connection = transaction.Connection;
            this.command.CommandTimeout = transaction.Connection.ConnectionTimeout;
            this.command.Transaction = transaction;
            return this.command.ExecuteNonQuery();
        }

        /// <summary>
        /// Releases the command; a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (this.command != null)
            {
                this.command.Dispose();
                this.command = null;
            }
        }

        /// <summary>
        /// The columns of the new value, and the columns of the old value that the new one does
        /// not fill, cleared.
        /// </summary>
        private static IEnumerable<SqlColumnValue> GetUpdateValues(ISqlPropertyValue oldValue, ISqlPropertyValue newValue)
        {
            SqlColumnValue[] values = SqlQueryBuilderHelper.GetColumnValues(newValue).ToArray();
            IEnumerable<SqlColumnValue> nullValues = SqlQueryBuilderHelper.GetColumnValuesNull(oldValue)
                .Where(nullValue => !values.Any(value => value.Name == nullValue.Name));

            return values.Concat(nullValues);
        }

        /// <summary>
        /// The object, name and collection item of a stored value.
        /// </summary>
        private static IEnumerable<SqlColumnValue> GetKeyValues(SqlPropertyRow property, ISqlPropertyValue value, SqlPropertyTableDescription tableDescription)
        {
            yield return new SqlColumnValue(tableDescription.ObjectIdColumn, DbType.Guid, property.Object.Id);
            yield return new SqlColumnValue(tableDescription.NameColumn, DbType.String, property.Name);

            if (value.Index.HasValue)
            {
                yield return new SqlColumnValue(tableDescription.CollectionIdColumn, DbType.Guid, value.Collection.Id);
                yield return new SqlColumnValue(tableDescription.IndexColumn, DbType.Int32, value.Index.Value);
            }
            else
            {
                yield return new SqlColumnValue(tableDescription.IndexColumn, DbType.Int32, null);
            }
        }

        /// <summary>
        /// The key of a stored value and its version range; a null version is tested with IS NULL.
        /// </summary>
        private static IEnumerable<SqlColumnValue> GetWhereValues(SqlPropertyRow property, ISqlPropertyValue value, SqlPropertyTableDescription tableDescription, int? startConfigurationVersionId, int? endConfigurationVersionId)
        {
            return GetKeyValues(property, value, tableDescription).Concat(
            [
                new SqlColumnValue(tableDescription.StartConfigurationVersionIdColumn, DbType.Int32, startConfigurationVersionId),
                new SqlColumnValue(tableDescription.EndConfigurationVersionIdColumn, DbType.Int32, endConfigurationVersionId),
            ]);
        }

        /// <summary>
        /// Writes IF NOT EXISTS (the user's draft row) BEGIN copy the shared row into the draft
        /// with the new values END ELSE BEGIN update the draft row END. Either way the draft row
        /// is no longer conflicted and records whether the change came from auto-configuration.
        /// </summary>
        private static void WriteInsertOrUpdateUserObjectProperty(
            SqlCommandBuilder builder,
            DbProviderFactory provider,
            SqlPropertyRow property,
            ISqlPropertyValue value,
            int? startConfigurationVersionId,
            int? endConfigurationVersionId,
            IEnumerable<SqlColumnValue> values,
            ObjectRepositoryContext context)
        {
            var userIdValue = new SqlColumnValue(SqlUserObjectPropertyTableDescription.Instance.UserIdColumn, DbType.String, context.User.UserId);
            SqlColumnValue[] userWhereValues = GetWhereValues(property, value, SqlUserObjectPropertyTableDescription.Instance, startConfigurationVersionId, endConfigurationVersionId)
                .Concat([userIdValue])
                .ToArray();

            SqlCommandBuilderHelper.GenerateIfNotExists(builder, SqlUserObjectPropertyTableDescription.Instance.Name, userWhereValues);
            builder.WriteKeyword("BEGIN");
            builder.WriteLine();
            builder.Indent();

            var insertValues = new Dictionary<string, SqlColumnValue>
            {
                [SqlUserObjectPropertyTableDescription.Instance.UserIdColumn] = userIdValue,
                [SqlUserObjectPropertyTableDescription.Instance.ConflictedColumn] = new SqlColumnValue(NewValuePrefix + SqlUserObjectPropertyTableDescription.Instance.ConflictedColumn, DbType.Boolean, false),
                [SqlUserObjectPropertyTableDescription.Instance.FromAutoConfigColumn] = new SqlColumnValue(NewValuePrefix + SqlUserObjectPropertyTableDescription.Instance.FromAutoConfigColumn, DbType.Boolean, context.FromAutoConfiguration),
            };
            foreach (SqlColumnValue columnValue in values)
            {
                insertValues[columnValue.Name] = new SqlColumnValue(NewValuePrefix + columnValue.Name, columnValue.Type, columnValue.Value, columnValue.Precision, columnValue.Scale);
            }

            SqlColumnValue[] sharedWhereValues = GetWhereValues(property, value, SqlPropertyTableDescription.Instance, startConfigurationVersionId, endConfigurationVersionId)
                .Concat([new SqlColumnValue(SqlPropertyTableDescription.Instance.TypeColumn, DbType.Byte, ConfigurationPropertyTypeId)])
                .ToArray();

            SqlCommandBuilderHelper.GenerateInsertInto(
                builder,
                SqlPropertyTableDescription.Instance.Name,
                SqlUserObjectPropertyTableDescription.Instance.Name,
                SqlUserObjectPropertyTableDescription.Instance.Columns,
                lookUps: null,
                valueParameters: insertValues,
                sharedWhereValues);

            builder.WriteLine();
            builder.Unindent();
            builder.WriteKeyword("END");
            builder.WriteLine();
            builder.Unindent();
            builder.WriteKeyword("ELSE");
            builder.WriteLine();
            builder.WriteKeyword("BEGIN");
            builder.WriteLine();
            builder.Indent();

            var updateUserBuilder = new SqlUpdateCommandBuilder(SqlUserObjectPropertyTableDescription.Instance.Name);
            updateUserBuilder.Values.AddRange(values);
            updateUserBuilder.Values.Add(new SqlColumnValue(SqlUserObjectPropertyTableDescription.Instance.ConflictedColumn, DbType.Boolean, false));
            updateUserBuilder.Values.Add(new SqlColumnValue(SqlUserObjectPropertyTableDescription.Instance.FromAutoConfigColumn, DbType.Boolean, context.FromAutoConfiguration));
            updateUserBuilder.Where.AddRange(userWhereValues);

            using (DbCommand updateUserCommand = updateUserBuilder.Build(provider))
            {
                builder.WriteCommand(updateUserCommand);
            }

            builder.Unindent();
            builder.WriteKeyword("END");
        }
    }
}
