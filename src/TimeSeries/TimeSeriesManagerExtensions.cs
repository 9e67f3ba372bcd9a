using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries.DataContainers;

using FendaVia.Em2s.Diagnostics;
using Contract = System.Diagnostics.Contracts.ContractReboot;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Extensions for <see cref="ITimeSeriesManager"/> that provide simplifies methods to manage time series easily.
    /// </summary>
    public static class TimeSeriesManagerExtensions
    {
        /// <summary>
        /// Deletes the data samples of the <paramref name="manager"/>, given a <paramref name="criteria"/> and <paramref name="options"/>, 
        /// asynchronously, using the default request context.
        /// </summary>
        /// <param name="manager">The manager.</param>
        /// <param name="criteria">The criteria to delete the data samples.</param>
        /// <param name="options">The options to delete the data samples.</param>
        /// <param name="cancellationToken">The cancellation token used to observe cancellation request.</param>
        /// <returns>
        /// A task that represents the asynchronous operation which will deletes the data samples of the <paramref name="manager"/>
        /// and returns the number of data samples deleted.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="manager"/> is <see langword="null"/>.
        ///     -or-
        ///     <paramref name="criteria"/> is <see langword="null"/>.
        /// </exception>
        /// <seealso href="http://blogs.msdn.com/b/pfxteam/archive/2012/03/05/10278165.aspx">
        /// Microsoft .NET Framework 4 Parallel Computing â€“ Task Cancellation
        /// </seealso>
        public static Task<DeletedDataSamplesResult> DeleteDataSamplesAsync(this ITimeSeriesManager manager, TimeSeriesDataSamplesDeletionCriteria criteria, TimeSeriesDataSamplesDeletionOptions options, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Only the manager and the criteria are checked here; options goes through as given,
            // null included, and the inner overload decides what to do with it.
            ValidationHelper.IsNotNull(manager, "manager");
            ValidationHelper.IsNotNull(criteria, "criteria");

            // Passing null as the data container makes the manager fall back to its default
            // request context.
            return manager.DeleteDataSamplesAsync(criteria, options, null, cancellationToken);
        }

        /// <summary>
        /// Deletes data samples status records of the <paramref name="manager"/>, given a <paramref name="criteria"/> and <paramref name="options"/>, asynchronously,
        /// using the default request context.
        /// </summary>
        /// <param name="manager">The manager.</param>
        /// <param name="criteria">The criteria to delete the data samples status records.</param>
        /// <param name="options">The options to delete the data samples status records.</param>
        /// <param name="cancellationToken">The cancellation token used to observe cancellation request.</param>
        /// <returns>
        /// A task that represents the asynchronous operation which will deletes the data samples status records for the <paramref name="manager"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="manager"/> is <see langword="null"/>.
        ///     -or-
        ///     <paramref name="criteria"/> is <see langword="null"/>.
        ///     -or-
        ///     <paramref name="options"/> is <see langword="null"/>.
        /// </exception>
        /// <seealso href="http://blogs.msdn.com/b/pfxteam/archive/2012/03/05/10278165.aspx">
        /// Microsoft .NET Framework 4 Parallel Computing â€“ Task Cancellation
        /// </seealso>
        public static Task DeleteDataSamplesStatusRecordsAsync(this ITimeSeriesManager manager, TimeSeriesDataSamplesStatusRecordsDeletionCriteria criteria, TimeSeriesDataSamplesStatusRecordsDeletionOptions options, CancellationToken cancellationToken = default(CancellationToken))
        {
            // This overload, unlike the sample deletion one, also rejects a null options.
            ValidationHelper.IsNotNull(manager, "manager");
            ValidationHelper.IsNotNull(criteria, "criteria");
            ValidationHelper.IsNotNull(options, "options");

            // A null data container selects the default request context.
            return manager.DeleteDataSamplesStatusRecordsAsync(criteria, options, null, cancellationToken);
        }

        /// <summary>
        /// Gets the data samples of a time series asynchronously by using a querying options, using the default request context.
        /// </summary>
        /// <typeparam name="TValue">The type of the value of the samples.</typeparam>
        /// <param name="manager">The time series manager.</param>
        /// <param name="timeSeries">The time series to get the data for.</param>
        /// <param name="query">The query to obtain the data.</param>
        /// <param name="cancellationToken">The cancellation token used to observe cancellation request.</param>
        /// <returns>
        /// A task that represents the asynchronous operation which gets the data samples of the <paramref name="timeSeries"/>,
        /// by using the supplied query and returns a list of data samples.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="manager"/> is <see langword="null"/>.
        ///     -or-
        ///     <paramref name="timeSeries"/> is <see langword="null"/>.
        ///     -or-
        ///     <paramref name="query"/> is <see langword="null"/>.
        /// </exception>
        /// <seealso href="http://blogs.msdn.com/b/pfxteam/archive/2012/03/05/10278165.aspx">
        /// Microsoft .NET Framework 4 Parallel Computing â€“ Task Cancellation
        /// </seealso>
        public static async Task<IReadOnlyList<DataSample<TValue>>> GetDataSamplesAsync<TValue>(this ITimeSeriesManager manager, TimeSeriesBase<TValue> timeSeries, IntervalTimeSeriesQuery query, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The single series is wrapped in a one-element array, so the batch result holds
            // exactly one entry and index 0 belongs to this series.
            ValidationHelper.IsNotNull(manager, "manager");
            ValidationHelper.IsNotNull(timeSeries, "timeSeries");
            ValidationHelper.IsNotNull(query, "query");

            // This goes through the batch overload without a data container, which in turn passes
            // null to the manager.
            return (await manager.GetDataSamplesAsync<TValue>(new[] { timeSeries }, query, cancellationToken).ConfigureAwait(false))[0].DataSamples;
        }

        /// <summary>
        /// Gets the data samples of a time series asynchronously by using a querying options and a <paramref name="dataContainer"/>.
        /// </summary>
        /// <typeparam name="TValue">The type of the value of the samples.</typeparam>
        /// <param name="manager">The time series manager.</param>
        /// <param name="timeSeries">The time series to get the data for.</param>
        /// <param name="query">The query to obtain the data.</param>
        /// <param name="dataContainer">The data container to use.</param>
        /// <param name="cancellationToken">The cancellation token used to observe cancellation request.</param>
        /// <returns>
        /// A task that represents the asynchronous operation which gets the data samples of the <paramref name="timeSeries"/>,
        /// by using the supplied query and returns a list of data samples.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="manager"/> is <see langword="null"/>.
        ///     -or-
        ///     <paramref name="timeSeries"/> is <see langword="null"/>.
        ///     -or-
        ///     <paramref name="query"/> is <see langword="null"/>.
        /// </exception>
        /// <seealso href="http://blogs.msdn.com/b/pfxteam/archive/2012/03/05/10278165.aspx">
        /// Microsoft .NET Framework 4 Parallel Computing â€“ Task Cancellation
        /// </seealso>
        public static async Task<IReadOnlyList<DataSample<TValue>>> GetDataSamplesAsync<TValue>(this ITimeSeriesManager manager, TimeSeriesBase<TValue> timeSeries, IntervalTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The validation matches the overload without a container, but dataContainer itself is
            // not checked and a null one is passed straight on.
            ValidationHelper.IsNotNull(manager, "manager");
            ValidationHelper.IsNotNull(timeSeries, "timeSeries");
            ValidationHelper.IsNotNull(query, "query");

            // Index 0 is the only entry, because exactly one series was sent in the request.
            return (await manager.GetDataSamplesAsync(new[] { timeSeries }, query, dataContainer, cancellationToken).ConfigureAwait(false))[0].DataSamples;
        }

        /// <summary>
        /// Gets asynchronously the data samples of a list of time series, using an interval time series query.
        /// </summary>
        /// <typeparam name="TValue">The type of the value of the samples.</typeparam>
        /// <param name="manager">The manager.</param>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="query">The query.</param>
        /// <param name="cancellationToken">The cancellation token used to observe cancellation request.</param>
        /// <returns>
        /// A task that represents the asynchronous operation which gets the data samples of a list of time series.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="timeSeries"/> is <see langword="null"/>.
        ///     -or-
        ///     <paramref name="query"/> is <see langword="null"/>.
        /// </exception>
        /// <exception cref="ArgumentException">
        ///     <paramref name="timeSeries"/> contains a <see langword="null"/> element.
        /// </exception>
        /// <seealso href="http://blogs.msdn.com/b/pfxteam/archive/2012/03/05/10278165.aspx">
        /// Microsoft .NET Framework 4 Parallel Computing â€“ Task Cancellation
        /// </seealso>
        public static Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(this ITimeSeriesManager manager, IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, IntervalTimeSeriesQuery query, CancellationToken cancellationToken = default(CancellationToken))
        {
            // No check is made on manager here; a null manager shows up only when the interface
            // call is made on it.
            ValidationHelper.IsNotNull(timeSeries, "timeSeries");
            // Every element must be non-null, and one null element in the list fails the whole
            // call with an ArgumentException before any query runs.
            Contract.Requires<ArgumentException>(Contract.ForAll(timeSeries, ts => ts != null));
            ValidationHelper.IsNotNull(query, "query");

            // The batch call with a null container is the point where the interval query reaches
            // the manager.
            return manager.GetDataSamplesAsync<TValue>(timeSeries, query, null, cancellationToken);
        }

        /// <summary>
        /// Gets the data samples of a time series asynchronously by using a querying options, using the default request context.
        /// </summary>
        /// <typeparam name="TValue">The type of the value of the samples.</typeparam>
        /// <param name="manager">The time series manager.</param>
        /// <param name="timeSeries">The time series to get the data for.</param>
        /// <param name="query">The query to obtain the data.</param>
        /// <param name="cancellationToken">The cancellation token used to observe cancellation request.</param>
        /// <returns>
        /// A task that represents the asynchronous operation which gets the data samples of the <paramref name="timeSeries"/>,
        /// by using the supplied query and returns a list of data samples.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="manager"/> is <see langword="null"/>.
        ///     -or-
        ///     <paramref name="timeSeries"/> is <see langword="null"/>.
        ///     -or-
        ///     <paramref name="query"/> is <see langword="null"/>.
        /// </exception>
        /// <seealso href="http://blogs.msdn.com/b/pfxteam/archive/2012/03/05/10278165.aspx">
        /// Microsoft .NET Framework 4 Parallel Computing â€“ Task Cancellation
        /// </seealso>
        public static async Task<IReadOnlyList<DataSample<TValue>>> GetDataSamplesAsync<TValue>(this ITimeSeriesManager manager, TimeSeriesBase<TValue> timeSeries, InstantTimeSeriesQuery query, CancellationToken cancellationToken = default(CancellationToken))
        {
            // This is the instant-query counterpart of the single-series interval overload and
            // follows the same wrap-and-take-first pattern.
            ValidationHelper.IsNotNull(manager, "manager");
            ValidationHelper.IsNotNull(timeSeries, "timeSeries");
            ValidationHelper.IsNotNull(query, "query");

            // The wrapped array has length 1, so index 0 holds the samples for this series.
            return (await manager.GetDataSamplesAsync<TValue>(new[] { timeSeries }, query, cancellationToken).ConfigureAwait(false))[0].DataSamples;
        }

        /// <summary>
        /// Gets the data samples of a time series asynchronously by using a querying options and a <paramref name="dataContainer"/>.
        /// </summary>
        /// <typeparam name="TValue">The type of the value of the samples.</typeparam>
        /// <param name="manager">The time series manager.</param>
        /// <param name="timeSeries">The time series to get the data for.</param>
        /// <param name="query">The query to obtain the data.</param>
        /// <param name="dataContainer">The data container to use.</param>
        /// <param name="cancellationToken">The cancellation token used to observe cancellation request.</param>
        /// <returns>
        /// A task that represents the asynchronous operation which gets the data samples of the <paramref name="timeSeries"/>,
        /// by using the supplied query and returns a list of data samples.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="manager"/> is <see langword="null"/>.
        ///     -or-
        ///     <paramref name="timeSeries"/> is <see langword="null"/>.
        ///     -or-
        ///     <paramref name="query"/> is <see langword="null"/>.
        /// </exception>
        /// <seealso href="http://blogs.msdn.com/b/pfxteam/archive/2012/03/05/10278165.aspx">
        /// Microsoft .NET Framework 4 Parallel Computing â€“ Task Cancellation
        /// </seealso>
        public static async Task<IReadOnlyList<DataSample<TValue>>> GetDataSamplesAsync<TValue>(this ITimeSeriesManager manager, TimeSeriesBase<TValue> timeSeries, InstantTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default(CancellationToken))
        {
            // dataContainer is not validated and may be null.
            ValidationHelper.IsNotNull(manager, "manager");
            ValidationHelper.IsNotNull(timeSeries, "timeSeries");
            ValidationHelper.IsNotNull(query, "query");

            // The result has one entry per series sent, and here only one was sent.
            return (await manager.GetDataSamplesAsync(new[] { timeSeries }, query, dataContainer, cancellationToken).ConfigureAwait(false))[0].DataSamples;
        }

        /// <summary>
        /// Gets asynchronously the data samples of a list of time series, using an instant time series query.
        /// </summary>
        /// <typeparam name="TValue">The type of the value of the samples.</typeparam>
        /// <param name="manager">The manager.</param>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="query">The query.</param>
        /// <param name="cancellationToken">The cancellation token used to observe cancellation request.</param>
        /// <returns>
        /// A task that represents the asynchronous operation which gets the data samples of a list of time series.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="timeSeries"/> is <see langword="null"/>.
        ///     -or-
        ///     <paramref name="query"/> is <see langword="null"/>.
        /// </exception>
        /// <exception cref="ArgumentException">
        ///     <paramref name="timeSeries"/> contains a <see langword="null"/> element.
        /// </exception>
        /// <seealso href="http://blogs.msdn.com/b/pfxteam/archive/2012/03/05/10278165.aspx">
        /// Microsoft .NET Framework 4 Parallel Computing â€“ Task Cancellation
        /// </seealso>
        public static Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(this ITimeSeriesManager manager, IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, InstantTimeSeriesQuery query, CancellationToken cancellationToken = default(CancellationToken))
        {
            // No check is made on manager; only the list, its elements and the query are checked.
            ValidationHelper.IsNotNull(timeSeries, "timeSeries");
            // A null element anywhere in the list makes the whole request fail with an
            // ArgumentException.
            Contract.Requires<ArgumentException>(Contract.ForAll(timeSeries, ts => ts != null));
            ValidationHelper.IsNotNull(query, "query");

            return manager.GetDataSamplesAsync<TValue>(timeSeries, query, null, cancellationToken);
        }

        /// <summary>
        /// Gets asynchronously the data sample of a list of time series, using a sampled time series query.
        /// </summary>
        /// <typeparam name="TValue">The type of the value of the samples.</typeparam>
        /// <param name="manager">The manager of the time series.</param>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="query">The query.</param>
        /// <param name="cancellationToken">The cancellation token used to observe cancellation request.</param>
        /// <returns>
        /// A task that represents the asynchronous operation which gets the data sample of a list of time series.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="manager"/> is <see langword="null"/>.
        ///     -or-
        ///     <paramref name="timeSeries"/> is <see langword="null"/>.
        ///     -or-
        ///     <paramref name="query"/> is <see langword="null"/>.
        /// </exception>
        /// <exception cref="ArgumentException">
        ///     The <see cref="TimeSeriesQuery.DataSampleCount"/> of the <paramref name="query"/> is not 1.
        /// </exception>
        /// <seealso href="http://blogs.msdn.com/b/pfxteam/archive/2012/03/05/10278165.aspx">
        /// Microsoft .NET Framework 4 Parallel Computing â€“ Task Cancellation
        /// </seealso>
        public static async Task<IReadOnlyList<TimeSeriesDataSample<TValue>>> GetDataSampleAsync<TValue>(this ITimeSeriesManager manager, IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, InstantTimeSeriesQuery query, CancellationToken cancellationToken = default(CancellationToken))
        {
            ValidationHelper.IsNotNull(manager, "manager");
            ValidationHelper.IsNotNull(timeSeries, "timeSeries");
            ValidationHelper.IsNotNull(query, "query");
            // The query must ask for exactly one sample per series, and this is what makes
            // SingleOrDefault below valid.
            Contract.Requires<ArgumentException>(query.DataSampleCount == 1);

            // Each series maps to its single sample, or to the default value when none was found.
            // SingleOrDefault throws if the manager returns more than one sample despite the count
            // of 1.
            return (await manager.GetDataSamplesAsync<TValue>(timeSeries, query, cancellationToken).ConfigureAwait(false)).Select(ts => new TimeSeriesDataSample<TValue>(ts.TimeSeries, ts.DataSamples.SingleOrDefault())).ToArray();
        }

        /// <summary>
        /// Gets asynchronously the data sample of a list of time series, using a sampled time series query together with a <paramref name="dataContainer"/>.
        /// </summary>
        /// <typeparam name="TValue">The type of the value of the samples.</typeparam>
        /// <param name="manager">The manager of the time series.</param>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="query">The query.</param>
        /// <param name="dataContainer">The data container to use.</param>
        /// <param name="cancellationToken">The cancellation token used to observe cancellation request.</param>
        /// <returns>
        /// A task that represents the asynchronous operation which gets the data sample of a list of time series.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="manager"/> is <see langword="null"/>.
        ///     -or-
        ///     <paramref name="timeSeries"/> is <see langword="null"/>.
        ///     -or-
        ///     <paramref name="query"/> is <see langword="null"/>.
        /// </exception>
        /// <exception cref="ArgumentException">
        ///     The <see cref="TimeSeriesQuery.DataSampleCount"/> of the <paramref name="query"/> is not 1.
        /// </exception>
        /// <seealso href="http://blogs.msdn.com/b/pfxteam/archive/2012/03/05/10278165.aspx">
        /// Microsoft .NET Framework 4 Parallel Computing â€“ Task Cancellation
        /// </seealso>
        public static async Task<IReadOnlyList<TimeSeriesDataSample<TValue>>> GetDataSampleAsync<TValue>(this ITimeSeriesManager manager, IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, InstantTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default(CancellationToken))
        {
            ValidationHelper.IsNotNull(manager, "manager");
            ValidationHelper.IsNotNull(timeSeries, "timeSeries");
            ValidationHelper.IsNotNull(query, "query");
            // This is the same single-sample rule as the overload without a container, and the
            // result is again one entry per input series.
            Contract.Requires<ArgumentException>(query.DataSampleCount == 1);

            // Each series with no sample in range yields default(DataSample<TValue>) rather than
            // being dropped.
            return (await manager.GetDataSamplesAsync<TValue>(timeSeries, query, dataContainer, cancellationToken).ConfigureAwait(false)).Select(ts => new TimeSeriesDataSample<TValue>(ts.TimeSeries, ts.DataSamples.SingleOrDefault())).ToArray();
        }

        /// <summary>
        /// Gets the data sample of a time series asynchronously by using a querying options together with the default request context.
        /// </summary>
        /// <typeparam name="TValue">The type of the value of the samples.</typeparam>
        /// <param name="manager">The time series manager.</param>
        /// <param name="timeSeries">The time series to get the data for.</param>
        /// <param name="query">The query to obtain the data.</param>
        /// <param name="cancellationToken">The cancellation token used to observe cancellation request.</param>
        /// <returns>
        /// A task that represents the asynchronous operation which gets the data sample of <paramref name="timeSeries"/>,
        /// by using the supplied query and returns a data sample.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="manager"/> is <see langword="null"/>.
        ///     -or-
        ///     <paramref name="timeSeries"/> is <see langword="null"/>.
        ///     -or-
        ///     <paramref name="query"/> is <see langword="null"/>.
        /// </exception>
        /// <exception cref="ArgumentException">
        ///     The <see cref="TimeSeriesQuery.DataSampleCount"/> of the <paramref name="query"/> is not 1.
        /// </exception>
        /// <seealso href="http://blogs.msdn.com/b/pfxteam/archive/2012/03/05/10278165.aspx">
        /// Microsoft .NET Framework 4 Parallel Computing â€“ Task Cancellation
        /// </seealso>
        public static async Task<DataSample<TValue>> GetDataSampleAsync<TValue>(this ITimeSeriesManager manager, TimeSeriesBase<TValue> timeSeries, InstantTimeSeriesQuery query, CancellationToken cancellationToken = default(CancellationToken))
        {
            ValidationHelper.IsNotNull(manager, "manager");
            ValidationHelper.IsNotNull(timeSeries, "timeSeries");
            ValidationHelper.IsNotNull(query, "query");
            // This check repeats the one in the list overload, so a bad count fails before the
            // one-element array is built.
            Contract.Requires<ArgumentException>(query.DataSampleCount == 1);

            // The first entry's DataSample may be the default value when the series has no sample
            // for the query.
            return (await manager.GetDataSampleAsync<TValue>(new[] {timeSeries}, query, cancellationToken).ConfigureAwait(false))[0].DataSample;
        }

        /// <summary>
        /// Gets the data sample of a time series asynchronously by using a querying options and a <paramref name="dataContainer"/>.
        /// </summary>
        /// <typeparam name="TValue">The type of the value of the samples.</typeparam>
        /// <param name="manager">The time series manager.</param>
        /// <param name="timeSeries">The time series to get the data for.</param>
        /// <param name="query">The query to obtain the data.</param>
        /// <param name="dataContainer">The data container to use.</param>
        /// <param name="cancellationToken">The cancellation token used to observe cancellation request.</param>
        /// <returns>
        /// A task that represents the asynchronous operation which gets the data sample of <paramref name="timeSeries"/>,
        /// by using the supplied query and returns a data sample.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="manager"/> is <see langword="null"/>.
        ///     -or-
        ///     <paramref name="timeSeries"/> is <see langword="null"/>.
        ///     -or-
        ///     <paramref name="query"/> is <see langword="null"/>.
        /// </exception>
        /// <exception cref="ArgumentException">
        ///     The <see cref="TimeSeriesQuery.DataSampleCount"/> of the <paramref name="query"/> is not 1.
        /// </exception>
        /// <seealso href="http://blogs.msdn.com/b/pfxteam/archive/2012/03/05/10278165.aspx">
        /// Microsoft .NET Framework 4 Parallel Computing â€“ Task Cancellation
        /// </seealso>
        public static async Task<DataSample<TValue>> GetDataSampleAsync<TValue>(this ITimeSeriesManager manager, TimeSeriesBase<TValue> timeSeries, InstantTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default(CancellationToken))
        {
            ValidationHelper.IsNotNull(manager, "manager");
            ValidationHelper.IsNotNull(timeSeries, "timeSeries");
            ValidationHelper.IsNotNull(query, "query");
            // The count must be 1, because the list overload below projects through
            // SingleOrDefault.
            Contract.Requires<ArgumentException>(query.DataSampleCount == 1);

            // Index 0 corresponds to the single series that was wrapped.
            return (await manager.GetDataSampleAsync<TValue>(new[] { timeSeries }, query, dataContainer, cancellationToken).ConfigureAwait(false))[0].DataSample;
        }

        /// <summary>
        /// Saves the data samples of a time series asynchronously with the default request context.
        /// </summary>
        /// <typeparam name="TValue">The type of the value of the samples.</typeparam>
        /// <param name="manager">The time series manager.</param>
        /// <param name="timeSeries">The time series for which to save the data.</param>
        /// <param name="dataSamples">The data samples to save.</param>
        /// <param name="cancellationToken">The cancellation token used to observe cancellation request.</param>
        /// <returns>
        /// A task that represents the asynchronous operation which saves the specifid data samples of the <paramref name="timeSeries"/>
        /// and returns a list of the created data identifiers.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="manager"/> is <see langword="null"/>.
        ///     -or-
        ///     <paramref name="timeSeries"/> is <see langword="null"/>.
        /// </exception>
        /// <seealso href="http://blogs.msdn.com/b/pfxteam/archive/2012/03/05/10278165.aspx">
        /// Microsoft .NET Framework 4 Parallel Computing â€“ Task Cancellation
        /// </seealso>
        public static Task<IReadOnlyList<SavedDataSample<TValue>>> SaveDataSamplesAsync<TValue>(this ITimeSeriesManager manager, TimeSeriesBase<TValue> timeSeries, IReadOnlyCollection<DataSample<TValue>> dataSamples, CancellationToken cancellationToken = default(CancellationToken))
        {
            // dataSamples is not checked here; whether null or empty is accepted depends on the
            // manager.
            ValidationHelper.IsNotNull(manager, "manager");
            ValidationHelper.IsNotNull(timeSeries, "timeSeries");

            // This forwards to the container overload below with a null container.
            return manager.SaveDataSamplesAsync(timeSeries, dataSamples, null, cancellationToken);
        }

        /// <summary>
        /// Saves the data samples of a time series asynchronously with the default request context.
        /// </summary>
        /// <typeparam name="TValue">The type of the value of the samples.</typeparam>
        /// <param name="manager">The time series manager.</param>
        /// <param name="timeSeries">The time series for which to save the data.</param>
        /// <param name="dataSamples">The data samples to save.</param>
        /// <param name="dataContainer">The data container.</param>
        /// <param name="cancellationToken">The cancellation token used to observe cancellation request.</param>
        /// <returns>
        /// A task that represents the asynchronous operation which saves the specified data samples of the <paramref name="timeSeries"/>
        /// and returns a list of the created data identifiers.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="manager"/> is <see langword="null"/>.
        ///     -or-
        ///     <paramref name="timeSeries"/> is <see langword="null"/>.
        /// </exception>
        /// <seealso href="http://blogs.msdn.com/b/pfxteam/archive/2012/03/05/10278165.aspx">
        /// Microsoft .NET Framework 4 Parallel Computing â€“ Task Cancellation
        /// </seealso>
        public static async Task<IReadOnlyList<SavedDataSample<TValue>>> SaveDataSamplesAsync<TValue>(this ITimeSeriesManager manager, TimeSeriesBase<TValue> timeSeries, IReadOnlyCollection<DataSample<TValue>> dataSamples, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Neither dataSamples nor dataContainer is validated.
            ValidationHelper.IsNotNull(manager, "manager");
            ValidationHelper.IsNotNull(timeSeries, "timeSeries");

            // The series and its samples are wrapped into a one-element batch, so TimeSeries[0] in
            // the result belongs to this series.
            var result = await manager.SaveDataSamplesAsync(new[] { new TimeSeriesDataSamples<TValue>(timeSeries, dataSamples) }, dataContainer, cancellationToken).ConfigureAwait(false);
            return result.TimeSeries[0].DataSamples;
        }

        /// <summary>
        /// Saves the data samples of a time series asynchronously.
        /// </summary>
        /// <typeparam name="TValue">The type of the value of the samples.</typeparam>
        /// <param name="manager">The time series manager.</param>
        /// <param name="timeSeriesDataSamples">The ids of the time series and the data samples to save.</param>
        /// <param name="cancellationToken">The cancellation token used to observe cancellation request.</param>
        /// <returns>
        /// A task that represents the asynchronous operation which saves the specified data samples of the given time series
        /// and returns a list of the created data for each time series.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="manager"/> is <see langword="null"/>.
        ///     -or-
        ///     <paramref name="timeSeriesDataSamples"/> is <see langword="null"/>.
        /// </exception>
        /// <seealso href="http://blogs.msdn.com/b/pfxteam/archive/2012/03/05/10278165.aspx">
        /// Microsoft .NET Framework 4 Parallel Computing â€“ Task Cancellation
        /// </seealso>
        public static Task<SavedDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue>(this ITimeSeriesManager manager, IReadOnlyList<TimeSeriesDataSamples<TValue>> timeSeriesDataSamples, CancellationToken cancellationToken = default(CancellationToken))
        {
            ValidationHelper.IsNotNull(manager, "manager");
            // The elements of the list are not checked for null here.
            ValidationHelper.IsNotNull(timeSeriesDataSamples, "timeSeriesDataSamples");

            // A null container selects the default request context.
            return manager.SaveDataSamplesAsync(timeSeriesDataSamples, null, cancellationToken);
        }

        /// <summary>
        /// Gets asynchronously the properties of a time series.
        /// </summary>
        /// <typeparam name="TValue">The type of values of the <paramref name="timeSeries"/>.</typeparam>
        /// <param name="manager">The time series manager.</param>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="cancellationToken">The cancellation token used to observe cancellation request.</param>
        /// <returns>
        /// A task that represents the asynchronous operation which gets the properties of <paramref name="timeSeries"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="manager"/> is <see langword="null"/>.
        ///     -or-
        ///     <paramref name="timeSeries"/> is <see langword="null"/>.
        /// </exception>
        /// <seealso href="http://blogs.msdn.com/b/pfxteam/archive/2012/03/05/10278165.aspx">
        /// Microsoft .NET Framework 4 Parallel Computing â€“ Task Cancellation
        /// </seealso>
        public static Task<ITimeSeriesProperties> GetPropertiesAsync<TValue>(this ITimeSeriesManager manager, TimeSeriesBase<TValue> timeSeries, CancellationToken cancellationToken = default(CancellationToken))
        {
            ValidationHelper.IsNotNull(manager, "manager");
            ValidationHelper.IsNotNull(timeSeries, "timeSeries");

            // A null data container selects the default request context.
            return manager.GetPropertiesAsync(timeSeries, null, cancellationToken);
        }

        /// <summary>
        /// Save asynchronously the properties of a time series.
        /// </summary>
        /// <typeparam name="TValue">The type of values of the <paramref name="timeSeries"/>.</typeparam>
        /// <param name="manager">The time series manager.</param>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="properties">
        /// The properties of the time series to save.
        /// </param>
        /// <param name="cancellationToken">The cancellation token used to observe cancellation request.</param>
        /// <returns>
        /// A task that represents the asynchronous operation which saves the properties of <paramref name="timeSeries"/>,
        /// with the defined <paramref name="properties"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="manager"/> is <see langword="null"/>.
        ///     -or-
        ///     <paramref name="timeSeries"/> is <see langword="null"/>.
        ///     -or-
        ///     <paramref name="properties"/> is <see langword="null"/>.
        /// </exception>
        /// <seealso href="http://blogs.msdn.com/b/pfxteam/archive/2012/03/05/10278165.aspx">
        /// Microsoft .NET Framework 4 Parallel Computing â€“ Task Cancellation
        /// </seealso>
        public static Task SavePropertiesAsync<TValue>(this ITimeSeriesManager manager, TimeSeriesBase<TValue> timeSeries, ITimeSeriesPersistableProperties properties, CancellationToken cancellationToken = default(CancellationToken))
        {
            ValidationHelper.IsNotNull(manager, "manager");
            ValidationHelper.IsNotNull(timeSeries, "timeSeries");
            // properties must be non-null, unlike the data container, which is always passed as
            // null here.
            ValidationHelper.IsNotNull(properties, "properties");

            return manager.SavePropertiesAsync(timeSeries, properties, null, cancellationToken);
        }
    }
}
