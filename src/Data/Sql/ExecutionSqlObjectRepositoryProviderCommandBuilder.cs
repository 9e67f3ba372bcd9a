/*
 * Produces SQL filters and persistence commands for execution data. Objects are filtered by
 * configuration version, while properties are scoped by type and by the context's SimulationId
 * instead. FilterObjects and FilterProperties append WHERE fragments to a caller's
 * SqlCommandBuilder. Insert and update delegate to the simulation variants of the shared command
 * types, passing SimulationId. Both delete methods are implemented explicitly and throw
 * NotSupportedException after checking their arguments.
 */
using System;
using System.Data;
using System.Data.Common;
using FendaVia.Em2s.Data;

namespace FendaVia.Em2s.Data.Sql
{
    /// <summary>
    /// Represents a repository command builder associated with execution data.
    /// </summary>
    internal sealed class ExecutionSqlObjectRepositoryProviderCommandBuilder
        : ISqlObjectRepositoryProviderCommandBuilder
    {
        /// <summary>
        /// Same parameter names as the configuration builder; within one object filter, the version
        /// parameter is written twice with the same value.
        /// </summary>
        private const string ConfigurationVersionIdParameter = "configurationVersionId";
        private const string SimulationIdParameter = "simulationId";
        /// <summary>
        /// Literal type value that marks simulation properties, distinct from the value the
        /// configuration builder filters on.
        /// </summary>
        private const byte SimulationPropertyTypeId = 1;
        private readonly SqlObjectTableDescription objectTableDescription;
        private readonly SqlPropertyTableDescription propertyTableDescription;
        private readonly ObjectRepositoryContext context;
        private readonly DbProviderFactory databaseProviderFactory;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ExecutionSqlObjectRepositoryProviderCommandBuilder"/>
        ///  class.
        /// </summary>
        /// <param name="databaseProviderFactory">
        /// The <see cref="DbProviderFactory"/> to use.
        /// </param>
        /// <param name="context">
        /// The <see cref="ObjectRepositoryContext"/> to use.
        /// </param>
        [System.Diagnostics.Contracts.Pure]
        public ExecutionSqlObjectRepositoryProviderCommandBuilder(
            DbProviderFactory databaseProviderFactory,
            ObjectRepositoryContext context)
        {
            ValidationHelper.IsNotNull(databaseProviderFactory, "databaseProviderFactory");
            ValidationHelper.IsNotNull(context, "context");
            // A context that is not in execution mode is rejected, so every method can rely on the
            // context's SimulationId.
            ValidationHelper.IsTrue<ArgumentException>(context.IsExecution, "IsExecution");
            this.context = context;
            this.databaseProviderFactory = databaseProviderFactory;
            this.propertyTableDescription = SqlPropertyTableDescription.Instance;
            this.objectTableDescription = SqlObjectTableDescription.Instance;
        }

        /// <inheritdoc/>
        public void FilterObjects(string tableName, SqlCommandBuilder commandBuilder)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(tableName, "tableName");
            ValidationHelper.IsNotNull(commandBuilder, "commandBuilder");
            // Writes ((Start IS NULL AND End IS NULL) OR (Start <= @v AND (End IS NULL OR @v <=
            // End))). Objects with neither bound are always visible; all others follow the
            // configuration version window. Example with version 4: start null and end null
            // passes, start 2 and end 3 is excluded, and start 2 and end 4 passes.
            commandBuilder.WriteOpenParenthesis();
            commandBuilder.WriteOpenParenthesis();
            commandBuilder.WriteOpenParenthesis();
            commandBuilder.WriteColumn(this.objectTableDescription.StartConfigurationVersionIdColumn, tableName);
            commandBuilder.WriteKeyword("IS NULL");
            commandBuilder.WriteCloseParenthesis();
            commandBuilder.WriteOperator("AND");
            commandBuilder.WriteOpenParenthesis();
            commandBuilder.WriteColumn(this.objectTableDescription.EndConfigurationVersionIdColumn, tableName);
            commandBuilder.WriteKeyword("IS NULL");
            commandBuilder.WriteCloseParenthesis();
            commandBuilder.WriteCloseParenthesis();
            commandBuilder.WriteLine();
            commandBuilder.WriteOperator("OR");
            commandBuilder.WriteOpenParenthesis();
            commandBuilder.WriteOpenParenthesis();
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
            commandBuilder.WriteCloseParenthesis();
            commandBuilder.WriteCloseParenthesis();
        }

        /// <inheritdoc/>
        public void FilterProperties(string tableName, SqlCommandBuilder commandBuilder)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(tableName, "tableName");
            ValidationHelper.IsNotNull(commandBuilder, "commandBuilder");
            // Writes ((Type = 1) AND (SimulationId IS NULL)), or the same with SimulationId =
            // @simulationId when an id is set. No version condition is applied to properties.
            commandBuilder.WriteOpenParenthesis();
            commandBuilder.WriteOpenParenthesis();
            commandBuilder.WriteColumn(this.propertyTableDescription.TypeColumn, tableName);
            commandBuilder.WriteOperator("=");
            commandBuilder.Write(SimulationPropertyTypeId);
            commandBuilder.WriteCloseParenthesis();
            commandBuilder.WriteLine();
            commandBuilder.WriteOperator("AND");
            commandBuilder.WriteOpenParenthesis();
            commandBuilder.WriteColumn(this.propertyTableDescription.SimulationIdColumn, tableName);
            // Comparing with NULL is never true in SQL, so a missing SimulationId needs IS NULL
            // instead of a bound parameter.
            if (!this.context.SimulationId.HasValue)
            {
                commandBuilder.WriteKeyword("IS NULL");
            }
            else
            {
                commandBuilder.WriteOperator("=");
                commandBuilder.WriteParameter(SimulationIdParameter, DbType.Int32, this.context.SimulationId.Value);
            }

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
        public ISqlObjectRepositoryPersistanceCommand BuildInsertPropertyCommand(
            SqlPropertyRow property,
            ISqlPropertyValue value)
        {
            ValidationHelper.IsNotNull(property, "property");
            ValidationHelper.IsNotNull(value, "value");
            // Unlike the configuration builder, no version id or context is passed; the row is
            // tied only to the simulation id, which may be null.
            return SqlPropertyInsertCommand.CreateForSimulation(
                this.databaseProviderFactory,
                property,
                value,
                this.context.SimulationId);
        }

        /// <inheritdoc/>
        public ISqlObjectRepositoryPersistanceCommand BuildUpdateObjectCommand(SqlObjectRow oldObject, SqlObjectRow newObject)
        {
            ValidationHelper.IsNotNull(oldObject, "oldObject");
            ValidationHelper.IsNotNull(newObject, "newObject");
            // The old object is only checked for null. The update is built from the new object
            // alone, with no version test.
            return SqlObjectUpdateCommand.Create(this.databaseProviderFactory, newObject, this.context);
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
            // Property updates always happen in place; no version history is kept.
            return SqlPropertyUpdateCommand.CreateForSimulation(
                this.databaseProviderFactory,
                property,
                oldValue,
                newValue,
                this.context.SimulationId);
        }

        /// <inheritdoc/>
        ISqlObjectRepositoryPersistanceCommand ISqlObjectRepositoryProviderCommandBuilder.BuildDeleteObjectCommand(
            SqlObjectRow @object)
        {
            // Both arguments are validated before the operation is refused, so the validation
            // helper reports a null argument first.
            ValidationHelper.IsNotNull(@object, "object");
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        ISqlObjectRepositoryPersistanceCommand ISqlObjectRepositoryProviderCommandBuilder.
            BuildDeletePropertyCommand(SqlPropertyRow property, ISqlPropertyValue value)
        {
            // Same order as the object delete: argument checks first, then NotSupportedException
            // for every call.
            ValidationHelper.IsNotNull(property, "property");
            ValidationHelper.IsNotNull(value, "value");
            throw new NotSupportedException();
        }
    }
}
