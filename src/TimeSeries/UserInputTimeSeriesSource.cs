/*
 * A double-valued source for values typed in by users. Saves are forwarded to the underlying
 * TimeSeries only when every sample carries the User status; otherwise an ArgumentException is
 * thrown and nothing is forwarded. Validate checks four optional thresholds and requires strict
 * ordering among those that are set: MinimumErrorValue < MinimumWarningValue < MaximumWarningValue
 * < MaximumErrorValue. Each violation adds one property error to the offending upper bound, with
 * all five threshold labels supplied as format arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.DataAnnotations;
using FendaVia.Em2s.TimeSeries.ForecastData;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents a source of data samples entered by users.
    /// </summary>
    [DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
    [LocalizableDisplayName(typeof(TimeSeriesUIResources), "UserInputTimeSeriesSource")]
    public class UserInputTimeSeriesSource : TimeSeriesSource<double>
    {
        public UserInputTimeSeriesSource()
        {
        }

        /// <summary>
        /// The display name is taken from the User status, not from a resource of this class.
        /// </summary>
        public override LocalizableString DisplayName => DataSampleStatus.User.Name;

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesUIResources), "InputPeriod")]
        public RecurringPeriodConfiguration InputPeriod
        {
            get;
            set;
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesUIResources), "MaximumErrorValue")]
        [GreaterOrEqualThan("MaximumWarningValue")]
        public double? MaximumErrorValue
        {
            get;
            set;
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesUIResources), "MinimumErrorValue")]
        public double? MinimumErrorValue
        {
            get;
            set;
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesUIResources), "MaximumWarningValue")]
        [GreaterOrEqualThan("MinimumWarningValue")]
        public double? MaximumWarningValue
        {
            get;
            set;
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesUIResources), "MinimumWarningValue")]
        [GreaterOrEqualThan("MinimumErrorValue")]
        public double? MinimumWarningValue
        {
            get;
            set;
        }

        public override Task<IReadOnlyList<SavedDataSample<double>>> SaveDataSamplesAsync(
            IReadOnlyList<DataSample<double>> dataSamples, CancellationToken cancellationToken = default)
        {
            // An empty list passes the check and is forwarded as is.
            if (dataSamples.Any(ds => ds.Status != DataSampleStatus.User))
            {
                throw new ArgumentException(
                    StringHelper.FormatCurrentCulture(TimeSeriesResources.DataSamplesHaveWrongStatus, "User"),
                    nameof(dataSamples));
            }

            return TimeSeries.SaveDataSamplesAsync(dataSamples, cancellationToken);
        }

        public override Task<IReadOnlyList<SavedDataSample<double>>> SaveForecastDataSamplesAsync(
            ForecastDataSamples<double> forecastDataSamples, CancellationToken cancellationToken = default)
        {
            // The status rule also applies to forecasts; only the contained DataSamples are
            // inspected.
            if (forecastDataSamples.DataSamples.Any(ds => ds.Status != DataSampleStatus.User))
            {
                throw new ArgumentException(
                    StringHelper.FormatCurrentCulture(TimeSeriesResources.DataSamplesHaveWrongStatus, "User"),
                    nameof(forecastDataSamples));
            }

            return TimeSeries.SaveForecastDataSamplesAsync(forecastDataSamples, cancellationToken);
        }

        public override void Validate(IObjectValidationContext context)
        {
            // With all three of these unset, only MinimumWarningValue could be set, and every
            // check below compares two thresholds, so there is nothing to compare.
            if (!MinimumErrorValue.HasValue && !MaximumWarningValue.HasValue && !MaximumErrorValue.HasValue)
            {
                return;
            }

            // Equality also fails, because IsLesserThan uses <=. Example: MaximumErrorValue 20
            // with MaximumWarningValue 20 adds an error to MaximumErrorValue.
            if (IsLesserThan(MaximumErrorValue, MaximumWarningValue) ||
                IsLesserThan(MaximumErrorValue, MinimumWarningValue) ||
                IsLesserThan(MaximumErrorValue, MinimumErrorValue))
            {
                context.AddPropertyError(() => MaximumErrorValue, TimeSeriesUIResources.UserInputThresholdIsNotValid,
                    TimeSeriesUIResources.MaximumErrorValue, TimeSeriesUIResources.MinimumErrorValue,
                    TimeSeriesUIResources.MinimumWarningValue, TimeSeriesUIResources.MaximumWarningValue,
                    TimeSeriesUIResources.MaximumErrorValue);
            }

            // Example: MinimumWarningValue 10 and MaximumWarningValue 10 add an error to
            // MaximumWarningValue.
            if (IsLesserThan(MaximumWarningValue, MinimumWarningValue) ||
                IsLesserThan(MaximumWarningValue, MinimumErrorValue))
            {
                context.AddPropertyError(() => MaximumWarningValue, TimeSeriesUIResources.UserInputThresholdIsNotValid,
                    TimeSeriesUIResources.MaximumWarningValue, TimeSeriesUIResources.MinimumErrorValue,
                    TimeSeriesUIResources.MinimumWarningValue, TimeSeriesUIResources.MaximumWarningValue,
                    TimeSeriesUIResources.MaximumErrorValue);
            }

            // This check is independent of the ones above, so one configuration can report errors
            // on several properties.
            if (IsLesserThan(MinimumWarningValue, MinimumErrorValue))
            {
                context.AddPropertyError(() => MinimumWarningValue, TimeSeriesUIResources.UserInputThresholdIsNotValid,
                    TimeSeriesUIResources.MinimumWarningValue, TimeSeriesUIResources.MinimumErrorValue,
                    TimeSeriesUIResources.MinimumWarningValue, TimeSeriesUIResources.MaximumWarningValue,
                    TimeSeriesUIResources.MaximumErrorValue);
            }
        }

        /// <summary>
        /// A lifted comparison with a null operand is false, so an unset threshold on either side
        /// never raises an error.
        /// </summary>
        private static bool IsLesserThan(double? value, double? other)
        {
            return value.HasValue && value <= other;
        }
    }
}
