/*
 * Holds the settings for an aggregation computation: an optional UTC time, a quality method that
 * starts as the default one and can't be set to null, and a validity threshold checked against the
 * range 0 to 100.
 */
using System;
namespace FendaVia.Em2s.TimeSeries
{
    public class TimeSeriesComputeAggregationOptions
    {
        private DateTime? time;
		private IDataSampleQualityMethod qualityMethod;
		private byte validityThreshold;

		public TimeSeriesComputeAggregationOptions()
		{
			this.qualityMethod = new DefaultDataSampleQualityMethod();
		}

		/// <summary>
		/// Chains to the parameterless constructor first, so the default quality method is in place
		/// before the time is checked.
		/// </summary>
		public TimeSeriesComputeAggregationOptions(DateTime? time) : this()
		{
			ValidationHelper.IsUtcDateTime(time, "time");
			ValidationHelper.HasNoMillisecond(time, "time");
			this.time = time;
		}

		public IDataSampleQualityMethod QualityMethod
		{
			get
			{
				return this.qualityMethod;
			}
			set
			{
				ValidationHelper.IsNotNull(value, "value");
				this.qualityMethod = value;
			}
		}

		public byte ValidityThreshold
		{
			get
			{
				return this.validityThreshold;
			}
			set
			{
				// As a byte, the value can't be negative, so only values above 100 can fall
				// outside this range.
				ValidationHelper.IsBetween(value, (byte)0, (byte)100);
				this.validityThreshold = value;
			}
		}

		public DateTime? Time
		{
			get
			{
				return this.time;
			}
			set
			{
				ValidationHelper.IsUtcDateTime(value, "value");
				this.time = value;
			}
		}
    }
}
