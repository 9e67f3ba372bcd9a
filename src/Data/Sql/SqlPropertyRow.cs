/*
 * Holds one named property of an object row together with its loaded or pending value. The name is
 * fixed at construction, while the owning object and the value are assigned later.
 */
using System.Diagnostics.CodeAnalysis;
namespace FendaVia.Em2s.Data.Sql
{
    internal sealed class SqlPropertyRow
    {
        #region Constructors

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Reviewed.")]
        public SqlPropertyRow(string name)
        {
            ValidationHelper.IsNotNull(name, nameof(name));

            this.name = name;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Only code in the same assembly can set this; the insert command reads its Id as the
        /// ObjectId column.
        /// </summary>
        public SqlObjectRow Object { get; internal set; }

        public string Name
        {
            get { return name; }
        }
        private readonly string name;

        public ISqlPropertyValue Value { get; set; }
        #endregion

        #region Methods

        public override string ToString()
        {
            // Renders as "name = value" in the current culture, for example "Colour = Red".
            return StringHelper.FormatCurrentCulture("{0} = {1}", Name, StringHelper.ToString(Value));
        }

        #endregion
    }
}
