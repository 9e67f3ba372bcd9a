namespace FendaVia.Em2s.Execution
{
	using System;

	/// <summary>An attribute that marks a property that should be visited in simulation using in-build simulation services.</summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public sealed class ExecutionPersistableAttribute : Attribute
	{
		/// <summary>Initializes a new instance of the <see cref="ExecutionPersistableAttribute"/> class.</summary>
		public ExecutionPersistableAttribute()
		{
		}
	}
}
