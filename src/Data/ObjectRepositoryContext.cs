/*
 * Holds the fixed settings one repository works under: configuration version, optional previous
 * version and simulation id, visitor context, user and two flags. Instances come only from the two
 * factories, which set the execution flag and fill in a default user. GetProperties and
 * IsVersionable use these settings to decide which reflected properties are persisted and
 * versioned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FendaVia.Em2s;

namespace FendaVia.Em2s.Data
{
	internal sealed class ObjectRepositoryContext
	{
		#region Fields

		/// <summary>
		/// Only its Name and ReflectedType are used, to recognise the Id member and explicit
		/// implementations in GetProperties.
		/// </summary>
		private static readonly PropertyInfo ObjectIdProperty = ReflectionHelper.GetProperty<IObjectBase>(o => o.Id);

		private readonly int configurationVersionId;
		private readonly int? previousConfigurationVersionId;
		private readonly int? simulationId;
		private readonly IObjectVisitorContext objectVisitorContext;
		private readonly bool isExecution;
		private readonly ConfigurationUser user;
		private readonly bool fromAutoConfiguration;

		#endregion

		#region Constructors

		private ObjectRepositoryContext(int configurationVersionId, int? previousConfigurationVersionId, int? simulationId, IObjectVisitorContext objectVisitorContext, bool isExecution, ConfigurationUser user, bool fromAutoConfiguration)
		{
			ValidationHelper.IsValidId(configurationVersionId, "configurationVersionId");
			ValidationHelper.IsValidId(previousConfigurationVersionId, "previousConfigurationVersionId");
			ValidationHelper.IsValidId(simulationId, "simulationId");
			ValidationHelper.IsNotNull(objectVisitorContext, "objectVisitorContext");
			ValidationHelper.IsNotNull(user, "user");

			this.objectVisitorContext = objectVisitorContext;
			this.configurationVersionId = configurationVersionId;
			this.previousConfigurationVersionId = previousConfigurationVersionId;
			this.simulationId = simulationId;
			this.isExecution = isExecution;
			this.user = user;
			this.fromAutoConfiguration = fromAutoConfiguration;
		}

		#endregion

		#region Properties

		public IObjectVisitorContext ObjectVisitorContext
		{
			get
			{
				return this.objectVisitorContext;
			}
		}

		public int ConfigurationVersionId
		{
			get
			{
				return this.configurationVersionId;
			}
		}

		public int? PreviousConfigurationVersionId
		{
			get { return this.previousConfigurationVersionId; }
		}

		public int? SimulationId
		{
			get { return this.simulationId; }
		}

		public bool IsExecution
		{
			get
			{
				return this.isExecution;
			}
		}

		public bool IsConfiguration
		{
			get
			{
				return !this.isExecution;
			}
		}

		public ConfigurationUser User
		{
			get { return this.user; }
		}

		public bool FromAutoConfiguration
		{
			get { return this.fromAutoConfiguration; }
		}

		#endregion

		#region Factories

		public static ObjectRepositoryContext CreateConfigurationContext(int configurationVersionId, int? previousConfigurationVersionId, IObjectVisitorContext objectVisitorContext, ConfigurationUser user = null, bool fromAutoConfiguration = false)
		{
			ValidationHelper.IsValidId(configurationVersionId, "configurationVersionId");
			ValidationHelper.IsNotNull(objectVisitorContext, "objectVisitorContext");

			// When no user is given, a user with ConfigurationUserContext.Unknown is put in its
			// place, so User is never null. A configuration context never has a simulation id.
			return new ObjectRepositoryContext(configurationVersionId, previousConfigurationVersionId, null, objectVisitorContext, false, user ?? new ConfigurationUser(null, false, ConfigurationUserContext.Unknown, null), fromAutoConfiguration);
		}

		public static ObjectRepositoryContext CreateExecutionContext(int configurationVersionId, int simulationId, IObjectVisitorContext objectVisitorContext) 
		{
			ValidationHelper.IsValidId(simulationId, "simulationId");
			ValidationHelper.IsNotNull(objectVisitorContext, "objectVisitorContext");

			// An execution context has no previous version and is never marked as coming from
			// auto-configuration. Its configurationVersionId is checked only by the private
			// constructor.
			return new ObjectRepositoryContext(configurationVersionId, null, simulationId, objectVisitorContext, true, new ConfigurationUser(null, false, ConfigurationUserContext.Unknown, null), false);
		}

		#endregion

		#region Public methods

		public IEnumerable<PropertyInfo> GetProperties(Type type)
		{
			ValidationHelper.IsNotNull(type, "type");

			// Because this is an iterator, the null check above and the filtering run only once
			// enumeration starts, not when GetProperties is called.
			foreach (PropertyInfo property in ReflectionHelper.GetProperties(type))
			{
				// Remove id as it is implemented explicitly
				if (property.Name == ObjectIdProperty.Name && typeof(IObjectBase).IsAssignableFrom(property.ReflectedType))
				{
					// Id is skipped only on types assignable to IObjectBase, so a property named
					// Id on any other type is still returned.
					continue;
				}
				// Remove no persistent implementations of interfaces
				if (property.Name.StartsWith(ObjectIdProperty.ReflectedType.FullName, StringComparison.Ordinal))
				{
					// Reflection names an explicit interface implementation with the interface's
					// full name as a prefix, and this check drops those members.
					continue;
				}
				// Remove properties that are not discoverable by context, including embedded ones
				if (!this.objectVisitorContext.IsDiscoverable(property))
				{
					continue;
				}

				yield return property;
			}
		}

		public bool IsVersionable(MemberInfo member)
		{
			ValidationHelper.IsNotNull(member, "member");

			// In an execution context no member is ever versionable, whatever its attributes say.
			if (this.IsExecution)
			{
				return false;
			}

			// Inherited attributes are included. SingleOrDefault throws if more than one attribute
			// on the member implements IVersionableProperty.
			IVersionableProperty versionableProperty = AttributesCache.GetAll(member, true).OfType<IVersionableProperty>().SingleOrDefault();
			if (versionableProperty == null)
			{
				return false;
			}
			if (!versionableProperty.IsVersioned)
			{
				return false;
			}

			// Reached only when exactly one such attribute exists and it reports IsVersioned.
			return true;
		}

		#endregion
	}
}
