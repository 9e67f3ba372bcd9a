/*
 * Supplies the table name and column names of the object-property table through a single shared
 * instance. Every member is virtual and the constructor is protected, so a derived description can
 * rename the table or its columns. For example, the insert command takes its table name either
 * from this class or from the user-object-property description. Callers read names through
 * Instance instead of using literals.
 */
using System;
namespace FendaVia.Em2s.Data.Sql
{
    internal class SqlPropertyTableDescription
    {
        #region Constructors

        protected SqlPropertyTableDescription()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Created once when the type initialises and returned by Instance on every access.
        /// </summary>
        private static SqlPropertyTableDescription instance = new();

        public static SqlPropertyTableDescription Instance
        {
            get { return instance; }
        }

        public virtual string IdColumn
        {
            get { return "Id"; }
        }

        public virtual string NameColumn
        {
            get { return "Name"; }
        }

        public virtual string IndexColumn
        {
            get { return "Index"; }
        }

        public virtual string StringValueColumn
        {
            get { return "StringValue"; }
        }

        public virtual string DecimalValueColumn
        {
            get { return "DecimalValue"; }
        }

        public virtual string DateTimeValueColumn
        {
            get { return "DateTimeValue"; }
        }

        public virtual string GeometryValueColumn
        {
            get { return "GeometryValue"; }
        }

        public virtual string GuidValueColumn
        {
            get { return "GuidValue"; }
        }

        public virtual string BinaryValueColumn
        {
            get { return "BinaryValue"; }
        }

        public virtual string ObjectValueColumn
        {
            get { return "ObjectValue"; }
        }

        public virtual string IsInnerObjectColumn
        {
            get { return "IsInnerObject"; }
        }

        public virtual string CollectionValueColumn
        {
            get { return "CollectionValue"; }
        }

        public virtual string ObjectIdColumn
        {
            get { return "ObjectId"; }
        }

        public virtual string CollectionIdColumn
        {
            get { return "CollectionId"; }
        }

        public virtual string TypeColumn
        {
            get { return "Type"; }
        }

        /// <summary>
        /// The table name itself, exposed next to the column names so it can be overridden in the
        /// same way.
        /// </summary>
        public virtual string Name
        {
            get { return "ObjectProperty"; }
        }

        public virtual string StartConfigurationVersionIdColumn
        {
            get { return "StartConfigurationVersionId"; }
        }

        public virtual string EndConfigurationVersionIdColumn
        {
            get { return "EndConfigurationVersionId"; }
        }

        public virtual string SimulationIdColumn
        {
            get { return "SimulationId"; }
        }

        /// <summary>
        /// Returns a new array on each call, so a caller may change it without affecting others. It
        /// lists the table's columns in a fixed order ending with SimulationId and Type; IdColumn
        /// is not included.
        /// </summary>
        public virtual string[] Columns
        {
            get
            {
                return new string[]
                {
                    NameColumn,
                    IndexColumn,
                    StringValueColumn,
                    DecimalValueColumn,
                    DateTimeValueColumn,
                    GeometryValueColumn,
                    GuidValueColumn,
                    BinaryValueColumn,
                    ObjectValueColumn,
                    IsInnerObjectColumn,
                    CollectionValueColumn,
                    ObjectIdColumn,
                    CollectionIdColumn,
                    StartConfigurationVersionIdColumn,
                    EndConfigurationVersionIdColumn,
                    SimulationIdColumn,
                    TypeColumn
                };
            }
        }
        #endregion
    }
}
