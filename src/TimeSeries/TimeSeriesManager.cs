using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Options;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Threading;
using FendaVia.Em2s.TimeSeries.DataContainers;
using FendaVia.Em2s.TimeSeries.DataSamples;
using Lordetro.Em2s.Bus;

namespace FendaVia.Em2s.TimeSeries
{
	/// <summary>
	/// Gestor de series temporales.
	/// </summary>
	public sealed class TimeSeriesManager : ITimeSeriesManager
	{
        private static readonly Type genericTimeSeriesType = typeof(ITimeSeries<>);
        private static readonly ConcurrentDictionary<Type, Type> dataSamplesTypes = new();

        /// <summary>
        /// This picks the generic GetRepository overload through reflection, so that it can be
        /// called with a sample type known only at run time. Single throws at type load if a second
        /// generic non-public instance method with that name is added.
        /// </summary>
        private static readonly MethodInfo getRepositoryMethod =
            typeof(TimeSeriesManager)
                .GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
                .Single(method => method.Name == nameof(GetRepository) && method.IsGenericMethod);

        /// <summary>
        /// This non-generic base lets the grouped deletion code call repositories without knowing
        /// TValue. It is used as a GroupBy key, so grouping relies on reference equality of the
        /// cached wrappers.
        /// </summary>
        private abstract class TimeSeriesRepositoryWrapper
        {
			public abstract Task<DeletedDataSamplesResult> DeleteDataSamplesAsync(
				TimeSeriesDataContainer dataContainer,
				TimeSeriesDataSamplesDeletionCriteria criteria,
				TimeSeriesDataSamplesDeletionOptions options,
				CancellationToken cancellationToken = default);

			public abstract Task DeleteDataSamplesStatusRecordsAsync(
				TimeSeriesDataContainer dataContainer,
				TimeSeriesDataSamplesStatusRecordsDeletionCriteria criteria,
				TimeSeriesDataSamplesStatusRecordsDeletionOptions options,
				CancellationToken cancellationToken = default);
		}

        private sealed class TimeSeriesRepositoryWrapper<TValue> : TimeSeriesRepositoryWrapper
        {
            private readonly ITimeSeriesRepository<TValue> repository;

            public TimeSeriesRepositoryWrapper(ITimeSeriesRepository<TValue> repository)
            {
                ValidationHelper.IsNotNull(repository, nameof(repository));
                this.repository = repository;
            }

			public override Task<DeletedDataSamplesResult> DeleteDataSamplesAsync(
				TimeSeriesDataContainer dataContainer,
				TimeSeriesDataSamplesDeletionCriteria criteria,
				TimeSeriesDataSamplesDeletionOptions options,
                CancellationToken cancellationToken = default)
            {
				return repository.DeleteDataSamplesAsync(dataContainer, criteria, options, cancellationToken);
			}

			public override Task DeleteDataSamplesStatusRecordsAsync(
				TimeSeriesDataContainer dataContainer,
				TimeSeriesDataSamplesStatusRecordsDeletionCriteria criteria,
				TimeSeriesDataSamplesStatusRecordsDeletionOptions options,
				CancellationToken cancellationToken = default)
			{
				return repository.DeleteDataSamplesStatusRecordsAsync(dataContainer, criteria, options, cancellationToken);
            }
        }

		private readonly ITimeSeriesDataContainerManager containerManager;
        private readonly ITimeSeriesRepositoryManager repositoryManager;
        private readonly IInternalEventBus eventBus;
        private readonly ConcurrentDictionary<object, TimeSeriesRepositoryWrapper> wrappedRepositories = new();
        private ConcurrentDictionary<ITimeSeries, object> repositories;
        private readonly SemaphoreSlim semaphore;

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSeriesManager"/> class.
        /// </summary>
        /// <param name="containerManager">Administrador de contenedores de series temporales.</param>
        /// <param name="repositoryManager">Administrador de repositorios de series temporales.</param>
        /// <param name="options">Opciones de configuración del administrador.</param>
        public TimeSeriesManager(ITimeSeriesDataContainerManager containerManager, ITimeSeriesRepositoryManager repositoryManager,
            IExecutionApplication serviceProvider, IOptions<TimeSeriesManagerOptions> options)
        {
            ValidationHelper.IsNotNull(containerManager, nameof(containerManager));
            ValidationHelper.IsNotNull(repositoryManager, nameof(repositoryManager));
            // The options are checked for null here, but MaxConcurrentRequestsNumber is not
            // checked until the semaphore is created.
            ValidationHelper.IsNotNull(options, null);

			this.containerManager = containerManager;
			this.repositoryManager = repositoryManager;

            repositories = new();

			this.eventBus = (IInternalEventBus)serviceProvider.TryGetService(typeof(IInternalEventBus));
			// The count comes straight from the options: a value of zero makes every write wait
			// until it is cancelled, and a negative value makes the SemaphoreSlim constructor
			// throw.
			semaphore = new SemaphoreSlim(options.Value.MaxConcurrentRequestsNumber);
		}

		/// <summary>
		/// Obtiene las muestras de datos de las series temporales indicadas.
		/// </summary>
		/// <typeparam name="TValue">Tipo de dato de las muestras de dato.</typeparam>
		/// <param name="timeSeries">Series temporales de las que se van a obtener las muestras de datos.</param>
		/// <param name="query">Consulta a ejecutar.</param>
		/// <param name="dataContainer">
		/// Contenedor de series temporales en el que se realizará la operación o <see langword="null"/>
		/// para que se use el contenedor por defecto.
		/// </param>
		/// <param name="cancellationToken">Token para cancelar la operación.</param>
		/// <returns>Una tarea que representa la ejecución del método.</returns>
		public async Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(
			IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, InstantTimeSeriesQuery query,
			TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
		{
			ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
			ValidationHelper.IsNotNull(query, nameof(query));
			CheckObjectState();

            dataContainer ??= await containerManager.GetDefaultAsync(cancellationToken).ConfigureAwait(false);

            TimeSeriesDataSamples<TValue>[] result = new TimeSeriesDataSamples<TValue>[timeSeries.Count];

            // Disabled series are never sent to a repository. The remaining series are grouped by
            // repository, and Index records each one's position in the caller's list.
            foreach (var grouping in
                timeSeries
                    .Select((ts, index) => new { TimeSeries = ts, Index = index })
                    .Where(ts => !ts.TimeSeries.IsDisabled)
                    .GroupBy(ts => GetRepository(ts.TimeSeries)).ToArray())
            {
                var ts = grouping.ToArray();

                IReadOnlyList<TimeSeriesDataSamples<TValue>> timeSeriesDataSamples =
                    await grouping.Key.GetDataSamplesAsync(dataContainer, ts.Select(g => g.TimeSeries).ToArray(),
                        query, cancellationToken).ConfigureAwait(false);

                for (int t = 0; t < timeSeriesDataSamples.Count; t++)
                {
                    // This mapping assumes the repository returns one result per input series, in
                    // the same order as its input. A shorter result list leaves null slots in the
                    // result.
                    result[ts[t].Index] = timeSeriesDataSamples[t];
                }
            }

            // Disabled series get an empty sample set, so every position in the result matches the
            // input.
            for (int n = 0; n < result.Length; n++)
            {
                if (timeSeries[n].IsDisabled)
                {
                    result[n] = new TimeSeriesDataSamples<TValue>(timeSeries[n], Array.Empty<DataSample<TValue>>());
                }
            }

            return result;
		}

		/// <summary>
		/// Obtiene las muestras de datos de las series temporales indicadas
		/// relativas al tiempo absoluto de ejecución de la consulta.
		/// </summary>
		/// <typeparam name="TValue">Tipo de dato de las muestras de dato.</typeparam>
		/// <param name="timeSeries">Series temporales de las que se van a obtener las muestras de datos.</param>
		/// <param name="query">Consulta a ejecutar.</param>
		/// <param name="dataContainer">
		/// Contenedor de series temporales en el que se realizará la operación o <see langword="null"/>
		/// para que se use el contenedor por defecto.
		/// </param>
		/// <param name="cancellationToken">Token para cancelar la operación.</param>
		/// <returns>Una tarea que representa la ejecución del método.</returns>
		public async Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(
			IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, IntervalTimeSeriesQuery query,
			TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
		{
			ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
			ValidationHelper.IsNotNull(query, nameof(query));
			CheckObjectState();

            dataContainer ??= await containerManager.GetDefaultAsync(cancellationToken).ConfigureAwait(false);

            TimeSeriesDataSamples<TValue>[] result = new TimeSeriesDataSamples<TValue>[timeSeries.Count];

            // Same grouping and order mapping as the instant query overload.
            foreach (var grouping in timeSeries
                .Select((ts, index) => new { TimeSeries = ts, Index = index })
                .Where(ts => !ts.TimeSeries.IsDisabled)
                .GroupBy(ts => GetRepository(ts.TimeSeries)).ToArray())
            {
                var ts = grouping.ToArray();

                IReadOnlyList<TimeSeriesDataSamples<TValue>> timeSeriesDataSamples =
                    await grouping.Key.GetDataSamplesAsync(dataContainer, ts.Select(g => g.TimeSeries).ToArray(),
                        query, cancellationToken).ConfigureAwait(false);

                for (int t = 0; t < timeSeriesDataSamples.Count; t++)
                {
                    result[ts[t].Index] = timeSeriesDataSamples[t];
                }
            }

            for (int n = 0; n < result.Length; n++)
            {
                if (timeSeries[n].IsDisabled)
                {
                    result[n] = new TimeSeriesDataSamples<TValue>(timeSeries[n], Array.Empty<DataSample<TValue>>());
                }
            }

            return result;
		}

        /// <summary>
		/// Añade o actualiza las muestras de datos de las series temporales indicadas.
		/// </summary>
        /// <typeparam name="TValue">Tipo de dato de las muestras de dato.</typeparam>
		/// <param name="timeSeriesDataSamples">
        /// Series temporales con las muestras de datos a añadir o actualizar.
        /// </param>
		/// <param name="cancellationToken">Token para cancelar la operación.</param>
        /// <param name="dataContainer">
		/// Contenedor de datos en el que se realizará la operación.
		/// Si es <see langword="null"/>, se usará el contenedor por defecto.
		/// </param>
        /// <returns>
        /// Una tarea que representa la ejecución del método.
        /// El resultado de la tarea son las muestras de datos ya guardados.
        /// </returns>
        public async Task<SavedDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue>(
            IReadOnlyList<TimeSeriesDataSamples<TValue>> timeSeriesDataSamples, TimeSeriesDataContainer dataContainer,
            CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(timeSeriesDataSamples, nameof(timeSeriesDataSamples));
            CheckObjectState();

            // Saves, deletions and status-record deletions share this semaphore, so at most
            // MaxConcurrentRequestsNumber of them run at once; reads and property calls do not
            // take it. The slot is held until the event has been published, so a slow event bus
            // also holds back other writes.
            using (await CancellableSemaphore.WaitWithCancellationAsync(semaphore, cancellationToken))
            {
                // Si el periodo buffer bloqueado está cubierto, falla la operación.
                foreach (TimeSeriesDataSamples<TValue> tsDataSample in timeSeriesDataSamples)
                {
                    // The lock check runs before the default container is resolved, so when the
                    // caller passes null the series is asked for its lock time with a null
                    // container. Every series is checked before anything is written, so one locked
                    // series rejects the whole batch and nothing is saved.
                    DateTime? lockTime = await tsDataSample.TimeSeries.GetLockTimeAsync(dataContainer, cancellationToken);

                    // A sample exactly at the lock time is rejected too. For example, with a lock
                    // time of 10:00, a sample at 10:00 throws and a sample at 10:00:01 passes.
                    if (lockTime != null && tsDataSample.DataSamples.Any(ds => ds.Time <= lockTime.Value))
                    {
                        throw new TimeSeriesLockException(StringHelper.FormatCurrentUICulture(
                            TimeSeriesUIResources.DataSamplesBeforeLockTime, tsDataSample.TimeSeries.Name, lockTime,
                            tsDataSample.TimeSeries.Id));
                    }
                }

                dataContainer ??= await containerManager.GetDefaultAsync(cancellationToken).ConfigureAwait(false);

                SavedTimeSeriesDataSamples<TValue>[] result = new SavedTimeSeriesDataSamples<TValue>[timeSeriesDataSamples.Count];

                foreach (var grouping in
                    timeSeriesDataSamples
                        .Select((ts, index) => new { TimeSeries = ts, Index = index })
                        .Where(tsds => tsds.TimeSeries.DataSamples.Count > 0)
                        .GroupBy(tsds => GetRepository(tsds.TimeSeries.TimeSeries)).ToArray())
                {
                    var ts = grouping.ToArray();

                    SavedDataSamplesResult<TValue> groupResult = await grouping.Key.SaveDataSamplesAsync(
                        dataContainer, ts.Select(g => g.TimeSeries).ToArray(), cancellationToken).ConfigureAwait(false);

                    for (int t = 0; t < groupResult.TimeSeries.Count; t++)
                    {
                        // As with reads, the saved results must come back in input order for the
                        // index mapping to be right.
                        result[ts[t].Index] = groupResult.TimeSeries[t];
                    }
                }

                // Casos en los que no se guardan muestras. Se devuelve el array de muestras vacío.
                for (int n = 0; n < result.Length; n++)
                {
                    if (timeSeriesDataSamples[n].DataSamples.Count == 0)
                    {
                        result[n] = new SavedTimeSeriesDataSamples<TValue>(timeSeriesDataSamples[n].TimeSeries, Array.Empty<SavedDataSample<TValue>>());
                    }
                }
                // Fin: Casos en los que no se guardan muestras. Se devuelve el array de muestras vacío.

                List<SavedScalarTimeSeriesDataSamplesInfo> savedTimeSeriesDataSamplesInfos = new List<SavedScalarTimeSeriesDataSamplesInfo>();
                for (int i = 0; i < result.Length; i++)
                {
                    // Only double series are collected for the event. For any other TValue the
                    // list stays empty.
                    UpdateSaveScalarTimeSeriesForPublication<TValue>(result[i], savedTimeSeriesDataSamplesInfos);
                }

                // For double series the saved event is published even when no sample was saved.
                // The delete event, by contrast, is skipped when its list is empty.
                await PublishSaveOperationEventAsync<TValue>(savedTimeSeriesDataSamplesInfos, dataContainer,
                    cancellationToken);

                return new SavedDataSamplesResult<TValue>(result);
            }
        }

        private void UpdateSaveScalarTimeSeriesForPublication<TValue>(SavedTimeSeriesDataSamples<TValue> savedTimeSeriesDataSample,
            List<SavedScalarTimeSeriesDataSamplesInfo> savedTimeSeriesDataSamplesInfos)
	    {
		    if(typeof(TValue) != typeof(double))
		    {
			    return;
		    }

            // This takes the Final value of each saved sample. The cast is always valid, because
            // this point is only reached when TValue is double.
            var doubleDataSampleInfo = savedTimeSeriesDataSample.DataSamples.Select(dts => (dts.Final as DataSample<double>).ToDoubleDataSampleInfo());
            SavedScalarTimeSeriesDataSamplesInfo savedTimeSeriesDataSamplesInfo = new(savedTimeSeriesDataSample.TimeSeries.Id, doubleDataSampleInfo.ToArray());
			savedTimeSeriesDataSamplesInfos.Add(savedTimeSeriesDataSamplesInfo);
	    }

		/// <summary>
		/// Elimina de las series temporales las muestras de datos que cumplen con el criterio
		/// de selección indicado.
		/// </summary>
		/// <param name="criteria">Criterio de selección de las muestras de datos a eliminar.</param>
		/// <param name="dataContainer">
		/// Contenedor de series temporales en el que se realizará la operación o <see langword="null"/>
		/// para que se use el contenedor por defecto.
		/// </param>
		/// <param name="cancellationToken">Token para cancelar la operación.</param>
		/// <returns>
		/// Una tarea que representa la ejecución del método.
		/// El resultado de la tarea son los resultados obtenidos por cada serie temporal.
		/// </returns>
		public async Task<DeletedDataSamplesResult> DeleteDataSamplesAsync(
			TimeSeriesDataSamplesDeletionCriteria criteria, TimeSeriesDataSamplesDeletionOptions options,
			TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
		{
			ValidationHelper.IsNotNull(criteria, nameof(criteria));
			ValidationHelper.IsNotNull(options, nameof(options));
			CheckObjectState();

            using (await CancellableSemaphore.WaitWithCancellationAsync(semaphore, cancellationToken))
            {
                // Si el periodo buffer bloqueado está cubierto, falla la operación.
                foreach (TimeSeriesDataSamplesDeletion timeSerieDataSamples in criteria.TimeSeries)
                {
                    // As with saves, every criterion is checked before any repository call, and a
                    // null container reaches GetLockTimeAsync unresolved.
                    DateTime? lockTime = await timeSerieDataSamples.TimeSeries.GetLockTimeAsync(dataContainer, cancellationToken);

                    if (lockTime != null)
                    {
                        // The locked range has no start and ends at the lock time. Any deletion
                        // interval that reaches into that range is refused, even if most of it
                        // lies after the lock time.
                        IntervalTime lockTimeRange = new IntervalTime(null, lockTime.Value);
                        if (timeSerieDataSamples.Criteria.IntervalTime.IntersectsWith(lockTimeRange))
                        {
                            throw new TimeSeriesLockException(StringHelper.FormatCurrentUICulture(
                                TimeSeriesUIResources.DataSamplesDeletionBeforeLockTime,
                                timeSerieDataSamples.TimeSeries.Name, lockTime, timeSerieDataSamples.TimeSeries.Id));
                        }
                    }
                }

                dataContainer ??= await containerManager.GetDefaultAsync(cancellationToken).ConfigureAwait(false);

                DeletedTimeSeriesDataSamplesResult[] timeSeriesResult =
                    new DeletedTimeSeriesDataSamplesResult[criteria.TimeSeries.Count];

                List<DeletedDataSamplesInfo> deletedDataSamplesInfos = new List<DeletedDataSamplesInfo>();

                foreach (var grouping in
                    criteria.TimeSeries
                        .Select((timeSeriesCriteria, index) => new { Criteria = timeSeriesCriteria, Index = index })
                        .GroupBy(ts => GetRepository(ts.Criteria.TimeSeries)).ToArray())
                {
                    var ts = grouping.ToArray();

                    TimeSeriesDataSamplesDeletionCriteria groupCriteria = new TimeSeriesDataSamplesDeletionCriteria();
                    groupCriteria.TimeSeries.AddRange(ts.Select(t => t.Criteria));
                    DeletedDataSamplesResult groupResult = await grouping.Key.DeleteDataSamplesAsync(
                        dataContainer, groupCriteria, options, cancellationToken).ConfigureAwait(false);

                    for (int t = 0; t < groupResult.TimeSeries.Count; t++)
                    {
                        timeSeriesResult[ts[t].Index] = groupResult.TimeSeries[t];

                        //Build event info
                        var intervalTime = groupCriteria.TimeSeries.Where(c => c.TimeSeries.Id.Equals(groupResult.TimeSeries[t].TimeSeries.Id))
                                                .Select(s => s.Criteria.IntervalTime).First();

                        DeletedDataSamplesInfo deletedDataSampleInfo = new DeletedDataSamplesInfo(groupResult.TimeSeries[t].TimeSeries.Id, intervalTime.Start, intervalTime.End, groupResult.TimeSeries[t].Count);
                        deletedDataSamplesInfos.Add(deletedDataSampleInfo);
                    }
                }

				// The event is published only after every group has been deleted. If a later group
				// throws, earlier deletions stay in place and no event is sent.
				await PublishDeleteOperationEventAsync(deletedDataSamplesInfos, dataContainer, cancellationToken);

				return new DeletedDataSamplesResult(timeSeriesResult);
			}
		}

		/// <summary>
		/// Elimina de las series temporales los registros de estado de las muestras de dato que
		/// cumplen con el criterio de selección indicado.
		/// </summary>
		/// <param name="criteria">Criterio de selección de los registros de estado de las muestras de dato a eliminar.</param>
		/// <param name="dataContainer">
		/// Contenedor de series temporales en el que se realizará la operación o <see langword="null"/>
		/// para que se use el contenedor por defecto.
		/// </param>
		/// <param name="cancellationToken">Token para cancelar la operación.</param>
		/// <returns>
		/// Una tarea que representa la ejecución del método.
		/// </returns>
		public async Task DeleteDataSamplesStatusRecordsAsync(
			TimeSeriesDataSamplesStatusRecordsDeletionCriteria criteria,
		    TimeSeriesDataSamplesStatusRecordsDeletionOptions options, TimeSeriesDataContainer dataContainer,
			CancellationToken cancellationToken = default)
		{
			ValidationHelper.IsNotNull(criteria, nameof(criteria));
			ValidationHelper.IsNotNull(options, nameof(options));
			CheckObjectState();

            using (await CancellableSemaphore.WaitWithCancellationAsync(semaphore, cancellationToken))
            {
                // Si el periodo buffer bloqueado está cubierto, falla la operación.
                foreach (TimeSeriesDataSamplesStatusRecordsDeletion timeSerieDataSamples in criteria.TimeSeries)
                {
                    DateTime? lockTime = await timeSerieDataSamples.TimeSeries.GetLockTimeAsync(dataContainer, cancellationToken);
                    // As with sample deletion, an interval that reaches into the locked range
                    // (no start, ending at the lock time) is refused.
                    if (lockTime != null && timeSerieDataSamples.Criteria.IntervalTime.IntersectsWith(new IntervalTime(null, lockTime.Value)))
                    {
                        throw new TimeSeriesLockException(StringHelper.FormatCurrentUICulture(
                            TimeSeriesUIResources.DataSamplesStatusRecordsDeletionBeforeLockTime,
                            timeSerieDataSamples.TimeSeries.Name, lockTime, timeSerieDataSamples.TimeSeries.Id));
                    }
                }

                dataContainer ??= await containerManager.GetDefaultAsync(cancellationToken).ConfigureAwait(false);

                foreach (var
                    grouping in criteria.TimeSeries
                        .Select((timeSeriesCriteria, index) => new { Criteria = timeSeriesCriteria, Index = index })
                        .GroupBy(ts => GetRepository(ts.Criteria.TimeSeries)).ToArray())
                {
                    var ts = grouping.ToArray();

                    TimeSeriesDataSamplesStatusRecordsDeletionCriteria groupCriteria = new();
                    groupCriteria.TimeSeries.AddRange(ts.Select(t => t.Criteria));

                    // No result is collected and no event is published for status-record
                    // deletions.
                    await grouping.Key.DeleteDataSamplesStatusRecordsAsync(
                        dataContainer, groupCriteria, options, cancellationToken).ConfigureAwait(false);
                }
            }
        }

        private async Task PublishDeleteOperationEventAsync(List<DeletedDataSamplesInfo> deletedDataSamplesInfos,
			TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken)
	    {
            //Publish event
            if (this.eventBus != null && deletedDataSamplesInfos.Count > 0)
            {
                // By this point dataContainer has been resolved to the default one, so it is not
                // null.
                DataContainers.TimeSeriesDataContainerInfo timeSeriesDataContainerInfo = new(dataContainer.Id, dataContainer.Name);
                IScalarTimeSeriesDataSampleDeleted eventData =
                    new ScalarTimeSeriesDataSampleDeleted(deletedDataSamplesInfos, timeSeriesDataContainerInfo);
                await this.eventBus.PublishAsync(eventData, cancellationToken);
            }
        }

        private async Task PublishSaveOperationEventAsync<TValue>(List<SavedScalarTimeSeriesDataSamplesInfo> savedScalarTimeSeriesDataSamplesInfos,
            TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken)
	    {
            //Publish event
            if (this.eventBus != null && typeof(TValue) == typeof(double))
            {
                DataContainers.TimeSeriesDataContainerInfo timeSeriesDataContainerInfo = new(dataContainer.Id, dataContainer.Name);
                IScalarTimeSeriesDataSamplesSaved eventData = new ScalarTimeSeriesDataSamplesSaved()
                    { SavedDataSamples = savedScalarTimeSeriesDataSamplesInfos, TimeSeriesDataContainerInfo = timeSeriesDataContainerInfo };
                await this.eventBus.PublishAsync(eventData, cancellationToken);
            }
        }

		/// <summary>
		/// Obtiene las propiedades de la serie temporal indicada.
		/// </summary>
		/// <typeparam name="TValue">Tipo de dato de las muestras de dato almacenadas.</typeparam>
		/// <param name="timeSeries">Serie temporal de la que se obtienen las propiedades.</param>
		/// <param name="dataContainer">
		/// Contenedor de series temporales en el que se realizará la operación o <see langword="null"/>
		/// para que se use el contenedor por defecto.
		/// </param>
		/// <param name="cancellationToken">Token para cancelar la operación.</param>
		/// <returns>Una tarea que representa la ejecución del método.</returns>
		public async Task<ITimeSeriesProperties> GetPropertiesAsync<TValue>(
            TimeSeriesBase<TValue> timeSeries, TimeSeriesDataContainer dataContainer,
            CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
            CheckObjectState();
            dataContainer ??= await containerManager.GetDefaultAsync(cancellationToken).ConfigureAwait(false);

            return await GetRepository(timeSeries).GetPropertiesAsync(
                dataContainer, timeSeries, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
		/// Guarda en la serie temporal indicada sus propiedades.
		/// </summary>
        /// <typeparam name="TValue">Tipo de dato de las muestras de dato almacenadas.</typeparam>
		/// <param name="timeSeries">Serie temporal de la que se guardan las propiedades.</param>
		/// <param name="properties">Propiedades de la serie temporal.</param>
        /// <param name="dataContainer">
		/// Contenedor de datos en el que se realizará la operación.
		/// Si es <see langword="null"/>, se usará el contenedor por defecto.
		/// </param>
		/// <param name="cancellationToken">Token para cancelar la operación.</param>
		/// <returns>Una tarea que representa la ejecución del método.</returns>
        public async Task SavePropertiesAsync<TValue>(TimeSeriesBase<TValue> timeSeries, ITimeSeriesPersistableProperties properties,
            TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
            ValidationHelper.IsNotNull(properties, nameof(properties));
            CheckObjectState();
            dataContainer ??= await containerManager.GetDefaultAsync(cancellationToken).ConfigureAwait(false);

            await GetRepository(timeSeries).SavePropertiesAsync(
                dataContainer, timeSeries, properties, cancellationToken)
                .ConfigureAwait(false);
        }

		/// <summary>
		/// Single throws if the type implements ITimeSeries&lt;&gt; for no type argument or for
		/// more than one.
		/// </summary>
		private static Type GetDataSampleType(Type timeSeriesType)
        {
            return timeSeriesType.GetInterfaces().Single(
                i => i.GetGenericArguments().Any() && i.GetGenericTypeDefinition() == genericTimeSeriesType)
                .GetGenericArguments()[0];
        }

        /// <summary>
        /// The cache is keyed by the series instance as the dictionary compares it. The factory
        /// casts to TimeSeriesBase&lt;TValue&gt;, so a series that implements only the interface
        /// makes this throw InvalidCastException.
        /// </summary>
        private ITimeSeriesRepository<TValue> GetRepository<TValue>(ITimeSeries<TValue> timeSeries)
        {
            return (ITimeSeriesRepository<TValue>)repositories.GetOrAdd(timeSeries,
                ts => repositoryManager.GetRepository((TimeSeriesBase<TValue>)ts));
        }

        private TimeSeriesRepositoryWrapper GetRepository(ITimeSeries timeSeries)
        {
            object repository = repositories.GetOrAdd(timeSeries, GetRepositoryViaReflection);

            // Wrappers are cached per repository instance, not per series, so series that share a
            // repository get the same wrapper. That shared wrapper is what lets the GroupBy calls
            // below batch them into one repository call.
            return wrappedRepositories.GetOrAdd(repository, r => WrapRepository(timeSeries, r));
        }

        /// <summary>
        /// This resolves the typed repository for a series seen only as the non-generic
        /// ITimeSeries. It finds the TValue of its ITimeSeries&lt;TValue&gt; interface and invokes
        /// GetRepository&lt;TValue&gt;, which also fills the shared repositories cache.
        /// </summary>
        private object GetRepositoryViaReflection(ITimeSeries timeSeries)
        {
            Type dataSampleType = dataSamplesTypes.GetOrAdd(timeSeries.GetType(), GetDataSampleType);
            MethodInfo genericMethod = getRepositoryMethod.MakeGenericMethod(dataSampleType);
            return genericMethod.Invoke(this, new[] { timeSeries });
        }

        private TimeSeriesRepositoryWrapper WrapRepository(ITimeSeries timeSeries, object repository)
        {
            Type dataSampleType = dataSamplesTypes.GetOrAdd(timeSeries.GetType(), GetDataSampleType);
            Type wrapperType = typeof(TimeSeriesRepositoryWrapper<>).MakeGenericType(dataSampleType);

            return (TimeSeriesRepositoryWrapper)ReflectionHelper.Instantiate(wrapperType, repository);
        }

        private void CheckObjectState()
        {
            // repositories is set to null only by Dispose, so this is how a disposed manager is
            // detected.
            if (repositories == null)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            if (repositories != null)
            {
                // Only repositories that were fetched and cached by this manager are disposed. The
                // wrapper cache is left as it is.
                repositories.Values.OfType<IDisposable>().Dispose();
                repositories = null;
            }
        }
    }
}
