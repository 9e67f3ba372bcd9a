/*
 * Holds a computation's state, its overall progress and a log of reported operation names, in a
 * form the data contract serializer writes under the member names given on its fields. Progress
 * reports arrive through the explicit IProgress.Report, which keeps the latest non-null value and
 * appends the operation.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Em2s.Execution
{
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public sealed class ComputationStateInfo : IProgress
    {
        [DataMember(Name = "Operations")]
        private readonly Collection<string> operations;
        [DataMember(Name = "TotalProgress")]
        private decimal progressValue;   // [0, 1]
        [DataMember(Name = "State")]
        private ComputationState state;

        public ComputationStateInfo(ComputationState state)
        {
            ValidationHelper.IsDefined(state, nameof(state));

            this.state = state;
            operations = new Collection<string>();
        }

        public ReadOnlyCollection<string> Operations
        {
            get
            {
                // Reads copy the list under the same lock that Report uses for appends, so callers
                // get a snapshot.
                lock (operations)
                {
                    return operations.ToArray().ToReadOnlyCollection();
                }
            }
        }

        public decimal ProgressValue => progressValue;

        public ComputationState State
        {
            get => state;
            set
            {
                ValidationHelper.IsDefined<ComputationState>(value, nameof(value));

                state = value;
            }
        }

        void IProgress.Report(decimal? value, string operation)
        {
            ValidationHelper.IsBetween<decimal>(value, 0.0m, 1.0m, null);

            // A null value leaves the previous progress in place.
            if (value != null)
            {
                progressValue = value.Value;
            }

            lock (operations)
            {
                operations.Add(operation);
            }
        }
    }
}
