/*
 * Holds the setup a validator builds for its own series during initialization, plus a nested gap
 * filler setup for its replacement function. ValidatorBase.Initialize passes the gap filler part
 * to the replacement function and the whole object to OnInitialize, where validators declare input
 * windows. Window calls go through the base window machinery and come back typed for the validator
 * fluent interface, so calls like TakeBefore can be chained. Check and Freeze cover both the
 * validator settings and the gap filler settings.
 */
namespace FendaVia.Em2s.TimeSeries
{
  using System;
  using System.Collections.Generic;

  internal sealed class ValidatorConfiguration : TimeSeriesObjectConfigurationBase, IValidatorConfiguration
  {
    #region Fields

    /// <summary>
    /// Created once in the constructor from the same series and inputs as the validator, so the
    /// replacement function sees the same input set.
    /// </summary>
    private readonly GapFillerConfiguration replacementFunction;

    #endregion

    #region Constructors

    public ValidatorConfiguration( TimeSeriesBase timeSeries, IReadOnlyList< TimeSeriesBase > inputTimeSeries )
      : base( timeSeries, inputTimeSeries )
    {
      ValidationHelper.IsNotNull( timeSeries, nameof( timeSeries ) );
      ValidationHelper.IsNotNull( inputTimeSeries, nameof( inputTimeSeries ) );

      this.replacementFunction = new GapFillerConfiguration( timeSeries, inputTimeSeries );
    }

    #endregion

    #region Properties

    public GapFillerConfiguration ReplacementFunction
    {
      get { return this.replacementFunction; }
    }

    #endregion

    #region TimeSeriesObjectConfigurationBase methods

    /// <summary>
    /// Base checks run before the gap filler checks, so problems in the validator's own settings
    /// are found first.
    /// </summary>
    public override void Check()
    {
      base.Check();
      this.replacementFunction.Check();
    }

    /// <summary>
    /// The gap filler settings are frozen before the validator's own, the reverse of the order used
    /// in Check.
    /// </summary>
    public override void Freeze()
    {
      this.replacementFunction.Freeze();
      base.Freeze();
    }

    #endregion

    #region IValidatorConfiguration methods

    IValidatorInputTimeSeriesWindowConfiguration IValidatorConfiguration.SetupInputWindow< TValue >( TimeSeriesBase< TValue > input )
    {
      ValidationHelper.IsNotNull( input, nameof( input ) );
      // The cast assumes the window returned by the base setup is the type built by
      // CreateConfigurationInputWindow below.
      return ( IValidatorInputTimeSeriesWindowConfiguration )this.SetupInputWindow( input );
    }

    #endregion

    #region InputTimeSeriesConfigurationBase methods

    protected override InputTimeSeriesWindowConfigurationBase CreateConfigurationInputWindow( TimeSeriesBase timeSeries, TimeSeriesBase input, Boolean fluentApi )
    {
      // The fluentApi flag is ignored, so every window created here is a validator window.
      return new ValidatorInputTimeSeriesWindowConfiguration( timeSeries, input );
    }

    #endregion
  }

  internal sealed class ValidatorInputTimeSeriesWindowConfiguration : InputTimeSeriesWindowConfigurationBase, IValidatorInputTimeSeriesWindowConfiguration
  {
    #region Constructors

    public ValidatorInputTimeSeriesWindowConfiguration( TimeSeriesBase timeSeries, TimeSeriesBase input )
      : base( timeSeries, input )
    {
      ValidationHelper.IsNotNull( input, nameof( input ) );
      ValidationHelper.IsNotNull( timeSeries, nameof( timeSeries ) );
    }

    #endregion

    #region IValidatorInputTimeSeriesWindowConfiguration methods

    IValidatorInputTimeSeriesWindowConfiguration IValidatorInputTimeSeriesWindowConfiguration.IncludeBeginningDataSample()
    {
      return ( IValidatorInputTimeSeriesWindowConfiguration )this.SetupIncludeBeginningDataSample();
    }

    IValidatorInputTimeSeriesWindowConfiguration IValidatorInputTimeSeriesWindowConfiguration.IncludeEndingDataSample()
    {
      return ( IValidatorInputTimeSeriesWindowConfiguration )this.SetupIncludeEndingDataSample();
    }

    IValidatorInputTimeSeriesWindowConfiguration IValidatorInputTimeSeriesWindowConfiguration.TakeBefore( TimeSpan duration )
    {
      // The duration must be above zero and hold whole seconds, so 1.5 s is rejected.
      // ScalarSlopeValidator passes MaximumLastDataSampleTimeSpan here.
      ValidationHelper.IsGreaterThan( duration, TimeSpan.Zero, null );
      ValidationHelper.HasNoMillisecond( duration, nameof( duration ) );

      return ( IValidatorInputTimeSeriesWindowConfiguration )this.SetupTakeBefore( duration );
    }

    IValidatorInputTimeSeriesWindowConfiguration IValidatorInputTimeSeriesWindowConfiguration.TakeAfter( TimeSpan duration )
    {
      // Same limits as TakeBefore, applied to the window after the sample.
      ValidationHelper.IsGreaterThan( duration, TimeSpan.Zero, null );
      ValidationHelper.HasNoMillisecond( duration, nameof( duration ) );

      return ( IValidatorInputTimeSeriesWindowConfiguration )this.SetupTakeAfter( duration );
    }

    #endregion
  }
}
