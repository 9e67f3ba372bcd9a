/*
 * Serializable progress message that carries one activity text, rejected when null or whitespace
 * and read back through Activity.
 */
using System.Runtime.Serialization;

namespace FendaVia.Em2s.Execution
{
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public class SchedulerExecutionProgress
    {
        /// <summary>
        /// The readonly field itself is the data member that gets serialized.
        /// </summary>
        [DataMember(Name = "Activity")]
        private readonly string activity;

        public SchedulerExecutionProgress(string activity)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(activity, nameof(activity));

            this.activity = activity;

        }

        public string Activity { get { return activity; } }
    }
}
