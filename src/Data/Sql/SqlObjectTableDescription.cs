/*
 * Names the object table and its columns through virtual properties, with a shared default
 * instance and a protected constructor so subclasses can supply other names.
 */
namespace FendaVia.Em2s.Data.Sql;

internal class SqlObjectTableDescription
{
    private static readonly SqlObjectTableDescription instance = new();

    protected SqlObjectTableDescription()
    {
    }

    public static SqlObjectTableDescription Instance => instance;

    public virtual string IdColumn => "Id";
    public virtual string RootIdColumn => "RootId";
    public virtual string TypeNameColumn => "TypeName";
    public virtual string Name => "Object";
    public virtual string StartConfigurationVersionIdColumn => "StartConfigurationVersionId";
    public virtual string EndConfigurationVersionIdColumn => "EndConfigurationVersionId";

    /// <summary>
    /// Built from the virtual name properties on each read, so overriding one name also changes
    /// this list.
    /// </summary>
    public virtual string[] Columns =>
    [
        IdColumn,
        TypeNameColumn,
        RootIdColumn,
        StartConfigurationVersionIdColumn,
        EndConfigurationVersionIdColumn
    ];
}
