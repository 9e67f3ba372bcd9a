/*
 * Holds the user validators for one value type and applies at most one of them to each sample. Add
 * rejects duplicate Ids and trims the windows of existing validators so that the new one owns any
 * shared time. Cancel marks a validator Canceled unless it has already completed. Validate picks
 * the non-canceled validator whose window contains the sample time and wraps its output with the
 * validator's type name. Add and Cancel are reported to an optional logger.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace FendaVia.Em2s.TimeSeries
{
    public sealed class UserValidatorManager<TValue>
    {
        private readonly IUserValidatorManagerLogger logger;
        private readonly IList<UserValidatorBase<TValue>> validators;
        private readonly ReadOnlyCollection<UserValidatorBase<TValue>> validatorsCollection;

        internal UserValidatorManager(IUserValidatorManagerLogger logger)
        {
            validators = new List<UserValidatorBase<TValue>>();
            // The read-only wrapper is a live view over the list, so additions show through
            // Validators without exposing editing.
            validatorsCollection = new ReadOnlyCollection<UserValidatorBase<TValue>>(validators);
            this.logger = logger;
        }
        #region Properties & Indexers
        public ReadOnlyCollection<UserValidatorBase<TValue>> Validators => validatorsCollection;
        #endregion
        #region Public Methods
        public void Add(UserValidatorBase<TValue> validator)
        {
            ValidationHelper.IsNotNull(validator, nameof(validator));
            if (validators.Any(v => v.Id == validator.Id))
            {
                throw new InvalidOperationException(
                    StringHelper.FormatCurrentCulture(TimeSeriesResources.UserValidatorAlreadyExists, validator.Id));
            }

            // The operation is logged before any window is trimmed or the validator is stored.
            logger?.LogOperation(UserValidatorOperationType.Added, validator);
            foreach (UserValidatorBase<TValue> v in validators)
            {
                // The overlap test is inclusive at both ends, because windows are inclusive.
                if (validator.StartTime <= v.EndTime && validator.EndTime >= v.StartTime)
                {
                    // Example: for existing 10:00–10:10 and new 10:05–10:20, the existing window
                    // ends at 10:04:59. For existing 10:05–10:08 and new 10:00–10:10, it starts at
                    // 10:10:01, after its own end, so it matches no time. For existing 10:00–10:30
                    // around new 10:10–10:20, only the end moves, to 10:09:59.
                    if (v.StartTime < validator.StartTime)
                    {
                        v.EndTime = validator.StartTime.AddSeconds(-1);
                    }
                    else
                    {
                        v.StartTime = validator.EndTime.AddSeconds(1);
                    }
                }
            }
            validators.Add(validator);
        }

        public void Cancel(UserValidatorBase<TValue> validator)
        {
            ValidationHelper.IsNotNull(validator, nameof(validator));
            // Add keeps Ids unique, so at most one match is expected here.
            UserValidatorBase<TValue> foundValidator = validators.SingleOrDefault(v => v.Id == validator.Id);
            if (foundValidator == null)
            {
                throw new InvalidOperationException(
                    StringHelper.FormatCurrentCulture(TimeSeriesResources.UserValidatorDoesNotExist,
                        validator.Id));
            }

            logger?.LogOperation(UserValidatorOperationType.Canceled, validator);
            // Reading State refreshes it first, so a validator whose end has passed is seen as
            // Completed and keeps that state.
            if (foundValidator.State != UserValidatorState.Completed)
            {
                foundValidator.State = UserValidatorState.Canceled;
            }
        }

        #endregion
        #region Internal Methods
        internal UserValidatorResult<TValue> Validate(DataSample<TValue> dataSample)
        {
            // A cancelled override no longer applies. SingleOrDefault throws if two windows
            // contain the sample time, so the trimming in Add must keep windows apart.
            UserValidatorBase<TValue> foundValidator = validators.SingleOrDefault(
                uv => uv.State != UserValidatorState.Canceled && uv.StartTime <= dataSample.Time && dataSample.Time <= uv.EndTime);

            // When a validator returns null it leaves the sample unchanged, and the manager then
            // returns null as well.
            if (foundValidator != null)
            {
                DataSample<TValue> ds = foundValidator.Validate(dataSample);
                if (ds != null)
                {
                    // The name is the runtime Type.Name, which for a generic subclass includes its
                    // arity suffix, for example ForcedValuesUserValidator`1.
                    return new UserValidatorResult<TValue>(ds, foundValidator.GetType().Name);
                }
            }

            return null;
        }
        #endregion
    }
}
