/*
 * Pairs a localizable label with an arbitrary value; both are stored without checks and are
 * read-only after construction.
 */
namespace FendaVia.Em2s.Execution
{
    public class TaskMetaDataAttribute
    {
        public TaskMetaDataAttribute(LocalizableString label, object value)
        {
            Label = label;
            Value = value;
        }
        public LocalizableString Label { get; }
        public object Value { get; }
    }
}
