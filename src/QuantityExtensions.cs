using FendaVia.Em2s.TimeSeries;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using static System.Math;

#nullable enable

namespace FendaVia.Em2s
{
    /// <summary>
    /// Provides extension methods for the <see cref="Quantity"/> class.
    /// </summary>
    public static class QuantityExtensions
    {
        /// <summary>
        /// Formats all <see cref="DataSample{T}"/> values to <see cref="Quantity.DisplayConfiguration"/> Unit symbol.
        /// </summary>
        /// <param name="quantity">The <see cref="Quantity"/> that <paramref name="dataSamples"/> measure.</param>
        /// <param name="dataSamples">The <see cref="IEnumerable{DataSample{double}}"/> that need to be displayed in configured Unit and format.</param>
        /// <returns>List of <see cref="FormattedDataSample{T}"/> of the same Count as the input.</returns>
        public static IReadOnlyList<FormattedDataSample<double>> ConvertAndFormatToDisplayUnit(
            this Quantity quantity,
            IEnumerable<DataSample<double>> dataSamples)
        {
            // Convert and format both happen here, so the formatted value is the value in the
            // display unit.
            return quantity.ConvertAndFormat(dataSamples, true, true).FormattedListOfDataSamples;
        }

        /// <summary>
        /// Formats the <see cref="DataSample{T}.Value"/> of the <see cref="DataSample{T}"/> to the <see cref="Quantity.DisplayConfiguration"/> Unit symbol.
        /// </summary>
        /// <param name="quantity">The <see cref="Quantity"/> that <paramref name="dataSample"/> measures.</param>
        /// <param name="dataSample">The <see cref="DataSample{double}"/> that needs to be displayed in configured Unit and format.</param>
        /// <returns>The <see cref="FormattedDataSample{T}"/> of the input.</returns>
        public static FormattedDataSample<double> ConvertAndFormatToDisplayUnit(
            this Quantity quantity,
            DataSample<double> dataSample)
        {
            return quantity.ConvertAndFormat(dataSample, true, true).FormattedDataSample;
        }

        /// <summary>
        /// Convert all <see cref="DataSample{T}"/> values from <see cref="Quantity.DisplayConfiguration"/> Unit to <see cref="Quantity.Unit"/>.
        /// </summary>
        /// <param name="quantity">The <see cref="Quantity"/> that <paramref name="dataSamples"/> measure.</param>
        /// <param name="dataSamples">The <see cref="IEnumerable{DataSample{double}}"/> that need to be converted to Unit used in database storage.</param>
        /// <returns>List of <see cref="DataSample{double}"/> of the same Count as the input.</returns>
        public static IEnumerable<DataSample<double>> ConvertFromDisplayUnit(this Quantity quantity,
            IEnumerable<DataSample<double>>? dataSamples)
        {
            // A null input gives an empty sequence rather than null. The result is lazy, so the
            // conversion runs on each enumeration.
            return dataSamples?.Select(s => quantity.ConvertFromDisplayUnit(s)) ?? Array.Empty<DataSample<double>>();
        }

        /// <summary>
        /// Convert the <see cref="DataSample{T}.Value"/> of the <see cref="DataSample{T}"/> from <see cref="Quantity.DisplayConfiguration"/> Unit to <see cref="Quantity.Unit"/>.
        /// </summary>
        /// <param name="quantity">The <see cref="Quantity"/> that <paramref name="sample"/> measures.</param>
        /// <param name="sample">The <see cref="DataSample{double}"/> that needs to be converted to Unit used in database storage.</param>
        /// <returns>The <see cref="DataSample{double}"/> of the input.</returns>
        public static DataSample<double> ConvertFromDisplayUnit(this Quantity quantity, DataSample<double> sample)
        {
            // Null or missing samples are returned unchanged, so a null sample comes back as null.
            if (sample?.IsMissing ?? true)
            {
                return sample;
            }

            var convertedValue = quantity.ConvertFromDisplayUnit(sample.Value);

            // convertedValue cannot be null here, because a non-null input value always returns a
            // value.
            return (DataSample<double>)new DataSampleBuilder<double>(sample).WithValue(convertedValue ?? 0);
        }

        /// <summary>
        /// Convert the <see langword="double"/>? value from <see cref="Quantity.DisplayConfiguration"/> Unit to <see cref="Quantity.Unit"/>.
        /// This is useful when a calculated <see langword="double"/>? value is required to be converted from display to database unit.
        /// </summary>
        /// <param name="quantity">The <see cref="Quantity"/> which we are converting the value for.</param>
        /// <param name="value"><see langword="double"/>? value that will be converted.</param>
        /// <returns>The converted <see langword="double"/>? value.</returns>
        public static double? ConvertFromDisplayUnit(this Quantity quantity, double? value)
        {
            // This is the reverse of ConvertToDisplayUnit: from the display unit to Quantity.Unit.
            // If either unit is missing, the value is returned unchanged.
            return ConvertToAnotherUnit(quantity?.DisplayConfiguration?.DisplayUnit, quantity?.Unit, value);
        }

        /// <summary>
        /// Convert all <see cref="DataSample{T}"/>s <see cref="DataSample{T}.Value"/> from <see cref="Quantity.Unit"/> to
        /// <see cref="Quantity.DisplayConfiguration"/> Unit.
        /// </summary>
        /// <param name="quantity">The <see cref="Quantity"/> that <paramref name="dataSamples"/> measure.</param>
        /// <param name="dataSamples"><see cref="IEnumerable{DataSample{double}}"/> that need to be converted to
        /// DisplayUnit used in user presentation.</param>
        /// <returns>List of <see cref="DataSample{double}"/>s converted to Display Unit of the same Count as the input.</returns>
        public static IReadOnlyList<DataSample<double>> ConvertToDisplayUnit(
            this Quantity quantity,
            IEnumerable<DataSample<double>> dataSamples)
        {
            return quantity.ConvertAndFormat(dataSamples, true, false).ConvertedListOfDataSamples;
        }

        /// <summary>
        /// Convert the <see cref="DataSample{T}.Value"/> of the <see cref="DataSample{T}"/> from <see cref="Quantity.Unit"/> to
        /// <see cref="Quantity.DisplayConfiguration"/> Unit of the <see cref="Quantity.DisplayConfiguration"/> of the <see cref="Quantity"/>.
        /// </summary>
        /// <param name="quantity">The <see cref="Quantity"/> that <paramref name="sample"/> measures.</param>
        /// <param name="sample">The <see cref="DataSample{T}"/> that need to be converted to
        /// display Unit used in user presentation.</param>
        /// <returns>The <see cref="DataSample{double}"/> with converted value to Display Unit.</returns>
        public static DataSample<double> ConvertToDisplayUnit(
            this Quantity quantity,
            DataSample<double> sample)
        {
            if (sample?.IsMissing ?? true)
            {
                return sample;
            }

            var convertedValue = quantity.ConvertToDisplayUnit(sample.Value);

            return (DataSample<double>)new DataSampleBuilder<double>(sample).WithValue(convertedValue ?? 0);
        }

        /// <summary>
        /// Convert the <see langword="double"/>? value from <see cref="Quantity.Unit"/> to
        /// <see cref="Quantity.DisplayConfiguration"/> Unit of the <see cref="Quantity.DisplayConfiguration"/> of the <see cref="Quantity"/>.
        /// This is useful when a calculated <see langword="double"/>? value is required to be converted from database to display unit.
        /// </summary>
        /// <param name="quantity">The <see cref="Quantity"/> which we are converting the value for.</param>
        /// <param name="value"><see langword="double"/>? value that will be converted.</param>
        /// <returns>The converted <see langword="double"/>? value.</returns>
        public static double? ConvertToDisplayUnit(this Quantity quantity, double? value)
        {
            return quantity.ConvertToAnotherUnit(quantity?.DisplayConfiguration?.DisplayUnit, value);
        }

        /// <summary>
        /// Convert the <see langword="double"/>? value from <see cref="Quantity.Unit"/> to the given <paramref name="otherUnit"/>.
        /// </summary>
        /// <param name="quantity">The <see cref="Quantity"/> which we are converting the value for.</param>
        /// <param name="otherUnit">The <see cref="Unit"/> to convert to.</param>
        /// <param name="value"><see langword="double"/>? value that will be converted.</param>
        /// <returns>The converted <see langword="double"/>? value.</returns>
        public static double? ConvertToAnotherUnit(this Quantity quantity, Unit? otherUnit, double? value)
        {
            return ConvertToAnotherUnit(quantity?.Unit, otherUnit, value);
        }

        /// <summary>
        /// Formats all <see cref="DataSample{T}"/>s <see cref="DataSample{T}.Value"/> to the <see cref="Quantity.DisplayConfiguration"/> Unit and format.
        /// </summary>
        /// <param name="quantity">The <see cref="Quantity"/> that <paramref name="dataSamples"/> measure.</param>
        /// <param name="dataSamples"><see cref="IEnumerable{DataSample{double}}"/> that need to be formatted to
        /// DisplayUnit used in user presentation.</param>
        /// <returns>List of <see cref="FormattedDataSample{T}"/>s formatted to Display Unit of the same Count as the input.</returns>
        public static IReadOnlyList<FormattedDataSample<double>> FormatToDisplayUnit(
            this Quantity quantity,
            IEnumerable<DataSample<double>> dataSamples)
        {
            // Format without conversion: the stored value is formatted as it is, but the symbol
            // still comes from the display unit when one is set.
            return quantity.ConvertAndFormat(dataSamples, false, true).FormattedListOfDataSamples;
        }

        /// <summary>
        /// Formats the <see cref="DataSample{T}.Value"/> of the <see cref="DataSample{T}"/> to the <see cref="Quantity.DisplayConfiguration"/> Unit and format.
        /// </summary>
        /// <param name="quantity">The <see cref="Quantity"/> that <paramref name="dataSample"/> measures.</param>
        /// <param name="dataSample">The <see cref="DataSample{double}"/> that need to be formatted to
        /// DisplayUnit used in user presentation.</param>
        /// <returns>The <see cref="FormattedDataSample{T}"/> formatted to the Display Unit.</returns>
        public static FormattedDataSample<double> FormatToDisplayUnit(
            this Quantity quantity,
            DataSample<double> dataSample)
        {
            return quantity.ConvertAndFormat(dataSample, false, true).FormattedDataSample;
        }

        #region Client DataSample Display Conversion

        /// <summary>
        /// Both output lists are always filled in step, one entry per input sample. The list for
        /// the step that was not requested holds nulls, so its Count still matches the input.
        /// </summary>
        private static ClientListDataSamplesInfo ConvertAndFormat(
            this Quantity quantity,
            IEnumerable<DataSample<double>>? dataSamples,
            bool convert,
            bool format)
        {
            // Client does not provide a <see cref="Quantity"/>; Only convert and/or format the dataSamples without a [Quantity].DisplayConfiguration
            if (quantity == null)
            {
                // Without a quantity there is no unit to convert to, so conversion returns the
                // samples unchanged and formatting uses "N2" with no symbol.
                return ConvertAndFormatWithoutQuantity(dataSamples, convert, format);
            }

            var convertedAndOrFormatted = new ClientListDataSamplesInfo();

            if (dataSamples == null)
            {
                return convertedAndOrFormatted;
            }

            // The format is worked out once for the whole sequence, so DisplayConfiguration, and
            // with it the provider lookup, is not queried per sample here.
            var decimalFormat = GetDecimalFormatFromQuantity(quantity);

            // Display each dataSample
            foreach (var dataSample in dataSamples)
            {
                var convertedAndOrFormattedSingle =
                    GetConvertedOrFormattedDataSample(quantity, dataSample, convert, format, decimalFormat);

                convertedAndOrFormatted.ConvertedListOfDataSamples.Add(convertedAndOrFormattedSingle.ConvertedDataSample);
                convertedAndOrFormatted.FormattedListOfDataSamples.Add(convertedAndOrFormattedSingle.FormattedDataSample);
            }

            return convertedAndOrFormatted;
        }
        private static ClientSingleDataSampleInfo ConvertAndFormat(
            this Quantity quantity,
            DataSample<double>? dataSample,
            bool convert,
            bool format)
        {
            // Client does not provide a <see cref="Quantity"/>; Only convert and/or format the dataSample without the [Quantity].DisplayConfiguration
            if (quantity == null)
            {
                return ConvertAndFormatWithoutQuantity(dataSample, convert, format);
            }

            var convertedAndOrFormatted = new ClientSingleDataSampleInfo();

            if (dataSample == null)
            {
                return convertedAndOrFormatted;
            }

            var decimalFormat = GetDecimalFormatFromQuantity(quantity);

            var convertedAndOrFormattedSingle =
                    GetConvertedOrFormattedDataSample(quantity, dataSample, convert, format, decimalFormat);

            return convertedAndOrFormattedSingle;
        }

        /// <summary>Gets the converted or formatted <see cref="DataSample{T}"/> with provided <see cref="Quantity"/>.</summary>
        /// <param name="quantity">The <see cref="Quantity"/>.</param>
        /// <param name="dataSample">The <see cref="DataSample{T}"/>.</param>
        /// <param name="convert">Param indicating if the results should be converted.</param>
        /// <param name="format">Param indicating if the results should be formatted.</param>
        /// <param name="decimalFormat">The decimal format.</param>
        /// <returns>The converted and/or formated <see cref="DataSample{T}"/>.</returns>
        private static ClientSingleDataSampleInfo GetConvertedOrFormattedDataSample(
            Quantity quantity,
            DataSample<double>? dataSample,
            bool convert,
            bool format,
            string decimalFormat)
        {
            var convertedAndOrFormatted = new ClientSingleDataSampleInfo();

            // Callers pass only non-null samples here. The null-forgiving operator relies on that.
            if (dataSample!.IsMissing)
            {
                if (convert)
                {
                    // A missing sample yields a fresh missing sample with the same Time. Its other
                    // metadata is not copied.
                    convertedAndOrFormatted.ConvertedDataSample = DataSample<double>.CreateMissing(dataSample.Time);
                }

                if (format)
                {
                    convertedAndOrFormatted.FormattedDataSample = FormattedDataSample<double>.CreateFormattedMissing(dataSample.Time, dataSample.UpdatedTime);
                }

                return convertedAndOrFormatted;
            }

            var doubleResValue = dataSample.Value;

            convertedAndOrFormatted = ConvertAndFormatDataSample(quantity, dataSample, convert, format, decimalFormat, doubleResValue, convertedAndOrFormatted);

            return convertedAndOrFormatted;
        }


        /// <summary>
        /// Converts and/or format the not missing <see cref="DataSample{T}"/> with provided <see cref="Quantity"/>.
        /// </summary>
        /// <param name="quantity">The <see cref="Quantity"/>.</param>
        /// <param name="dataSample">The <see cref="DataSample{T}"/>.</param>
        /// <param name="convert">Param indicating if the results should be converted.</param>
        /// <param name="format">Param indicating if the results should be formatted.</param>
        /// <param name="decimalFormat">The decimal format obtained from the provided <see cref="Quantity"/> precision.</param>
        /// <param name="convertedDoubleResValue">The double value to use for conversion and/or formatting.</param>
        /// <param name="convertedAndOrFormatted"><see cref="ClientListDataSamplesInfo"/> or <see cref="ClientSingleDataSampleInfo"/></param>
        /// <returns>Converted and/or formatted and/or also given the <see cref="ClientListDataSamplesInfo"/> or <see cref="ClientSingleDataSampleInfo"/> with updated <see cref="DataSample{T}"/> depending on convert, format.</returns>
        private static ClientSingleDataSampleInfo ConvertAndFormatDataSample(
            Quantity quantity,
            DataSample<double> dataSample,
            bool convert,
            bool format,
            string decimalFormat,
            double convertedDoubleResValue,
            ClientSingleDataSampleInfo convertedAndOrFormatted)
        {
            if (convert)
            {
                // Conversion goes back through ConvertToDisplayUnit, which reads
                // DisplayConfiguration again, so the display unit used here can differ from the
                // one behind decimalFormat if the provider's answer changes.
                DataSample<double> convertedDataSample = ConvertToDisplayUnit(quantity, dataSample);

                convertedDoubleResValue = convertedDataSample.IsMissing ? 0 : convertedDataSample.Value;

                convertedAndOrFormatted.ConvertedDataSample = convertedDataSample;
            }

            if (format)
            {
                // The culture is CurrentUICulture, not CurrentCulture, so group and decimal
                // separators follow the UI language. For example, 1234.5 with "N2" becomes
                // "1,234.50" under en-US.
                string valueString = convertedDoubleResValue.ToString(decimalFormat, Thread.CurrentThread.CurrentUICulture);

                string valueToStringWithSymbol = valueString;

                // The display unit's symbol is preferred. Otherwise the quantity's unit symbol or
                // its own Symbol is used, and a blank symbol means no space is added.
                string symbol = quantity.DisplayConfiguration?.DisplayUnit?.Symbol ?? quantity.DisplayedSymbol ?? string.Empty;

                if (!string.IsNullOrEmpty(symbol))
                {
                    valueToStringWithSymbol = valueString + " " + symbol;
                }

                convertedAndOrFormatted.FormattedDataSample = new FormattedDataSample<double>(dataSample, convertedDoubleResValue, valueString, valueToStringWithSymbol);
            }

            return convertedAndOrFormatted;
        }

        /// <summary>Gets the decimal format.</summary>
        /// <param name="quantity">The quantity.</param>
        /// <returns>The decimal format.</returns>
        private static string GetDecimalFormatFromQuantity(Quantity quantity)
        {
            return quantity.DisplayConfiguration == null
                ? "N2"
                : $"N{quantity.DisplayConfiguration.DecimalPlaces}";
        }

        /// <summary>
        /// Converts and/or formats the <see cref="DataSample{T}"/> with provided <see cref="Quantity"/> without using <see cref="Quantity.DisplayConfiguration"/>.
        /// </summary>
        /// <param name="dataSamples">The <see cref="IEnumerable{DataSample{double}}"/>.</param>
        /// <param name="convert">Param indicating if the results should be converted.</param>
        /// <param name="format">Param indicating if the results should be formatted.</param>
        /// <returns>Converted and/or formatted and/or also given <see cref="ClientListDataSamplesInfo"/> with
        /// updated <see cref="DataSample{T}"/> depending on convert, format.</returns>
        private static ClientListDataSamplesInfo ConvertAndFormatWithoutQuantity(
            IEnumerable<DataSample<double>>? dataSamples,
            bool convert,
            bool format)
        {
            var convertedAndOrFormatted = new ClientListDataSamplesInfo();

            if (dataSamples == null)
            {
                return convertedAndOrFormatted;
            }

            var dataSamplesList = dataSamples.ToList();

            if (convert)
            {
                // Conversion is requested but there is no unit, so the samples pass through as
                // they are. The formatted list is left empty when format is false.
                convertedAndOrFormatted.ConvertedListOfDataSamples = dataSamplesList;
            }

            if (!format)
            {
                return convertedAndOrFormatted;
            }

            // Display each dataSample
            foreach (var dataSample in dataSamplesList)
            {
                if (dataSample.IsMissing)
                {
                    convertedAndOrFormatted.FormattedListOfDataSamples.Add(
                        FormattedDataSample<double>.CreateFormattedMissing(
                            dataSample.Time,
                            dataSample.UpdatedTime));
                    continue;
                }

                double doubleValue = dataSample.Value;

                // These results carry no symbol string, unlike the quantity path, which adds the
                // unit symbol.
                string formattedDouble = doubleValue.ToString("N2", Thread.CurrentThread.CurrentUICulture);

                convertedAndOrFormatted.FormattedListOfDataSamples.Add(
                    new FormattedDataSample<double>(
                        dataSample,
                        doubleValue,
                        formattedDouble));
            }

            return convertedAndOrFormatted;
        }

        private static ClientSingleDataSampleInfo ConvertAndFormatWithoutQuantity(
            DataSample<double>? dataSample,
            bool convert,
            bool format)
        {
            var convertedAndOrFormatted = new ClientSingleDataSampleInfo();

            if (dataSample == null)
            {
                return convertedAndOrFormatted;
            }

            if (convert)
            {
                convertedAndOrFormatted.ConvertedDataSample = dataSample;
            }

            if (!format)
            {
                return convertedAndOrFormatted;
            }

            if (dataSample.IsMissing)
            {
                convertedAndOrFormatted.FormattedDataSample = FormattedDataSample<double>.CreateFormattedMissing(
                        dataSample.Time,
                        dataSample.UpdatedTime);

                return convertedAndOrFormatted;
            }

            double doubleValue = dataSample.Value;

            string formattedDouble = doubleValue.ToString("N2", Thread.CurrentThread.CurrentUICulture);

            convertedAndOrFormatted.FormattedDataSample = new FormattedDataSample<double>(
                dataSample,
                doubleValue,
                formattedDouble);

            return convertedAndOrFormatted;
        }

        #region Common methods
        private static double? ConvertToAnotherUnit(IUnit? source, IUnit? destination, double? value)
        {
            // Null units, the same unit instance, or a null value mean no conversion takes place,
            // and the value is returned exactly as given, without rounding.
            if (source == null
                    || destination == null
                    || source == destination
                    || !value.HasValue)
            {
                return value;
            }

            double doubleRes = source.ConvertTo(value.Value, destination);

            // When working with floating point numbers and by converting between them, there are precision errors
            // (i.e. mathematically equal numbers are not the same). Rounding towards 10 digits after the decimal point
            // is the best approach, according to https://en.wikipedia.org/wiki/IEEE_754
            return Round(doubleRes, 10);
        }

        private class ClientListDataSamplesInfo
        {
            public ClientListDataSamplesInfo()
            {
                FormattedListOfDataSamples = new List<FormattedDataSample<double>>();
                ConvertedListOfDataSamples = new List<DataSample<double>>();
            }

            public List<FormattedDataSample<double>> FormattedListOfDataSamples { get; }

            /// <summary>
            /// This has a setter, unlike the formatted list, because the no-quantity path replaces
            /// it with the input list.
            /// </summary>
            public List<DataSample<double>> ConvertedListOfDataSamples { get; set; }
        }

        private class ClientSingleDataSampleInfo
        {
            public ClientSingleDataSampleInfo()
            {
                // Both stay null for any step that was not requested or when the sample is null,
                // so callers read a null result.
                FormattedDataSample = null;
                ConvertedDataSample = null;
            }

            public FormattedDataSample<double>? FormattedDataSample { get; set; }

            public DataSample<double>? ConvertedDataSample { get; set; }
        }

        #endregion
        #endregion
    }
}
