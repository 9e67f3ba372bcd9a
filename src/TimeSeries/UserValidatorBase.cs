/*
 * Abstract base for time-boxed user overrides. Each instance covers an inclusive UTC window
 * [StartTime, EndTime] with whole-second bounds, receives a new Guid Id at construction, and
 * tracks a lifecycle state. Subclasses supply OnValidate, which is reached through the internal
 * Validate after a null check. State is recomputed on each read: an unset or InProgress state
 * becomes InProgress once the start has passed and Completed once the end has passed, and the
 * update leaves Completed and Canceled unchanged.
 */
using System;
using System.Diagnostics.Contracts;
using System.Runtime.Serialization;
using Contract = System.Diagnostics.Contracts.ContractReboot;

namespace FendaVia.Em2s.TimeSeries
{
    [DataContract(Name = "UserValidatorBase{0}", Namespace = Em2sConstants.Em2sXmlNamespace)]
    public abstract class UserValidatorBase<TValue> : IObjectBase
    {
        private DateTime endTime;
        private DateTime startTime;
        private UserValidatorState state;

        #region Properties & Indexers
        public UserValidatorState State
        {
            get
            {
                UpdateState();

                return state;
            }

            internal set
            {
                ValidationHelper.IsDefined(value, nameof(value));
                // This asserts that a Canceled validator does not take a new state.
                Contract.Assert(state != UserValidatorState.Canceled);
                state = value;
            }
        }
        #endregion
        #region Protected Methods
        protected abstract DataSample<TValue> OnValidate(DataSample<TValue> dataSample);

        protected UserValidatorBase(DateTime startTime, DateTime endTime)
        {
            ValidationHelper.IsUtcDateTime(startTime, nameof(startTime));
            ValidationHelper.IsUtcDateTime(endTime, nameof(endTime));
            ValidationHelper.HasNoMillisecond(startTime, nameof(startTime));
            ValidationHelper.HasNoMillisecond(endTime, nameof(endTime));
            // Start may equal end, which gives a window covering a single second.
            Contract.Requires<ArgumentException>(startTime <= endTime);

            this.startTime = startTime;
            this.endTime = endTime;
            ((IObjectBase)this).Id = Guid.NewGuid();
            // The state is computed now, so a window that has already begun or ended starts as
            // InProgress or Completed.
            UpdateState();
        }

        [DataMember]
        public Guid Id { get; internal set; }
        #endregion
        #region IObjectBase Members
        #region Properties & Indexers
        /// <summary>
        /// The explicit implementation lets IObjectBase set the Id while the public property keeps
        /// its setter internal.
        /// </summary>
        Guid IObjectBase.Id
        {
            get
            {
                return Id;
            }

            set
            {
                Id = value;
            }
        }
        #endregion
        #endregion
        #region Internal Properties
        [DataMember]
        public DateTime StartTime
        {
            get
            {
                return this.startTime;
            }

            // Unlike the constructor, these setters do not compare start with end;
            // UserValidatorManager.Add uses them to trim overlapping windows.
            internal set
            {
                ValidationHelper.IsUtcDateTime(value, nameof(value));
                ValidationHelper.HasNoMillisecond(value, nameof(value));
                this.startTime = value;
            }
        }

        [DataMember]
        public DateTime EndTime
        {
            get
            {
                return endTime;
            }

            internal set
            {
                ValidationHelper.IsUtcDateTime(value, nameof(value));
                ValidationHelper.HasNoMillisecond(value, nameof(value));
                endTime = value;
            }
        }
        #endregion
        #region Internal Methods
        internal DataSample<TValue> Validate(DataSample<TValue> dataSample)
        {
            ValidationHelper.IsNotNull(dataSample, nameof(dataSample));

            return OnValidate(dataSample);
        }
        #endregion
        #region Private Methods
        private void UpdateState()
        {
            // Only the unset value and InProgress are recomputed. Example: with window
            // 10:00:00–10:05:00, state stays unset before 10:00:00, is InProgress at 10:02:00 and
            // still at 10:05:00 (end is inclusive), and becomes Completed at 10:05:01.
            if (state == default || state == UserValidatorState.InProgress)
            {
                DateTime now = DateTimeHelper.UtcNowInSeconds;
                if (endTime < now)
                {
                    state = UserValidatorState.Completed;
                }
                else if (startTime < now)
                {
                    state = UserValidatorState.InProgress;
                }
            }
        }
        #endregion
    }
}
