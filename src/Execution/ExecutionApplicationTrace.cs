namespace FendaVia.Em2s.Execution
{
	using System.Diagnostics;
	using FendaVia.Em2s.Diagnostics;

	/// <summary>Provides trace source specific for <see cref="IExecutionApplication"/> logging support.</summary>
	public class ExecutionApplicationTrace
	{
		/// <summary>A trace source object instance.</summary>
		private static readonly TraceSource source = TraceSourceExtensions.Create<ExecutionApplicationTrace>();

		/// <summary>Gets a trace source object.</summary>
		/// <value>
		/// A <see cref="TraceSource"/> object instance that represents a tracing object.
		/// </value>
		public static TraceSource Source
		{
			get
			{
				return source;
			}
		}
	}
}
