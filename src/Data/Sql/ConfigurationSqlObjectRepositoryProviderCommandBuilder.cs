/*
 * Produces version-aware SQL filters and persistence commands for configuration data. Each object
 * or property row carries a start and an end configuration version id, and the context fixes the
 * current version. FilterObjects and FilterProperties append WHERE-clause fragments to a caller's
 * SqlCommandBuilder, and both bind the current version under one parameter name. The Build methods
 * compare a row's version with the current one to choose between changing the row in place,
 * deleting it, or closing its version and inserting a replacement. Two nested commands support
 * this: a no-op command, and a composite that runs its inner commands in order on one transaction.
 */
using System;
using System.Data;
using System.Data.Common;
using FendaVia.Em2s.Data;

namespace FendaVia.Em2s.Data.Sql
{
    /// <summary>
    /// Represents a repository command builder associated with configuration data.
    /// </summary>
    internal sealed class ConfigurationSqlObjectRepositoryProviderCommandBuilder
        : ISqlObjectRepositoryProviderCommandBuilder
    {
        /// <summary>
        /// Parameter name used by every fragment this class writes. A single filter writes it more
        /// than once with the same value, so every occurrence binds the current version.
        /// </summary>
        private const string ConfigurationVersionIdParameter = "configurationVersionId";
        /// <summary>
        /// Property type written as a literal into the property filter, so that only rows of this
        /// type are read in configuration mode; the execution builder filters on a different value.
        /// </summary>
        private const byte ConfigurationPropertyTypeId = 0;
        /// <summary>
        /// Supplies the ConfigurationVersionId that every filter and every version comparison below
        /// is measured against.
        /// </summary>
        private readonly ObjectRepositoryContext context;
        private readonly DbProviderFactory databaseProviderFactory;
        private readonly SqlObjectTableDescription objectTableDescription;
        private readonly SqlPropertyTableDescription propertyTableDescription;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ConfigurationSqlObjectRepositoryProviderCommandBuilder"/>
        ///  class.
        /// </summary>
        /// <param name="databaseProviderFactory">
        /// The <see cref="DbProviderFactory"/> to use.
        /// </param>
        /// <param name="context">
        /// The <see cref="ObjectRepositoryContext"/> to use.
        /// </param>
        [System.Diagnostics.Contracts.Pure]
        public ConfigurationSqlObjectRepositoryProviderCommandBuilder(DbProviderFactory databaseProviderFactory, ObjectRepositoryContext context)
        {
            ValidationHelper.IsNotNull(databaseProviderFactory, "databaseProviderFactory");
            ValidationHelper.IsNotNull(context, "context");
            // A context that is not in configuration mode is rejected here, so every method below
            // can treat ConfigurationVersionId as the version being edited.
            ValidationHelper.IsTrue<ArgumentException>(context.IsConfiguration, "IsConfiguration");
            this.context = context;
            this.databaseProviderFactory = databaseProviderFactory;
            // Both table descriptions are shared singletons and are used only for their column
            // names.
            this.objectTableDescription = SqlObjectTableDescription.Instance;
            this.propertyTableDescription = SqlPropertyTableDescription.Instance;
        }

        /// <inheritdoc/>
        public void FilterObjects(string tableName, SqlCommandBuilder commandBuilder)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(tableName, "tableName");
            ValidationHelper.IsNotNull(commandBuilder, "commandBuilder");
            // Writes (Start <= @v AND (End IS NULL OR @v <= End)), so an object is visible when it
            // starts at or before the current version and is not closed before it. Example with
            // current version 5: start 3 and end null passes, start 3 and end 5 passes, start 3
            // and end 4 is excluded, and start 6 is excluded.
            commandBuilder.WriteOpenParenthesis();
            commandBuilder.WriteOpenParenthesis();
            // Unlike the property filter, a null start version does not match here, because NULL
            // <= @v is not true in SQL.
            commandBuilder.WriteColumn(this.objectTableDescription.StartConfigurationVersionIdColumn, tableName);
            commandBuilder.WriteOperator("<=");
            commandBuilder.WriteParameter(ConfigurationVersionIdParameter, DbType.Int32, this.context.ConfigurationVersionId);
            commandBuilder.WriteCloseParenthesis();
            commandBuilder.WriteLine();
            commandBuilder.WriteOperator("AND");
            commandBuilder.WriteOpenParenthesis();
            commandBuilder.WriteOpenParenthesis();
            commandBuilder.WriteColumn(this.objectTableDescription.EndConfigurationVersionIdColumn, tableName);
            commandBuilder.WriteKeyword("IS NULL");
            commandBuilder.WriteCloseParenthesis();
            commandBuilder.WriteOperator("OR");
            commandBuilder.WriteOpenParenthesis();
            commandBuilder.WriteParameter(ConfigurationVersionIdParameter, DbType.Int32, this.context.ConfigurationVersionId);
            commandBuilder.WriteOperator("<=");
            commandBuilder.WriteColumn(this.objectTableDescription.EndConfigurationVersionIdColumn, tableName);
            commandBuilder.WriteCloseParenthesis();
            commandBuilder.WriteCloseParenthesis();
            // The outermost pair of parentheses lets callers join this fragment to other
            // conditions with AND or OR without changing its precedence.
            commandBuilder.WriteCloseParenthesis();
        }

        /// <inheritdoc/>
        public void FilterProperties(string tableName, SqlCommandBuilder commandBuilder)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(tableName, "tableName");
            ValidationHelper.IsNotNull(commandBuilder, "commandBuilder");
            // Writes ((Start IS NULL OR Start <= @v) AND (End IS NULL OR @v <= End) AND
            // (SimulationId IS NULL) AND (Type = 0)). A null start counts as always valid. Rows
            // tied to a simulation, and rows of any other type, are excluded whatever their
            // versions are.
            commandBuilder.WriteOpenParenthesis();
            commandBuilder.WriteOpenParenthesis();
            commandBuilder.WriteOpenParenthesis();
            commandBuilder.WriteColumn(this.propertyTableDescription.StartConfigurationVersionIdColumn, tableName);
            commandBuilder.WriteKeyword("IS NULL");
            commandBuilder.WriteCloseParenthesis();
            commandBuilder.WriteOperator("OR");
            commandBuilder.WriteOpenParenthesis();
            commandBuilder.WriteColumn(this.propertyTableDescription.StartConfigurationVersionIdColumn, tableName);
            commandBuilder.WriteOperator("<=");
            commandBuilder.WriteParameter(ConfigurationVersionIdParameter, DbType.Int32, this.context.ConfigurationVersionId);
            commandBuilder.WriteCloseParenthesis();
            commandBuilder.WriteCloseParenthesis();
            commandBuilder.WriteLine();
            commandBuilder.WriteOperator("AND");
            commandBuilder.WriteOpenParenthesis();
            commandBuilder.WriteOpenParenthesis();
            commandBuilder.WriteColumn(this.propertyTableDescription.EndConfigurationVersionIdColumn, tableName);
            commandBuilder.WriteKeyword("IS NULL");
            commandBuilder.WriteCloseParenthesis();
            commandBuilder.WriteOperator("OR");
            commandBuilder.WriteOpenParenthesis();
            commandBuilder.WriteParameter(ConfigurationVersionIdParameter, DbType.Int32, this.context.ConfigurationVersionId);
            commandBuilder.WriteOperator("<=");
            commandBuilder.WriteColumn(this.propertyTableDescription.EndConfigurationVersionIdColumn, tableName);
            commandBuilder.WriteCloseParenthesis();
            commandBuilder.WriteCloseParenthesis();
            commandBuilder.WriteLine();
            commandBuilder.WriteOperator("AND");
            commandBuilder.WriteOpenParenthesis();
            commandBuilder.WriteColumn(this.propertyTableDescription.SimulationIdColumn, tableName);
            commandBuilder.WriteKeyword("IS NULL");
            commandBuilder.WriteCloseParenthesis();
            commandBuilder.WriteLine();
            commandBuilder.WriteOperator("AND");
            commandBuilder.WriteOpenParenthesis();
            commandBuilder.WriteColumn(this.propertyTableDescription.TypeColumn, tableName);
            commandBuilder.WriteOperator("=");
            // The type id is written as a literal rather than as a parameter.
            commandBuilder.Write(ConfigurationPropertyTypeId);
            commandBuilder.WriteCloseParenthesis();
            commandBuilder.WriteCloseParenthesis();
        }

        /// <inheritdoc/>
        public ISqlObjectRepositoryPersistanceCommand BuildInsertObjectCommand(SqlObjectRow @object)
        {
            ValidationHelper.IsNotNull(@object, "object");
            return SqlObjectInsertCommand.Create(this.databaseProviderFactory, @object, this.context);
        }

        /// <inheritdoc/>
        public ISqlObjectRepositoryPersistanceCommand BuildInsertPropertyCommand(SqlPropertyRow property, ISqlPropertyValue value)
        {
            ValidationHelper.IsNotNull(property, "property");
            ValidationHelper.IsNotNull(value, "value");
            // A value that carries a version is stored under the current version, whatever version
            // it held. An unversioned value is stored with a null version id. Example: with
            // current version 7, a value whose Version is 2 is inserted with 7.
            int? configurationVersionId = value.Version.HasValue ? (int?)this.context.ConfigurationVersionId : null;
            return SqlPropertyInsertCommand.CreateForConfiguration(
                this.databaseProviderFactory,
                property,
                value,
                configurationVersionId,
                this.context);
        }

        /// <inheritdoc/>
        public ISqlObjectRepositoryPersistanceCommand BuildUpdateObjectCommand(SqlObjectRow oldObject, SqlObjectRow newObject)
        {
            ValidationHelper.IsNotNull(oldObject, "oldObject");
            ValidationHelper.IsNotNull(newObject, "newObject");
            // An object can be updated in place only if it has no version or was created in the
            // current version. An object from an earlier version gets an
            // InvalidOperationException, because changing it would alter a closed version.
            if (!oldObject.Version.HasValue || (oldObject.Version.Value == this.context.ConfigurationVersionId))
            {
                return SqlObjectUpdateCommand.Create(
                    this.databaseProviderFactory,
                    newObject,
                    this.context);
            }
            else
            {
                throw new InvalidOperationException("You cannot change the type of an object created in a closed version");
            }
        }

        /// <inheritdoc/>
        public ISqlObjectRepositoryPersistanceCommand BuildUpdatePropertyCommand(
            SqlPropertyRow property,
            ISqlPropertyValue oldValue,
            ISqlPropertyValue newValue)
        {
            ValidationHelper.IsNotNull(property, "property");
            ValidationHelper.IsNotNull(oldValue, "oldValue");
            ValidationHelper.IsNotNull(newValue, "newValue");
            // There are three cases, decided by the old value's version. An unversioned value is
            // updated in place with null version ids. A value of the current version is updated in
            // place and stays in that version. A value from an earlier version is kept: its row is
            // closed and the new value is inserted under the current version.
            if (!oldValue.Version.HasValue)
            {
                return SqlPropertyUpdateCommand.CreateForConfiguration(
                    this.databaseProviderFactory,
                    property,
                    oldValue,
                    newValue,
                    null,
                    null,
                    this.context);
            }
            else if (oldValue.Version.Value == this.context.ConfigurationVersionId)
            {
                return SqlPropertyUpdateCommand.CreateForConfiguration(
                    this.databaseProviderFactory,
                    property,
                    oldValue,
                    newValue,
                    this.context.ConfigurationVersionId,
                    null,
                    this.context);
            }
            else
            {
                // The composite runs the close command and then the insert, in array order, on the
                // same transaction. Example: with current version 5 and an old value of version 3,
                // the version-3 row is closed and a new row is inserted with version 5.
                return new CompositePersistanceCommand(
                    new ISqlObjectRepositoryPersistanceCommand[]
                    {
                        SqlPropertyUpdateCommand.CreateForCloseVersion(
                            this.databaseProviderFactory,
                            property,
                            oldValue,
                            this.context),
                        SqlPropertyInsertCommand.CreateForConfiguration(
                            this.databaseProviderFactory,
                            property,
                            newValue,
                            this.context.ConfigurationVersionId,
                            this.context)
                    });
            }
        }

        /// <inheritdoc/>
        public ISqlObjectRepositoryPersistanceCommand BuildDeleteObjectCommand(SqlObjectRow @object)
        {
            ValidationHelper.IsNotNull(@object, "object");
            // An object created in the current version is deleted outright. An object from an
            // earlier version is only closed through an update, so the version filters still show
            // it to earlier versions.
            if (@object.Version.Value == this.context.ConfigurationVersionId)
            {
                return SqlObjectDeleteCommand.Create(this.databaseProviderFactory, @object, this.context);
            }
            else
            {
                return SqlObjectUpdateCommand.CreateForCloseVersion(
                    this.databaseProviderFactory,
                    @object,
                    this.context);
            }
        }

        /// <inheritdoc/>
        public ISqlObjectRepositoryPersistanceCommand BuildDeletePropertyCommand(
            SqlPropertyRow property,
            ISqlPropertyValue value)
        {
            ValidationHelper.IsNotNull(property, "property");
            ValidationHelper.IsNotNull(value, "value");
            // For an unversioned value, the decision depends on the owning object's version. If
            // the object belongs to the current version, the value is deleted; otherwise nothing
            // is written and the shared no-op command is returned. A versioned value is deleted if
            // it belongs to the current version and closed if it is older.
            if (!value.Version.HasValue)
            {
                if (property.Object.Version.Value == this.context.ConfigurationVersionId)
                {
                    return SqlPropertyDeleteCommand.Create(this.databaseProviderFactory, property, value, this.context);
                }
                else
                {
                    return ConfigurationSqlObjectRepositoryProviderCommandBuilder.DummyPersistanceCommand.Instance;
                }
            }
            else if (value.Version.Value == this.context.ConfigurationVersionId)
            {
                return SqlPropertyDeleteCommand.Create(this.databaseProviderFactory, property, value, this.context);
            }
            else
            {
                return SqlPropertyUpdateCommand.CreateForCloseVersion(
                    this.databaseProviderFactory,
                    property,
                    value,
                    this.context);
            }
        }

        /// <summary>
        /// A command that writes nothing. Execute only checks that the transaction has an open
        /// connection and then reports one affected row.
        /// </summary>
        private class DummyPersistanceCommand : ISqlObjectRepositoryPersistanceCommand, IDisposable
        {
            /// <summary>
            /// The command holds no state, so one shared instance serves every call, and the
            /// private constructor keeps it the only instance.
            /// </summary>
            private static readonly DummyPersistanceCommand instance = new DummyPersistanceCommand();

            private DummyPersistanceCommand()
            {
            }

            public static DummyPersistanceCommand Instance
            {
                get
                {
                    return instance;
                }
            }

            public int Execute(DbTransaction transaction)
            {
                ValidationHelper.IsNotNull(transaction, "transaction");
                ValidationHelper.IsNotNull(transaction.Connection, "Connection");
                System.Diagnostics.Contracts.ContractReboot.Requires<ArgumentException>(transaction.Connection.State == ConnectionState.Open);
                return 1;
            }

            /// <inheritdoc/>
            public void Dispose()
            {
            }
        }

        /// <summary>
        /// Runs its inner commands in collection order on one transaction and returns the sum of
        /// their affected-row counts. If one command throws, the commands after it do not run.
        /// </summary>
        private class CompositePersistanceCommand : ISqlObjectRepositoryPersistanceCommand, IDisposable
        {
            private System.Collections.Generic.ICollection<ISqlObjectRepositoryPersistanceCommand> innerCommands;

            [System.Diagnostics.Contracts.Pure]
            public CompositePersistanceCommand(
                System.Collections.Generic.ICollection<ISqlObjectRepositoryPersistanceCommand> innerCommands)
            {
                // Rejects a null item; the collection reference is stored as given.
                ValidationHelper.AllItemsAreNotNull(innerCommands, "innerCommands");
                this.innerCommands = innerCommands;
            }

            public int Execute(DbTransaction transaction)
            {
                ValidationHelper.IsNotNull(transaction, "transaction");
                ValidationHelper.IsNotNull(transaction.Connection, "Connection");
                System.Diagnostics.Contracts.ContractReboot.Requires<ArgumentException>(transaction.Connection.State == ConnectionState.Open);
                var changedCount = 0;
                foreach (var innerCommand in this.innerCommands)
                {
                    // Example: a close that affects 1 row followed by an insert that affects 1 row
                    // returns 2.
                    changedCount += innerCommand.Execute(transaction);
                }

                return changedCount;
            }

            /// <inheritdoc/>
            public void Dispose()
            {
                // Setting the field to null after the first call makes a second Dispose call do
                // nothing.
                if (this.innerCommands != null)
                {
                    this.innerCommands.Dispose();
                    this.innerCommands = null;
                }
            }
        }
    }
}
