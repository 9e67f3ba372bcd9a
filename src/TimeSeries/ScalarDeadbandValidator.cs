/*
 * Rejects a scalar sample when its series has stayed within MinVariation of a reference value for
 * longer than MaxTimeSpan. During initialization it registers its own TimeSeries as the only
 * input. It also asks for a window reaching MaxTimeSpan plus one second before each sample, and
 * Validate walks that window to locate the start of the current flat run.
 */
using FendaVia.Em2s.Configuration;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FendaVia.Em2s.TimeSeries
{
    [DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
    [LocalizableDisplayName(typeof(TimeSeriesUIResources), "ScalarDeadbandValidator")]
    public class ScalarDeadbandValidator : ValidatorBase<double>
    {
        public ScalarDeadbandValidator()
        {
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesUIResources), "ScalarDeadbandValidatorMaxTimeSpan")]
        public TimeSpan MaxTimeSpan
        {
            get;
            set;
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesUIResources), "ScalarDeadbandValidatorMinVariation")]
        public double MinVariation
        {
            get;
            set;
        }


        /// <summary>
        /// When set, any sample equal to this value within 1e-9 is accepted without checking the
        /// deadband.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesUIResources), "ScalarDeadbandValidatorValidConstantValue")]
        public double? ValidConstantValue
        {
            get;
            set;
        }

        public override bool Validate(TimeSeriesInputsDataSamples inputs, DataSampleValidation<double> dataSampleValidation, IValidationContext context)
        {
            // The window is assumed non-empty; its first entry is the starting reference, even if
            // that entry is missing.
            DataSample<double>[] samples = inputs.Get(TimeSeries);
            DataSample<double> firstValid = samples[0];
            if (dataSampleValidation.DataSample.IsMissing ||
                (ValidConstantValue.HasValue &&
                    dataSampleValidation.DataSample.HasValueEqualTo(ValidConstantValue.Value, 1e-9)))
            {
                return true;
            }

            // The reference moves to an earlier present sample whenever that sample differs from
            // the current reference by more than MinVariation. Example with MinVariation 0.5:
            // values 10@t0, 10.2@t1, 11@t2 and 11.1@t3 leave the reference at t2, so 11.2@t4 is
            // judged on t4−t2.
            foreach (DataSample<double> sample in samples)
            {
                if (!sample.IsMissing)
                {
                    if (sample.Time < dataSampleValidation.DataSample.Time)
                    {
                        if (firstValid.IsMissing)
                        {
                            firstValid = sample;
                        }
                        else
                        {
                            if (Math.Abs(sample.Value - firstValid.Value) > MinVariation)
                            {
                                firstValid = sample;
                            }
                        }
                    }
                }
            }

            // A valid result follows when there is no present earlier sample, or when the sample
            // has itself moved beyond MinVariation from the reference.
            if (firstValid.IsMissing || Math.Abs(dataSampleValidation.DataSample.Value - firstValid.Value) > MinVariation)
            {
                return true;
            }


            // A run lasting exactly MaxTimeSpan still counts as valid.
            return (dataSampleValidation.DataSample.Time - firstValid.Time) <= MaxTimeSpan;
        }

        protected override void OnInitializeDependencies(
            IReadOnlyCollection<EntityBase> entities,
            ITimeSeriesObjectDependencies dependencies)
        {
            base.OnInitializeDependencies(entities, dependencies);

            dependencies.RegisterInputs(TimeSeries);
        }

        protected override void OnInitialize(IValidatorConfiguration configuration)
        {
            base.OnInitialize(configuration);
            // The extra second lets the window contain a reference lying just beyond MaxTimeSpan;
            // without it, the elapsed time could never exceed the limit.
            TimeSpan timeSpan = MaxTimeSpan + TimeSpan.FromSeconds(1);
            configuration.SetupInputWindow(TimeSeries).TakeBefore(timeSpan).IncludeBeginningDataSample();
        }
    }
}
