namespace FendaVia.Em2s.Data.Sql
{
    /// <summary>
    /// Represents the description of the record version table.
    /// </summary>
    internal class SqlConfigurationVersionTableDescription
    {
        /// <summary>
        /// This description is a stateless singleton; the values are fixed names in the em2s
        /// schema.
        /// </summary>
        private static readonly SqlConfigurationVersionTableDescription instance =
            new SqlConfigurationVersionTableDescription();

        private SqlConfigurationVersionTableDescription()
        {
        }

        /// <summary>
        /// Gets the only instance of class <see cref="SqlConfigurationVersionTableDescription"/>
        /// </summary>
        public static SqlConfigurationVersionTableDescription Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Gets the table schema.
        /// </summary>
        public string Schema
        {
            get
            {
                return "em2s";
            }
        }

        /// <summary>
        /// Gets the table name.
        /// </summary>
        public string Name
        {
            get
            {
                return "ConfigurationVersion";
            }
        }

        /// <summary>
        /// Gets the identifier column.
        /// </summary>
        public string IdColumn
        {
            get
            {
                return "Id";
            }
        }

        /// <summary>
        /// Gets the end date column.
        /// </summary>
        public string EndDateColumn
        {
            get
            {
                return "EndDate";
            }
        }
    }
}
