namespace FendaVia.Em2s.Execution
{
	using System.Reflection;

	/// <summary>An object visitor context that discovers public members that are annotated with <see cref="ExecutionPersistableAttribute"/> attribute.</summary>
	internal sealed class ExecutionPersistableObjectVisitorContext : IObjectVisitorContext
	{
		/// <summary>
		/// Holds no state, so one shared instance serves every visitor.
		/// </summary>
		private static readonly ExecutionPersistableObjectVisitorContext instance = new ExecutionPersistableObjectVisitorContext();

		/// <summary>Prevents a default instance of the <see cref="ExecutionPersistableObjectVisitorContext" /> class from being created.</summary>
		private ExecutionPersistableObjectVisitorContext()
		{
		}

		/// <summary>Gets a singleton.</summary>
		/// <value>
		/// A instance of <see cref="ExecutionPersistableObjectVisitorContext"/>.
		/// </value>
		public static ExecutionPersistableObjectVisitorContext Instance
		{
			get
			{
				return instance;
			}
		}

		/// <summary>Determines whether the specified member can be offered for a discovery.</summary>
		/// <param name="member">A <see cref="MemberInfo" /> object. This argument cannot be <see langword="null" />.</param>
		/// <returns>
		///   <see langword="true" /> if the specified member can be offered for a discovery; otherwise, <see langword="false" />.
		/// </returns>
		public bool IsDiscoverable(MemberInfo member)
		{
			ValidationHelper.IsNotNull(member, "member");

			// Inherited attributes count, so an override of an annotated property is still
			// discovered.
			if (!AttributesCache.IsDefined(member, typeof(ExecutionPersistableAttribute), true))
			{
				return false;
			}

			return true;
		}
	}
}
