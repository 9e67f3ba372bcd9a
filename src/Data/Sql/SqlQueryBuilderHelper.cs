/*
 * Turns an ObjectCriteria into SQL predicates appended to a SqlCommandBuilder, and maps stored
 * property values to columns of the property table. BuildCriteria is the entry point: for each
 * non-empty part of the criteria (object ids, type names, property values including the parent,
 * and a referenced object) it writes AND and delegates to a private builder that writes a
 * predicate or subquery against the user-scoped object and property tables. Property predicates
 * are split into an IN subquery for criteria with values and a NOT EXISTS subquery for null
 * criteria, with parameter indexes continued across both so names never repeat. Two nested
 * visitors back GetColumnValues and GetColumnValuesNull, yielding for each kind of value the
 * columns it occupies, either with its values or set to null.
 */
namespace FendaVia.Em2s.Data.Sql;

using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Reflection;
using NetTopologySuite.IO;

/// <summary>
/// Provides helper methods for the SQL Server object repository provider that construct SQL query specific structures
/// (such as column definitions).
/// </summary>
internal static class SqlQueryBuilderHelper
{
    // Match SQL declaration
    private const byte PrecisionValue = 28;
    /// <summary>
    /// With a precision of 28 and a scale of 15, decimal values hold up to 13 digits before the
    /// point and 15 after. Both are passed with every decimal column value and decimal comparison
    /// parameter in this class.
    /// </summary>
    private const byte ScaleValue = 15;

    // SQL query parameters
    private const string ObjectIdParameter                = "id{0}";
    /// <summary>
    /// The {0} placeholder takes a criterion index, giving names such as typeName1, propertyName0
    /// or propertyValue0, so several criteria in one command get distinct parameter names.
    /// </summary>
    private const string ObjectTypeNameParameter          = "typeName{0}";
    private const string PropertyNameParameter            = "propertyName{0}";
    private const string PropertyValueParameter           = "propertyValue{0}";
    /// <summary>
    /// Written twice in the reference subquery, both times under this one name with the same
    /// referenced id.
    /// </summary>
    private const string ReferenceIdParameter             = "referenceId";
    /// <summary>
    /// Aliases that let the reference subquery join the scoped object table three times: as the
    /// unaliased table, as ComponentObjects and as Root.
    /// </summary>
    private const string ComponentObjectsAlias            = "ComponentObjects";
    private const string RootAlias                        = "Root";
    /// <summary>
    /// Closes the multi-type filter: it names the VALUES rows x(TypeName) and the enclosing derived
    /// table TypenamesCriteria(TypeName), whose column the next constant refers to.
    /// </summary>
    private const string TypeFilterCriteriaFakeTableDeclarationPostfix = "x(TypeName)) TypenamesCriteria(TypeName)";
    private const string TypeFilterCriteriaFakeTableColumnDeclaration = "TypenamesCriteria.Typename";

    /// <summary>
    /// Resolved once, when the class is initialized. BuildCriteria pairs it with a parent id so
    /// that a parent filter is expressed as an ordinary property criterion.
    /// </summary>
    private static readonly PropertyInfo ParentProperty = ReflectionHelper.GetProperty<EntityBase>(p => p.Parent);

    /// <summary>
    /// Builds a criteria that may be used to filter a query.
    /// </summary>
    /// <param name="context">The context used to filter the criteria.</param>
    /// <param name="commandBuilder">The command builder containing the query.</param>
    /// <param name="criteria">The criteria to used to filter the query.</param>
    public static void BuildCriteria(SqlObjectRepositoryProviderContext context, SqlCommandBuilder commandBuilder, ObjectCriteria criteria)
    {
        // Only the builder and the criteria are checked. The context is dereferenced right away to
        // read the current user id, which is handed to every scoped table that the subqueries
        // write.
        ValidationHelper.IsNotNull(commandBuilder, nameof(commandBuilder));
        ValidationHelper.IsNotNull(criteria, nameof(criteria));

        var userIdColumnValue = new SqlColumnValue("userId", DbType.String, context.RepositoryContext.User.UserId);

        // Each block starts with AND, so the caller must already have written a WHERE clause
        // holding at least one condition. Blocks for empty parts of the criteria write nothing.
        if (criteria.ObjectIds.Count > 0)
        {
            commandBuilder.WriteKeyword("AND");

            BuildObjectIdsCriteria(commandBuilder, criteria);

            commandBuilder.WriteLine();
        }

        if (criteria.Types.Count > 0)
        {
            commandBuilder.WriteKeyword("AND");

            BuildObjectTypesCriteria(commandBuilder, criteria);

            commandBuilder.WriteLine();
        }

        // Copied into a new list so that adding the parent criterion leaves criteria.Properties
        // unchanged.
        IList<ObjectPropertyCriteria> propertiesCriteria = [.. criteria.Properties];
        if (criteria.ParentCriteria != null)
        {
            // The parent id becomes one more property criterion on the Parent property. It is then
            // handled like any other criterion, including the null branch when its value is null.
            propertiesCriteria.Add(new(ParentProperty, criteria.ParentCriteria.ParentId));
        }

        if (propertiesCriteria.Count > 0)
        {
            commandBuilder.WriteKeyword("AND");

            Type type;

            // Every property name is resolved against a single type: the first requested type, or
            // EntityBase when no type is requested. For Types = [A, B], names are looked up on A
            // only.
            if (criteria.Types.Count == 0)
            {
                type = typeof(EntityBase);
            }
            else
            {
                type = criteria.Types[0];
            }

            BuildObjectPropertiesCriteria(commandBuilder, type, propertiesCriteria, userIdColumnValue);
        }

        // The reference filter keeps only the objects whose id is returned by the subquery built
        // below.
        if (criteria.ReferenceId != null)
        {
            commandBuilder.WriteKeyword("AND");

            BuildObjectReferencesCriteria(context, commandBuilder, criteria, userIdColumnValue);
        }
    }

    /// <summary>
    /// Columns and values for storing a property value, chosen by its kind through
    /// SqlColumnValuesVisitor.
    /// </summary>
    public static IEnumerable<SqlColumnValue> GetColumnValues(ISqlPropertyValue value)
        => SqlColumnValuesVisitor.GetColumnValues(value);

    /// <summary>
    /// The same columns that GetColumnValues yields for that kind of value, each paired with a null
    /// value.
    /// </summary>
    public static IEnumerable<SqlColumnValue> GetColumnValuesNull(ISqlPropertyValue value)
        => SqlColumnValuesNullVisitor.GetColumnValuesNull(value);

    /// <summary>
    /// Writes Id IN (subquery), where the subquery returns root ids. It starts from the object
    /// whose Id equals the reference id, joins every object sharing its RootId (ComponentObjects),
    /// then the property rows whose ObjectValue points at one of those objects, then the object
    /// owning each such row (Root), and selects Root.RootId.
    /// </summary>
    private static void BuildObjectReferencesCriteria(SqlObjectRepositoryProviderContext context, SqlCommandBuilder commandBuilder, ObjectCriteria criteria, SqlColumnValue userIdColumnValue)
    {
        // We do not load space "Code" object => Do not take inner objects where parent is the Space => start with root object
        commandBuilder.WriteColumn(SqlObjectTableDescription.Instance.IdColumn, SqlObjectTableDescription.Instance.Name);
        commandBuilder.WriteOperator("IN");

        commandBuilder.WriteLine();
        commandBuilder.Indent();
        commandBuilder.WriteOpenParenthesis();

        commandBuilder.WriteLine();
        commandBuilder.Indent();
        commandBuilder.WriteKeyword("SELECT");

        commandBuilder.WriteLine();
        commandBuilder.Indent();
        commandBuilder.WriteColumn(SqlObjectTableDescription.Instance.RootIdColumn, RootAlias);
        commandBuilder.Unindent();

        commandBuilder.WriteLine();
        commandBuilder.WriteKeyword("FROM");

        commandBuilder.WriteLine();
        commandBuilder.Indent();
        commandBuilder.Indent();
        commandBuilder.WriteScopedUserObjectTable(userIdColumnValue);
        commandBuilder.Unindent();

        commandBuilder.WriteLine();
        commandBuilder.WriteKeyword("INNER");

        commandBuilder.WriteKeyword("JOIN");
        commandBuilder.WriteLine();
        commandBuilder.Indent();

        // ComponentObjects widens the match to the whole tree under the referenced object's root,
        // so links to any of its parts count as well.
        commandBuilder.WriteScopedUserObjectTable(userIdColumnValue, ComponentObjectsAlias);
        commandBuilder.Unindent();

        commandBuilder.WriteLine();
        commandBuilder.WriteSpace();
        commandBuilder.WriteKeyword("ON");

        commandBuilder.WriteOpenParenthesis();

        commandBuilder.WriteColumn(SqlObjectTableDescription.Instance.RootIdColumn, SqlObjectTableDescription.Instance.Name);
        commandBuilder.WriteOperator("=");
        commandBuilder.WriteColumn(SqlObjectTableDescription.Instance.RootIdColumn, ComponentObjectsAlias);

        commandBuilder.WriteCloseParenthesis();

        commandBuilder.WriteLine();
        commandBuilder.WriteKeyword("INNER");

        commandBuilder.WriteKeyword("JOIN");
        commandBuilder.WriteLine();
        commandBuilder.Indent();

        // Joined on ObjectValue, so only property rows that store a link to a component object
        // remain.
        commandBuilder.WriteScopedUserObjectPropertyTable(userIdColumnValue);
        commandBuilder.Unindent();

        commandBuilder.WriteLine();
        commandBuilder.WriteSpace();
        commandBuilder.WriteKeyword("ON");

        commandBuilder.WriteOpenParenthesis();

        commandBuilder.WriteColumn(SqlObjectTableDescription.Instance.IdColumn, ComponentObjectsAlias);
        commandBuilder.WriteOperator("=");
        commandBuilder.WriteColumn(SqlPropertyTableDescription.Instance.ObjectValueColumn, SqlPropertyTableDescription.Instance.Name);

        commandBuilder.WriteCloseParenthesis();

        commandBuilder.WriteLine();
        commandBuilder.WriteKeyword("INNER");

        commandBuilder.WriteKeyword("JOIN");
        commandBuilder.WriteLine();
        commandBuilder.Indent();

        commandBuilder.WriteScopedUserObjectTable(userIdColumnValue, RootAlias);
        commandBuilder.Unindent();

        commandBuilder.WriteLine();
        commandBuilder.WriteSpace();
        commandBuilder.WriteKeyword("ON");

        commandBuilder.WriteOpenParenthesis();

        // Root is the object that owns the linking property row. Its RootId is the value the
        // subquery returns.
        commandBuilder.WriteColumn(SqlPropertyTableDescription.Instance.ObjectIdColumn, SqlPropertyTableDescription.Instance.Name);
        commandBuilder.WriteOperator("=");
        commandBuilder.WriteColumn(SqlObjectTableDescription.Instance.IdColumn, RootAlias);

        commandBuilder.WriteCloseParenthesis();
        commandBuilder.WriteOperator("AND");

        commandBuilder.WriteOpenParenthesis();

        // Owners whose root id equals the reference id are dropped, so links coming from within
        // that tree are not reported.
        commandBuilder.WriteColumn(SqlObjectTableDescription.Instance.RootIdColumn, RootAlias);
        commandBuilder.WriteOperator("<>");
        commandBuilder.WriteParameter(ReferenceIdParameter, DbType.Guid, criteria.ReferenceId.Value);

        commandBuilder.WriteCloseParenthesis();

        commandBuilder.WriteLine();
        commandBuilder.Unindent();
        commandBuilder.WriteKeyword("WHERE");

        commandBuilder.WriteLine();
        commandBuilder.Indent();

        commandBuilder.WriteOpenParenthesis();

        // Anchors the whole join to the single object row with the referenced id.
        commandBuilder.WriteColumn(SqlObjectTableDescription.Instance.IdColumn, SqlObjectTableDescription.Instance.Name);
        commandBuilder.WriteOperator("=");
        commandBuilder.WriteParameter(ReferenceIdParameter, DbType.Guid, criteria.ReferenceId.Value);

        commandBuilder.WriteCloseParenthesis();
        commandBuilder.WriteOperator("AND");

        commandBuilder.WriteOpenParenthesis();
        // Only rows with IsInnerObject = 0 are followed. SqlColumnValuesVisitor writes false here
        // for entity references and true for inner objects, so ownership links are excluded.
        commandBuilder.WriteColumn(SqlPropertyTableDescription.Instance.IsInnerObjectColumn, SqlPropertyTableDescription.Instance.Name);

        commandBuilder.WriteOperator("=");
        commandBuilder.Write(0);

        commandBuilder.WriteCloseParenthesis();

        commandBuilder.WriteLine();
        commandBuilder.WriteOperator("AND");
        commandBuilder.WriteSpace();

        // The last condition comes from the context's command builder, written against the
        // property table name. The AND just before it relies on that call writing a condition.
        context.CommandBuilder.FilterProperties(SqlPropertyTableDescription.Instance.Name, commandBuilder);
        commandBuilder.WriteLine();

        commandBuilder.Unindent();
        commandBuilder.Unindent();

        commandBuilder.WriteCloseParenthesis();
        commandBuilder.WriteLine();
    }

    /// <summary>
    /// Splits the criteria by whether the value is null. Criteria with values become an IN subquery
    /// that must match all of them, and null criteria become a NOT EXISTS subquery; the two are
    /// joined with AND when both exist. For example, two valued criteria and one null criterion use
    /// propertyName0, propertyName1 and then propertyName2. An empty list writes nothing, but the
    /// only caller passes at least one criterion.
    /// </summary>
    private static void BuildObjectPropertiesCriteria(SqlCommandBuilder commandBuilder, Type type, IList<ObjectPropertyCriteria> propertiesCriteria, SqlColumnValue userIdColumnValue)
    {
        List<ObjectPropertyCriteria> notNullPropertiesCriteria = new();
        List<ObjectPropertyCriteria> nullPropertiesCriteria = new();

        bool hasNullProperties = false;
        bool hasNotNullProperties = false;

        foreach (var propertyCriteria in propertiesCriteria)
        {
            if (propertyCriteria.Value == null)
            {
                nullPropertiesCriteria.Add(propertyCriteria);
                hasNullProperties = true;
            }
            else
            {
                notNullPropertiesCriteria.Add(propertyCriteria);
                hasNotNullProperties = true;
            }
        }

        if (hasNotNullProperties)
        {
            BuildObjectPropertiesNotNullCriteria(commandBuilder, type, notNullPropertiesCriteria, userIdColumnValue);

            if (hasNullProperties)
            {
                commandBuilder.WriteKeyword("AND");
            }
        }

        if (hasNullProperties)
        {
            // The start index is the number of valued criteria, which continues the parameter
            // numbering of the first subquery.
            BuildObjectPropertiesNullCriteria(commandBuilder, type, nullPropertiesCriteria, notNullPropertiesCriteria.Count, userIdColumnValue);
        }
    }

    /// <summary>
    /// Writes Id IN (SELECT ObjectId FROM properties WHERE c0 OR c1 ... GROUP BY ObjectId HAVING
    /// COUNT(ObjectId) = n). The ORed conditions pick the matching rows, and the count makes every
    /// criterion required. With criteria on two properties, an object passes only with two matching
    /// rows, one for each, as long as it has at most one row per property name.
    /// </summary>
    private static void BuildObjectPropertiesNotNullCriteria(SqlCommandBuilder commandBuilder, Type type, IList<ObjectPropertyCriteria> propertiesCriteria, SqlColumnValue userIdColumnValue)
    {
        // SELECT ObjectId FROM Property INNER ON PropertyName = ... WHERE ... GROUP BY ObjectId HAVING COUNT(ObjectId) = X
        commandBuilder.WriteColumn(SqlObjectTableDescription.Instance.IdColumn, SqlObjectTableDescription.Instance.Name);
        commandBuilder.WriteOperator("IN");

        commandBuilder.WriteLine();
        commandBuilder.Indent();
        commandBuilder.WriteOpenParenthesis();

        commandBuilder.WriteLine();
        commandBuilder.Indent();
        commandBuilder.WriteKeyword("SELECT");

        commandBuilder.WriteLine();
        commandBuilder.Indent();
        commandBuilder.WriteColumn(SqlPropertyTableDescription.Instance.ObjectIdColumn, SqlPropertyTableDescription.Instance.Name);
        commandBuilder.Unindent();

        commandBuilder.WriteLine();
        commandBuilder.WriteKeyword("FROM");
        commandBuilder.WriteLine();

        commandBuilder.Indent();
        commandBuilder.WriteScopedUserObjectPropertyTable(userIdColumnValue);
        commandBuilder.WriteLine();
        commandBuilder.Unindent();

        commandBuilder.WriteKeyword("WHERE");
        commandBuilder.WriteLine();

        commandBuilder.Indent();

        // OR goes between criteria and not after the last one. The loop index is also the
        // parameter index.
        for (int i = 0; i < propertiesCriteria.Count; i++)
        {
            BuildObjectPropertyCriteria(commandBuilder, type, propertiesCriteria[i], i);

            if (i == propertiesCriteria.Count - 1)
            {
                break;
            }

            commandBuilder.WriteLine();
            commandBuilder.WriteKeyword("OR");
        }
        commandBuilder.Unindent();

        commandBuilder.WriteLine();
        commandBuilder.WriteKeyword("GROUP BY");
        commandBuilder.WriteLine();

        commandBuilder.Indent();
        commandBuilder.WriteColumn(SqlPropertyTableDescription.Instance.ObjectIdColumn, SqlPropertyTableDescription.Instance.Name);
        commandBuilder.Unindent();

        commandBuilder.WriteLine();
        commandBuilder.WriteKeyword("HAVING");
        commandBuilder.WriteLine();

        commandBuilder.Indent();
        commandBuilder.WriteKeyword("COUNT");
        commandBuilder.WriteOpenParenthesis();

        commandBuilder.WriteColumn(SqlPropertyTableDescription.Instance.ObjectIdColumn, SqlPropertyTableDescription.Instance.Name);
        commandBuilder.WriteCloseParenthesis();
        commandBuilder.WriteOperator("=");

        // Counts the criteria that have a value. The caller passes only such criteria, so this
        // equals propertiesCriteria.Count.
        commandBuilder.Write(propertiesCriteria.Count(p => p.Value != null));

        commandBuilder.WriteLine();
        commandBuilder.Unindent();

        commandBuilder.Unindent();
        commandBuilder.WriteCloseParenthesis();

        commandBuilder.WriteLine();
        commandBuilder.Unindent();
    }

    /// <summary>
    /// Writes NOT EXISTS (SELECT ObjectId FROM properties WHERE ObjectId = Id AND (c0 OR c1 ...)),
    /// keeping objects that have no property row with any of the given names. Because null criteria
    /// compare only the name, a missing row is what counts as a null value.
    /// </summary>
    private static void BuildObjectPropertiesNullCriteria(SqlCommandBuilder commandBuilder, Type type, IList<ObjectPropertyCriteria> propertiesCriteria, int startPropertyIndex, SqlColumnValue userIdColumnValue)
    {
        // SELECT ... WHERE NOT EXISTS (SELECT ... FROM Property WHERE ObjectId = Id AND ... (null props) OR ... (not null props))
        commandBuilder.WriteKeyword("NOT EXISTS");

        commandBuilder.WriteLine();
        commandBuilder.Indent();
        commandBuilder.WriteOpenParenthesis();

        commandBuilder.WriteLine();
        commandBuilder.Indent();
        commandBuilder.WriteKeyword("SELECT");

        commandBuilder.WriteLine();
        commandBuilder.Indent();
        commandBuilder.WriteColumn(SqlPropertyTableDescription.Instance.ObjectIdColumn, SqlPropertyTableDescription.Instance.Name);
        commandBuilder.Unindent();

        commandBuilder.WriteLine();
        commandBuilder.WriteKeyword("FROM");

        commandBuilder.WriteLine();
        commandBuilder.Indent();
        commandBuilder.WriteScopedUserObjectPropertyTable(userIdColumnValue);
        commandBuilder.WriteLine();
        commandBuilder.Unindent();

        commandBuilder.WriteKeyword("WHERE");
        commandBuilder.WriteLine();

        commandBuilder.Indent();

        commandBuilder.WriteOpenParenthesis();
        // Correlates the subquery with the outer row through the unaliased object table's Id.
        commandBuilder.WriteColumn(SqlPropertyTableDescription.Instance.ObjectIdColumn, SqlPropertyTableDescription.Instance.Name);
        commandBuilder.WriteOperator("=");
        commandBuilder.WriteColumn(SqlObjectTableDescription.Instance.IdColumn, SqlObjectTableDescription.Instance.Name);
        commandBuilder.WriteCloseParenthesis();
        commandBuilder.WriteLine();

        commandBuilder.WriteOperator("AND");
        commandBuilder.WriteOpenParenthesis();

        for (int i = 0; i < propertiesCriteria.Count; i++)
        {
            // Offset so these parameter names follow those already used by the valued subquery in
            // the same command.
            BuildObjectPropertyCriteria(commandBuilder, type, propertiesCriteria[i], startPropertyIndex + i);

            if (i == propertiesCriteria.Count - 1)
            {
                break;
            }

            commandBuilder.WriteLine();
            commandBuilder.WriteOperator("OR");
        }

        commandBuilder.WriteCloseParenthesis();

        commandBuilder.Unindent();

        commandBuilder.WriteLine();
        commandBuilder.Unindent();
        commandBuilder.WriteCloseParenthesis();

        commandBuilder.WriteLine();
        commandBuilder.Unindent();
    }

    private static void BuildObjectPropertyCriteria(SqlCommandBuilder commandBuilder, Type type, ObjectPropertyCriteria propertyCriteria, int propertyIndex)
    {
        PropertyInfo property = ReflectionHelper.GetPropertyFromDataMemberName(type, propertyCriteria.Name);

        commandBuilder.WriteOpenParenthesis();
        commandBuilder.WriteOpenParenthesis();

        commandBuilder.WriteColumn(SqlPropertyTableDescription.Instance.NameColumn, SqlPropertyTableDescription.Instance.Name);
        commandBuilder.WriteOperator("=");
        commandBuilder.WriteParameter(StringHelper.FormatCurrentCulture(PropertyNameParameter, propertyIndex), DbType.String, property.Name);

        commandBuilder.WriteCloseParenthesis();

        object value = propertyCriteria.Value;
        if (value != null)
        {
            commandBuilder.WriteOperator("AND");

            commandBuilder.WriteOpenParenthesis();

            var @operator = propertyCriteria.Operator;
            // Nullable wrappers are removed, so an int? property counts as numeric. The first test
            // that matches picks both the value column and the DbType.
            var propertyType = ReflectionHelper.GetNonNullableType(property.PropertyType);

            if (TypeHelper.IsNumeric(propertyType))
            {
                BuildObjectPropertyValueCriteria(commandBuilder, SqlPropertyTableDescription.Instance.DecimalValueColumn, @operator, value, DbType.Decimal, propertyIndex, PrecisionValue, ScaleValue);
            }
            else if (propertyType.IsEnum)
            {
                // Enums are compared in the decimal column, so the value is converted to its
                // numeric value: a member whose underlying value is 3 is compared as 3m.
                value = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                BuildObjectPropertyValueCriteria(commandBuilder, SqlPropertyTableDescription.Instance.DecimalValueColumn, @operator, value, DbType.Decimal, propertyIndex, PrecisionValue, ScaleValue);
            }
            else if (TypeHelper.IsEntityReference(propertyType))
            {
                // Entity references are matched on the linked object's id stored in the object
                // value column.
                BuildObjectPropertyValueCriteria(commandBuilder, SqlPropertyTableDescription.Instance.ObjectValueColumn, @operator, value, DbType.Guid, propertyIndex);
            }
            else if (TypeHelper.IsString(propertyType))
            {
                BuildObjectPropertyValueCriteria(commandBuilder, SqlPropertyTableDescription.Instance.StringValueColumn, @operator, value, DbType.String, propertyIndex);
            }
            else if (TypeHelper.IsGuid(propertyType))
            {
                BuildObjectPropertyValueCriteria(commandBuilder, SqlPropertyTableDescription.Instance.GuidValueColumn, @operator, value, DbType.Guid, propertyIndex);
            }
            else if (TypeHelper.IsDateTime(propertyType))
            {
                // The cast requires a DateTime value. The DateTimeOffset constructor takes the
                // offset from its Kind, zero for Utc and the local offset otherwise.
                value = new DateTimeOffset((DateTime)value);
                BuildObjectPropertyValueCriteria(commandBuilder, SqlPropertyTableDescription.Instance.DateTimeValueColumn, @operator, value, DbType.DateTimeOffset, propertyIndex);
            }
            else
            {
                // Property types that none of the tests accept cannot be used in a criterion.
                throw new NotSupportedException(
                    StringHelper.FormatCurrentCulture(SqlResources.PropertyQueryValueTypeNotSupported, property.Name, property.PropertyType));
            }

            commandBuilder.WriteCloseParenthesis();
        }

        commandBuilder.WriteCloseParenthesis();
    }

    /// <summary>
    /// Overload for non-decimal columns. It passes a precision and scale of 0, which are forwarded
    /// unchanged to the parameter.
    /// </summary>
    private static void BuildObjectPropertyValueCriteria(
        SqlCommandBuilder commandBuilder,
        string columnName,
        ObjectPropertyOperatorCriteria @operator,
        object value,
        DbType valueType,
        int propertyIndex)
    {
        BuildObjectPropertyValueCriteria(commandBuilder, columnName, @operator, value, valueType, propertyIndex, 0, 0);
    }

    private static void BuildObjectPropertyValueCriteria(
        SqlCommandBuilder commandBuilder,
        string columnName,
        ObjectPropertyOperatorCriteria @operator,
        object value,
        DbType valueType,
        int propertyIndex,
        byte precision,
        byte scale)
    {
        commandBuilder.WriteColumn(columnName, SqlPropertyTableDescription.Instance.Name);

        if (@operator == ObjectPropertyOperatorCriteria.Equal)
        {
            commandBuilder.WriteOperator("=");
            commandBuilder.WriteParameter(StringHelper.FormatCurrentCulture(PropertyValueParameter, propertyIndex), valueType, value, precision, scale);
        }
        else
        {
            commandBuilder.WriteOperator("LIKE");
            commandBuilder.WriteParameter(StringHelper.FormatCurrentCulture(PropertyValueParameter, propertyIndex), valueType, StringHelper.FormatCurrentCulture("%{0}%", value), precision, scale);
        }
    }

    /// <summary>
    /// Called only when at least one id is present.
    /// </summary>
    private static void BuildObjectIdsCriteria(SqlCommandBuilder commandBuilder, ObjectCriteria criteria)
    {
        commandBuilder.WriteColumn(SqlObjectTableDescription.Instance.IdColumn, SqlObjectTableDescription.Instance.Name);

        if (criteria.ObjectIds.Count == 1)
        {
            commandBuilder.WriteOperator("=");
            // A single id is bound as the parameter id0.
            commandBuilder.WriteParameter(StringHelper.FormatInvariantCulture(ObjectIdParameter, 0), DbType.Guid, criteria.ObjectIds[0]);
        }
        else
        {
            commandBuilder.WriteOperator("IN");
            commandBuilder.WriteOpenParenthesis();
            commandBuilder.Write("'");
            // Several ids are each formatted with the invariant culture and written as quoted
            // literals inside IN (...), so the number of parameters does not grow with the list.
            commandBuilder.Write(Convert.ToString(criteria.ObjectIds[0], CultureInfo.InvariantCulture));
            commandBuilder.Write("'");

            for (int i = 1; i < criteria.ObjectIds.Count; i++)
            {
                commandBuilder.WriteColumnSeparator();
                commandBuilder.Write("'");
                commandBuilder.Write(Convert.ToString(criteria.ObjectIds[i], CultureInfo.InvariantCulture));
                commandBuilder.Write("'");
            }

            commandBuilder.WriteCloseParenthesis();
        }
    }

    /// <summary>
    /// Short type names from ReflectionHelper are what gets compared with the stored type name
    /// column.
    /// </summary>
    private static void BuildObjectTypesCriteria(SqlCommandBuilder commandBuilder, ObjectCriteria criteria)
    {
        BuildTypeAsSelectFromValues(
            commandBuilder,
            SqlObjectTableDescription.Instance.TypeNameColumn,
            ObjectTypeNameParameter,
            [.. criteria.Types.Select(t => ReflectionHelper.GetShortTypeName(t))]
        );

    }

    private static void BuildTypeAsSelectFromValues(SqlCommandBuilder commandBuilder, string column, string parameterFormat, IReadOnlyList<string> typenames)
    {
        if (typenames.Count == 0)
        {
            return;
        }

        if (typenames.Count == 1)
        {
            commandBuilder.WriteColumn(column, SqlObjectTableDescription.Instance.Name);
            if (typenames.Count == 1)
            {
                commandBuilder.WriteOperator("=");
                commandBuilder.WriteParameter(StringHelper.FormatInvariantCulture(parameterFormat, 0), DbType.String, typenames[0]);
            }
        }
        else
        {
            commandBuilder.WriteOperator("EXISTS");
            commandBuilder.WriteSpace();
            commandBuilder.WriteOpenParenthesis();
            commandBuilder.WriteKeyword("SELECT");
            commandBuilder.WriteSpace();
            commandBuilder.Write(1);
            commandBuilder.WriteSpace();

            commandBuilder.WriteKeyword("FROM");
            commandBuilder.WriteOpenParenthesis();
            commandBuilder.WriteKeyword("SELECT");
            commandBuilder.WriteSpace();
            commandBuilder.Write(SqlObjectTableDescription.Instance.TypeNameColumn);
            commandBuilder.WriteSpace();

            commandBuilder.WriteKeyword("FROM");
            commandBuilder.WriteSpace();
            commandBuilder.WriteOpenParenthesis();
            commandBuilder.WriteKeyword("VALUES");
            commandBuilder.WriteSpace();
            // Each name becomes a one-column VALUES row bound to parameter index i, with
            // separators only between rows.
            for (int i = 0; i < typenames.Count; i++)
            {
                commandBuilder.WriteOpenParenthesis();
                commandBuilder.WriteParameter(StringHelper.FormatInvariantCulture(parameterFormat, i), DbType.String, typenames[i]);
                commandBuilder.WriteCloseParenthesis();
                if (i < typenames.Count - 1)
                {
                    commandBuilder.WriteColumnSeparator();
                }
            }

            commandBuilder.WriteCloseParenthesis();
            commandBuilder.WriteSpace();

            commandBuilder.Write(TypeFilterCriteriaFakeTableDeclarationPostfix);
            commandBuilder.WriteSpace();
            commandBuilder.WriteKeyword("WHERE");
            commandBuilder.WriteSpace();
            // Correlates the EXISTS test with the outer object row's type name column.
            commandBuilder.WriteColumn(column, SqlObjectTableDescription.Instance.Name);
            commandBuilder.WriteOperator("=");
            commandBuilder.Write(TypeFilterCriteriaFakeTableColumnDeclaration);
            commandBuilder.WriteCloseParenthesis();
        }
    }

    /// <summary>
    /// Maps each kind of property value to the property-table columns it occupies and the values to
    /// store there, yielding one SqlColumnValue per column. A single shared instance is used
    /// through the static field.
    /// </summary>
    private sealed class SqlColumnValuesVisitor
        : ISqlPropertyValueVisitor<IEnumerable<SqlColumnValue>>
    {
        private static readonly SqlColumnValuesVisitor visitor = new();
        private static readonly SqlServerBytesWriter geometryWriter = new();

        /// <summary>
        /// Private, so the static instance is the only one.
        /// </summary>
        private SqlColumnValuesVisitor()
        {
        }

        /// <summary>
        /// Accept calls back the Visit overload that matches the value's runtime type.
        /// </summary>
        public static IEnumerable<SqlColumnValue> GetColumnValues(ISqlPropertyValue value)
            => value.Accept(visitor);

        public IEnumerable<SqlColumnValue> Visit(SqlPropertyBinaryValue value)
        {
            // Like every Visit method here, this is an iterator, so the null check runs when the
            // sequence is first enumerated, not when Visit is called.
            ValidationHelper.IsNotNull(value, nameof(value));

            yield return new SqlColumnValue(
                SqlPropertyTableDescription.Instance.BinaryValueColumn,
                DbType.Binary,
                value.Value);
        }

        public IEnumerable<SqlColumnValue> Visit(SqlPropertyCollectionValue collection)
        {
            ValidationHelper.IsNotNull(collection, nameof(collection));

            // A collection fills three columns: its id in the collection column, its element count
            // as a decimal, and its hash code in the string column. For three elements, the
            // decimal column holds 3.
            yield return new SqlColumnValue(
                SqlPropertyTableDescription.Instance.CollectionValueColumn,
                DbType.Guid,
                collection.Id);

            yield return new SqlColumnValue(
                SqlPropertyTableDescription.Instance.DecimalValueColumn,
                DbType.Decimal,
                Convert.ToDecimal(collection.Values.Count),
                PrecisionValue,
                ScaleValue);

            yield return new SqlColumnValue(
                SqlPropertyTableDescription.Instance.StringValueColumn,
                DbType.String,
                collection.HashCode);
        }

        public IEnumerable<SqlColumnValue> Visit(SqlPropertyDateTimeValue value)
        {
            ValidationHelper.IsNotNull(value, nameof(value));

            yield return new SqlColumnValue(
                SqlPropertyTableDescription.Instance.DateTimeValueColumn,
                DbType.DateTimeOffset,
                value.Value);
        }

        public IEnumerable<SqlColumnValue> Visit(SqlPropertyDecimalValue value)
        {
            ValidationHelper.IsNotNull(value, nameof(value));

            yield return new SqlColumnValue(
                SqlPropertyTableDescription.Instance.DecimalValueColumn,
                DbType.Decimal,
                value.Value,
                PrecisionValue,
                ScaleValue);
        }

        public IEnumerable<SqlColumnValue> Visit(SqlPropertyEntityReferenceValue value)
        {
            ValidationHelper.IsNotNull(value, nameof(value));

            yield return new SqlColumnValue(
                SqlPropertyTableDescription.Instance.ObjectValueColumn,
                DbType.Guid,
                value.Id);

            // False marks a plain reference, which the reference subquery follows through its
            // IsInnerObject = 0 filter.
            yield return new SqlColumnValue(
                SqlPropertyTableDescription.Instance.IsInnerObjectColumn,
                DbType.Boolean,
                false);
        }

        public IEnumerable<SqlColumnValue> Visit(SqlPropertyGeometryValue value)
        {
            ValidationHelper.IsNotNull(value, nameof(value));

            // SqlServerBytesWriter serializes the geometry into SQL Server's binary geometry
            // format. One static writer is reused for every call.
            byte[] buffer = geometryWriter.Write(value.Value);

            yield return new SqlColumnValue(
                SqlPropertyTableDescription.Instance.GeometryValueColumn,
                DbType.Binary,
                buffer);
        }

        public IEnumerable<SqlColumnValue> Visit(SqlPropertyGuidValue value)
        {
            ValidationHelper.IsNotNull(value, nameof(value));

            yield return new SqlColumnValue(
                SqlPropertyTableDescription.Instance.GuidValueColumn,
                DbType.Guid,
                value.Value);
        }

        public IEnumerable<SqlColumnValue> Visit(SqlPropertyInnerObjectValue innerObject)
        {
            ValidationHelper.IsNotNull(innerObject, nameof(innerObject));

            yield return new SqlColumnValue(
                SqlPropertyTableDescription.Instance.ObjectValueColumn,
                DbType.Guid,
                innerObject.Object.Id);

            // True marks an owned inner object, which the reference subquery leaves out.
            yield return new SqlColumnValue(
                SqlPropertyTableDescription.Instance.IsInnerObjectColumn,
                DbType.Boolean,
                true);
        }

        public IEnumerable<SqlColumnValue> Visit(SqlPropertyStringValue value)
        {
            ValidationHelper.IsNotNull(value, nameof(value));

            yield return new SqlColumnValue(
                SqlPropertyTableDescription.Instance.StringValueColumn,
                DbType.String,
                value.Value);
        }
    }

    /// <summary>
    /// Mirrors SqlColumnValuesVisitor: for each kind of value it yields the same columns with null
    /// values, so the columns a value of that kind would use can be cleared. Only the runtime type
    /// of the value matters, since none of its contents are read.
    /// </summary>
    private sealed class SqlColumnValuesNullVisitor
        : ISqlPropertyValueVisitor<IEnumerable<SqlColumnValue>>
    {
        private static readonly SqlColumnValuesNullVisitor visitor = new();

        private SqlColumnValuesNullVisitor()
        {
        }

        public static IEnumerable<SqlColumnValue> GetColumnValuesNull(ISqlPropertyValue value)
            => value.Accept(visitor);

        public IEnumerable<SqlColumnValue> Visit(SqlPropertyBinaryValue value)
        {
            ValidationHelper.IsNotNull(value, nameof(value));

            yield return new SqlColumnValue(
                SqlPropertyTableDescription.Instance.BinaryValueColumn,
                DbType.Binary,
                null);
        }

        public IEnumerable<SqlColumnValue> Visit(SqlPropertyCollectionValue collection)
        {
            ValidationHelper.IsNotNull(collection, nameof(collection));

            yield return new SqlColumnValue(
                SqlPropertyTableDescription.Instance.CollectionValueColumn,
                DbType.Guid,
                null);

            // The null decimal keeps the same precision and scale as the non-null decimal values.
            yield return new SqlColumnValue(
                SqlPropertyTableDescription.Instance.DecimalValueColumn,
                DbType.Decimal,
                null,
                PrecisionValue,
                ScaleValue);

            yield return new SqlColumnValue(
                SqlPropertyTableDescription.Instance.StringValueColumn,
                DbType.String,
                null);
        }

        public IEnumerable<SqlColumnValue> Visit(SqlPropertyDateTimeValue value)
        {
            ValidationHelper.IsNotNull(value, nameof(value));

            yield return new SqlColumnValue(
                SqlPropertyTableDescription.Instance.DateTimeValueColumn,
                DbType.DateTimeOffset,
                null);
        }

        public IEnumerable<SqlColumnValue> Visit(SqlPropertyDecimalValue value)
        {
            ValidationHelper.IsNotNull(value, nameof(value));

            yield return new SqlColumnValue(
                SqlPropertyTableDescription.Instance.DecimalValueColumn,
                DbType.Decimal,
                null,
                PrecisionValue,
                ScaleValue);
        }

        public IEnumerable<SqlColumnValue> Visit(SqlPropertyEntityReferenceValue value)
        {
            ValidationHelper.IsNotNull(value, nameof(value));

            yield return new SqlColumnValue(
                SqlPropertyTableDescription.Instance.ObjectValueColumn,
                DbType.Guid,
                null);

            // IsInnerObject is cleared together with the object id, for references and inner
            // objects alike.
            yield return new SqlColumnValue(
                SqlPropertyTableDescription.Instance.IsInnerObjectColumn,
                DbType.Boolean,
                null);
        }

        public IEnumerable<SqlColumnValue> Visit(SqlPropertyGeometryValue value)
        {
            ValidationHelper.IsNotNull(value, nameof(value));

            yield return new SqlColumnValue(
                SqlPropertyTableDescription.Instance.GeometryValueColumn,
                DbType.Object,
                null);
        }

        public IEnumerable<SqlColumnValue> Visit(SqlPropertyGuidValue value)
        {
            ValidationHelper.IsNotNull(value, nameof(value));

            yield return new SqlColumnValue(
                SqlPropertyTableDescription.Instance.GuidValueColumn,
                DbType.Guid,
                null);
        }

        public IEnumerable<SqlColumnValue> Visit(SqlPropertyInnerObjectValue innerObject)
        {
            ValidationHelper.IsNotNull(innerObject, nameof(innerObject));

            yield return new SqlColumnValue(
                SqlPropertyTableDescription.Instance.ObjectValueColumn,
                DbType.Guid,
                null);

            yield return new SqlColumnValue(
                SqlPropertyTableDescription.Instance.IsInnerObjectColumn,
                DbType.Boolean,
                null);
        }

        public IEnumerable<SqlColumnValue> Visit(SqlPropertyStringValue value)
        {
            ValidationHelper.IsNotNull(value, nameof(value));

            yield return new SqlColumnValue(
                SqlPropertyTableDescription.Instance.StringValueColumn,
                DbType.String,
                null);
        }
    }
}
