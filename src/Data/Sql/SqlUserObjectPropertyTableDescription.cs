/*
 * Describes the user-scoped property table. It reuses the base property table's column names, adds
 * a user id column and two flag columns, and exposes one shared instance.
 */
namespace FendaVia.Em2s.Data.Sql
{
    internal class SqlUserObjectPropertyTableDescription : SqlPropertyTableDescription
    {
        /// <summary>
        /// Created once, when the type is first used; the private constructor leaves this as the
        /// only instance.
        /// </summary>
        private static readonly SqlUserObjectPropertyTableDescription instance = new SqlUserObjectPropertyTableDescription();

        private SqlUserObjectPropertyTableDescription()
        {
        }

        public static SqlUserObjectPropertyTableDescription Instance
        {
            get { return instance; }
        }

        public override string Name
        {
            get { return "UserObjectProperty"; }
        }

        public string ConflictedColumn
        {
            get { return "Conflicted"; }
        }

        public string FromAutoConfigColumn
        {
            get { return "FromAutoConfig"; }
        }

        public string UserIdColumn
        {
            get { return "UserId"; }
        }

        /// <summary>
        /// A new array is built on every read, so changing it does not affect later reads. It lists
        /// eighteen names: the user id first, then the base property columns, then the Conflicted
        /// and FromAutoConfig columns.
        /// </summary>
        public string[] Columns
        {
            get
            {
                return new string[]
                {
                    this.UserIdColumn,
                    this.NameColumn,
                    this.IndexColumn,
                    this.StringValueColumn,
                    this.DecimalValueColumn,
                    this.DateTimeValueColumn,
                    this.GeometryValueColumn,
                    this.GuidValueColumn,
                    this.BinaryValueColumn,
                    this.ObjectValueColumn,
                    this.IsInnerObjectColumn,
                    this.CollectionValueColumn,
                    this.ObjectIdColumn,
                    this.CollectionIdColumn,
                    this.StartConfigurationVersionIdColumn,
                    this.EndConfigurationVersionIdColumn,
                    this.ConflictedColumn,
                    this.FromAutoConfigColumn,
                };
            }
        }
    }
}
