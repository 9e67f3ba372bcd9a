/*
 * Describes the user-scoped object table with one shared instance: the base object columns plus
 * the user id, Conflicted and FromAutoConfig columns.
 */
namespace FendaVia.Em2s.Data.Sql
{
    internal sealed class SqlUserObjectTableDescription : SqlObjectTableDescription
    {
        private SqlUserObjectTableDescription()
        {
        }

        public static SqlUserObjectTableDescription Instance { get; } = new();

        public override string Name
        {
            get { return "UserObject"; }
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
        /// A new eight-name array is built on every read: the id and user id, the type name, the
        /// root id, the start and end version ids, then the two flag columns.
        /// </summary>
        public string[] Columns
        {
            get
            {
                return new string[]
                {
                    this.IdColumn,
                    this.UserIdColumn,
                    this.TypeNameColumn,
                    this.RootIdColumn,
                    this.StartConfigurationVersionIdColumn,
                    this.EndConfigurationVersionIdColumn,
                    this.ConflictedColumn,
                    this.FromAutoConfigColumn,
                };
            }
        }
    }
}
