/*
 * Records one mismatch found by the comparer: the member path where it occurred and the value from
 * each side, either of which may be null.
 */
namespace FendaVia.Em2s
{
    internal sealed class ObjectComparerDifference
    {
        private readonly MemberPath memberPath;
        private readonly object value1;
        private readonly object value2;

        internal ObjectComparerDifference(MemberPath memberPath, object value1, object value2)
        {
            ValidationHelper.IsNotNull(memberPath, "memberPath");

            this.memberPath = memberPath;
            this.value1 = value1;
            this.value2 = value2;
        }

        public MemberPath MemberPath { get { return this.memberPath; } }

        public object Value1 { get { return this.value1; } }

        public object Value2 { get { return this.value2; } }

        /// <summary>
        /// Formats as "path: value1 =&gt; value2" using the current culture.
        /// </summary>
        public override string ToString()
        {
            return StringHelper.FormatCurrentCulture("{0}: {1} => {2}", this.memberPath, StringHelper.ToString(this.value1), StringHelper.ToString(this.value2));
        }
    }
}
