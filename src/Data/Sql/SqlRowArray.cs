using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s.Data.Sql
{
    /// <summary>
    /// An array of SQL rows.
    /// </summary>
    /// <design>
    /// The reason behind this is to avoid garbage collector as much as possible.
    /// Instances of <see cref="SqlRow"/> class are persisted, so if array contains 10 rows
    /// fields in all these rows are filled with corresponding database values and on the next execution
    /// of same SQL command same instances of <see cref="SqlRow"/> class are reused etc.
    ///
    /// It's up to developer to create instance of this class with predefined size to avoid array resizing at runtime.
    /// </design>
    internal sealed class SqlRowArray : IEnumerable<SqlRow>
    {
        private readonly int fieldCount;
        private readonly IList<SqlRow> rows;

        /// <summary>
        /// This counts the rows in use, which can be fewer than the row objects held in the list
        /// after a Clear.
        /// </summary>
        private int count;

        /// <summary>
        /// Initializes new instance of the <see cref="SqlRowArray"/>.
        /// </summary>
        /// <param name="fieldCount">Number of fields in a row.</param>
        public SqlRowArray(int fieldCount)
        {
            ValidationHelper.IsGreaterThan(fieldCount, 0);

            this.fieldCount = fieldCount;
            this.rows = new List<SqlRow>();
        }

        /// <summary>
        /// Gets a row count.
        /// </summary>
        /// <remarks>
        /// NOTE: This is not rows.Count it's a different value!
        /// </remarks>
        public int Count
        {
            get { return this.count; }
        }

        /// <summary>
        /// Gets row specified by index.
        /// </summary>
        /// <param name="index">Zero-based row index.</param>
        /// <returns>An instance of <see cref="SqlRow"/>.</returns>
        public SqlRow this[int index]
        {
            get
            {
                // Only rows below Count are reachable, so rows kept from an earlier fill stay
                // hidden until Add hands them out again.
                ValidationHelper.IsBetween(index, 0, this.Count - 1);
                return this.rows[index];
            }
        }

        /// <summary>
        /// Adds new row to the array.
        /// </summary>
        /// <returns>An added row.</returns>
        public SqlRow Add()
        {
            SqlRow row;
            // New row objects are created only when every cached row is in use; otherwise the next
            // cached row is reused and keeps its old values until it is filled.
            if (this.count == this.rows.Count)
            {
                row = new SqlRow(this.fieldCount);
                this.rows.Add(row);
            }
            else
            {
                row = this.rows[this.count];
            }

            this.count++;
            return row;
        }

        /// <summary>
        /// Clears the array.
        /// </summary>
        public void Clear()
        {
            // Clear keeps the row objects for reuse and only resets the count. For example, after
            // 10 rows and a Clear, the next 10 calls to Add allocate nothing.
            this.count = 0;
        }

        /// <summary>
        /// Gets objects enumerator.
        /// </summary>
        /// <returns>Objects enumerator.</returns>
        public IEnumerator<SqlRow> GetEnumerator()
        {
            // Enumeration stops at Count, so stale cached rows are never yielded.
            return this.rows.Take(this.Count).GetEnumerator();
        }

        /// <summary>
        /// Gets objects enumerator.
        /// </summary>
        /// <returns>Objects enumerator.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
