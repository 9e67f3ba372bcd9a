/*
 * Builds and runs a parameterised INSERT that stores one property value as a row of the
 * object-property table. The two factories choose the table and the scope columns: configuration
 * or user for CreateForConfiguration, simulation for CreateForSimulation. Both share
 * FillColumnsValue for the object, name, collection position and value columns, and then build the
 * DbCommand once. The command is created unbound and gets its connection and transaction only when
 * Execute is called. Dispose releases it, so an instance is meant to be built, executed and
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics.Contracts;
using System.Globalization;

namespace FendaVia.Em2s.Data.Sql
{
    internal sealed class SqlPropertyInsertCommand : ISqlObjectRepositoryPersistanceCommand
    {
        #region Properties

        /// <summary>
        /// Built once by a factory and held until Dispose sets it back to null.
        /// </summary>
        private DbCommand command;

        #endregion

        #region Constructors

        /// <summary>
        /// Private so that instances only come from the factories, which always pass a fully built
        /// command.
        /// </summary>
        private SqlPropertyInsertCommand(DbCommand command)
        {
            ValidationHelper.IsNotNull(command, nameof(command));
            this.command = command;
        }

        #endregion

        #region Methods

        public static SqlPropertyInsertCommand CreateForConfiguration(DbProviderFactory provider, SqlPropertyRow property, ISqlPropertyValue value, int? startConfigurationVersionId, ObjectRepositoryContext context)
        {
            ValidationHelper.IsNotNull(provider, nameof(provider));
            ValidationHelper.IsNotNull(property, nameof(property));
            ValidationHelper.IsNotNull(value, nameof(value));
            ValidationHelper.IsValidId(startConfigurationVersionId, nameof(startConfigurationVersionId));
            ValidationHelper.IsNotNull(context, nameof(context));

            // A defined user sends the row to the user-object-property table and adds the per-user
            // columns below; otherwise it goes to the shared property table as a
            // Configuration-typed row.
            bool userContext = context.User.IsDefined;

            SqlInsertCommandBuilder commandBuilder = new(userContext
                ? SqlUserObjectPropertyTableDescription.Instance.Name
                : SqlPropertyTableDescription.Instance.Name);

            FillColumnsValue(commandBuilder, provider, property, value, userContext
                ? SqlPropertyType.User
                : SqlPropertyType.Configuration);

            // When no start version is given, the column is not written at all rather than written
            // as NULL.
            if (startConfigurationVersionId.HasValue)
            {
                // The column name comes from the shared property table description even when the
                // target is the user table.
                commandBuilder.Values.Add(new(SqlPropertyTableDescription.Instance.StartConfigurationVersionIdColumn, DbType.Int32, startConfigurationVersionId.Value));
            }

            if (userContext)
            {
                commandBuilder.Values.Add(new(SqlUserObjectTableDescription.Instance.UserIdColumn, DbType.String, context.User.UserId));
                // A freshly inserted user value always starts as not conflicted.
                commandBuilder.Values.Add(new(SqlUserObjectTableDescription.Instance.ConflictedColumn, DbType.Boolean, false));
                commandBuilder.Values.Add(new(SqlUserObjectTableDescription.Instance.FromAutoConfigColumn, DbType.Boolean, context.FromAutoConfiguration));
            }

            // The builder output is wrapped as is; nothing runs against the database until
            // Execute.
            return new(commandBuilder.Build(provider, false, null));
        }
        /// <summary>
        /// Always targets the shared property table and tags the row with the Simulation type;
        /// there is no user variant here.
        /// </summary>
        public static SqlPropertyInsertCommand CreateForSimulation(DbProviderFactory provider, SqlPropertyRow property, ISqlPropertyValue value, int? simulationId)
        {
            ValidationHelper.IsNotNull(provider, nameof(provider));
            ValidationHelper.IsNotNull(property, nameof(property));
            ValidationHelper.IsNotNull(value, nameof(value));
            ValidationHelper.IsValidId(simulationId, nameof(simulationId));

            SqlInsertCommandBuilder commandBuilder = new(SqlPropertyTableDescription.Instance.Name);

            FillColumnsValue(commandBuilder, provider, property, value, SqlPropertyType.Simulation);

            // As with the start version, a null simulation id leaves the SimulationId column out
            // of the INSERT.
            if (simulationId.HasValue)
            {
                commandBuilder.Values.Add(new(SqlPropertyTableDescription.Instance.SimulationIdColumn, DbType.Int32, simulationId.Value));
            }

            return new(commandBuilder.Build(provider, false, null));
        }

        /// <summary>
        /// Binds the prepared command to the caller's open connection and transaction, then returns
        /// the affected-row count from ExecuteNonQuery. The command timeout is copied from the
        /// connection timeout.
        /// </summary>
        public int Execute(DbTransaction transaction)
        {
            ValidationHelper.IsNotNull(transaction, nameof(transaction));
            ValidationHelper.IsNotNull(transaction.Connection, "Connection");
            ContractReboot.Requires<ArgumentException>(transaction.Connection.State == ConnectionState.Open, null);

            command.Connection = transaction.Connection;
            command.CommandTimeout = transaction.Connection.ConnectionTimeout;
            command.Transaction = transaction;
            return command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            // Clearing the field makes a second Dispose call do nothing.
            if (command != null)
            {
                command.Dispose();
                command = null;
            }
        }

        /// <summary>
        /// Adds the columns that every variant shares, in this order: object id, property name, the
        /// optional collection id and index, then the value-type columns from
        /// SqlQueryBuilderHelper.
        /// </summary>
        private static void FillColumnsValue(SqlInsertCommandBuilder commandBuilder, DbProviderFactory provider, SqlPropertyRow property, ISqlPropertyValue value, SqlPropertyType type)
        {
            commandBuilder.Values.Add(new(SqlPropertyTableDescription.Instance.ObjectIdColumn, DbType.Guid, property.Object.Id));
            commandBuilder.Values.Add(new(SqlPropertyTableDescription.Instance.NameColumn, DbType.String, property.Name));
            // A value with an Index is an element of a collection, so its row also records which
            // collection it belongs to and its position there; a top-level value leaves both
            // columns unset.
            if (value.Index.HasValue)
            {
                commandBuilder.Values.Add(new(SqlPropertyTableDescription.Instance.CollectionIdColumn, DbType.Guid, value.Collection.Id));
                commandBuilder.Values.Add(new(SqlPropertyTableDescription.Instance.IndexColumn, DbType.Int32, value.Index.Value));
            }
            commandBuilder.Values.AddRange(SqlQueryBuilderHelper.GetColumnValues(value));
            // User rows get no Type column; Configuration and Simulation store the enum's numeric
            // value as a byte.
            if (type != SqlPropertyType.User)
            {
                commandBuilder.Values.Add(new(SqlPropertyTableDescription.Instance.TypeColumn, DbType.Byte, Convert.ToByte(type, CultureInfo.InvariantCulture)));
            }
        }
        #endregion
    }
}
