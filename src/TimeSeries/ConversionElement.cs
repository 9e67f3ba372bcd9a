/*
 * Serializable pair that maps one input value to one output value, with a helper that tests
 * whether a given input matches.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.TimeSeries;

[DataContract(Name = "ConversionElement", Namespace = Em2sConstants.Em2sXmlNamespace)]
[LocalizableDisplayName(typeof(EntitiesResources), "ConversionElement")]
public class ConversionElement
{
    public ConversionElement()
    {
    }

    public ConversionElement(double inputValue, double outputValue)
    {
        InputValue = inputValue;
        OutputValue = outputValue;
    }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), "ConversionElementInputValue")]
    public double InputValue { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), "ConversionElementOutputValue")]
    public double OutputValue { get; set; }

    public bool IsEqualInputValue(double inputValue)
    {
        // The tolerance is double.Epsilon, the smallest positive double, so this is in effect an
        // exact equality test. For example, 1.0 against 1.0000001 returns false.
        return Math.Abs(inputValue - InputValue) <= double.Epsilon;
    }
}
