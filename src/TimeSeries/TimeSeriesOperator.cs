using System;
using System.Collections.ObjectModel;
using System.Linq;
using FendaVia.Em2s;

namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Time series operator.
/// </summary>
/// <typeparam name="TValue">The type of time series values.</typeparam>
public sealed class TimeSeriesOperator<TValue>
{
    /// <summary>
    /// This field caches the looked-up operator per closed generic type, since each TValue gets its
    /// own static field.
    /// </summary>
    private static ITimeSeriesOperator<TValue>? instance;

    /// <summary>
    /// Initializes a new instance of the <see cref="TimeSeriesOperator&lt;TValue&gt;"/> class.
    /// </summary>
    private TimeSeriesOperator() { }

    /// <summary>
    /// Gets the default instance.
    /// </summary>
    /// <exception cref="InvalidOperationException">No operator is registered for <typeparamref name="TValue"/>.</exception>
    public static ITimeSeriesOperator<TValue> Instance
    {
        get
        {
            // This lazy fill is not synchronized, so concurrent first reads may each do the lookup
            // and write to the field.
            if (instance == null)
            {
                // GetInstance throws when no operator is found, so a null is never stored here.
                instance = GetInstance()!;
            }

            return instance!;
        }
    }

    /// <summary>
    /// Registers the specified <paramref name="operatorInstance"/>.
    /// </summary>
    /// <param name="operatorInstance">The operator instance.</param>
    private static void Register(object operatorInstance)
    {
        // The cast throws InvalidCastException when the object does not implement
        // ITimeSeriesOperator<TValue>.
        TimeSeriesOperatorCollection.Instance.Register((ITimeSeriesOperator<TValue>)operatorInstance);
    }

    /// <summary>
    /// Gets the registered operator instance for <typeparamref name="TValue"/>.
    /// </summary>
    /// <returns>The registered operator instance.</returns>
    private static ITimeSeriesOperator<TValue>? GetInstance()
    {
        // The lookup goes through the shared collection, so operators registered there after
        // startup can also be found.
        var @operator = TimeSeriesOperatorCollection.Instance.GetInstance<TValue>();

        if (@operator == null)
        {
            // A type with no registered operator fails here, every time Instance is read, until
            // one is registered.
            throw new InvalidOperationException(TimeSeriesResources.NoInstance);
        }

        return @operator;
    }
}

/// <summary>
/// This is a process-wide registry of operators, which are held as object so that one list can hold
/// every TValue.
/// </summary>
internal sealed class TimeSeriesOperatorCollection
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TimeSeriesOperatorCollection"/>.
    /// </summary>
    private TimeSeriesOperatorCollection() {
        // This assignment replaces the list created by the field initializer, which runs just
        // before the constructor body.
        operators = new Collection<object>();

        // The scalar operator is registered during construction, so it is available as soon as
        // Instance is first touched.
        Register(ScalarOperator.Instance);
    }

    public static TimeSeriesOperatorCollection Instance => instance;

    private readonly Collection<object> operators = new Collection<object>();

    public ITimeSeriesOperator<TValue>? GetInstance<TValue>()
    {
        // SingleOrDefault throws when two registered operators implement the same
        // ITimeSeriesOperator<TValue>, so registering a second operator for one type breaks every
        // lookup for that type.
        return operators.OfType<ITimeSeriesOperator<TValue>>().SingleOrDefault();
    }
    public void Register<TValue>(ITimeSeriesOperator<TValue> operatorInstance)
    {
        // Register is not synchronized and does not check for duplicates.
        ValidationHelper.IsNotNull(operatorInstance, nameof(operatorInstance));

        operators.Add(operatorInstance);
    }

	/// <summary>
	/// Static initialization creates a single shared registry.
	/// </summary>
	private static readonly TimeSeriesOperatorCollection instance = new TimeSeriesOperatorCollection();
}
