namespace FendaVia.Em2s.Execution
{
	using System.Diagnostics;

	/// <summary>Represents a log for an <see cref="IExecutionApplication"/> interface.</summary>
	internal sealed class ExecutionApplicationLog
	{
		/// <summary>
		/// Holds the trace source passed in; the module manager writes its verbose registration
		/// messages through it.
		/// </summary>
		private TraceSource traceSource;

		/// <summary>Initializes a new instance of the <see cref="ExecutionApplicationLog"/> class with the specified trace source.</summary>
		/// <param name="traceSource">A <see cref="TraceSource"/> object that represents a tracing service. This argument cannot be <see langword="null"/>.</param>
		public ExecutionApplicationLog(TraceSource traceSource)
		{
			// A null trace source is rejected so the TraceSource property never returns null.
			ValidationHelper.IsNotNull(traceSource, "traceSource");

			this.traceSource = traceSource;
		}

		/// <summary>Gets a trace source.</summary>
		/// <value>
		/// A <see cref="TraceSource"/> object that represents a tracing service.
		/// </value>
		public TraceSource TraceSource
		{
			get
			{
				return this.traceSource;
			}
		}
	}
}
