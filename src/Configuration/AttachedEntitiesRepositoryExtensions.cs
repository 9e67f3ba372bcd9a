/*
 * Attaches child entities to an owner entity, either in an auto-configuration version context or
 * in a configuration repository, and links each child through a mapping entity that records the
 * owner and a tag. Every attach path first gathers the owner's existing mappings of the matching
 * mapping type and returns false if one already carries the same tag. Otherwise it creates the
 * child, names it from the tag's display name, parents it to the owner, builds the mapping, and
 * adds the child and then the mapping. For general child types the mapping type is
 * AttachedEntityMapping<T>, closed through reflection and cached per child type in a shared static
 * dictionary. Scalar time series use their own mapping type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Configuration
{
	public static class AttachedEntitiesRepositoryExtensions
	{
        /// <summary>
        /// Keyed by attached entity type. Each entry holds the closed mapping type, its
        /// parameterless constructor and the public setter of its Entity property (null when there
        /// is none). It is a plain Dictionary, filled on first use and with no locking.
        /// </summary>
        private static readonly Dictionary<Type, (Type EntityMappingType, ConstructorInfo MappingConstructor, MethodInfo? MappingPropertySetter)> AttachedEntityMappingReflectionCache = new();

        public static bool TryAttachEntity(this IAutoConfigurationVersionContext context, EntityBase entity, Type attachedEntityType, AttachedEntityTag tag, out EntityBase? attachedEntity)
		{
			ValidationHelper.IsNotNull(context, nameof(context));
			ValidationHelper.IsNotNull(entity, nameof(entity));
			ValidationHelper.IsNotNull(attachedEntityType, nameof(attachedEntityType));
			ValidationHelper.IsNotNull(tag, nameof(tag));

			(Type entityMappingType, ConstructorInfo mappingConstructor, MethodInfo? mappingPropertySetter) = GetAttachedEntityMappingInfo(attachedEntityType);
			// Scans every entity in the context and keeps those whose runtime type is exactly the
			// closed mapping type (subclasses are excluded) and whose OwnerEntity compares equal
			// to the owner.
			AttachedEntityMapping[] attachedEntityMappings = context.Entities.Where(e => e.GetType() == entityMappingType).Cast<AttachedEntityMapping>().Where(m => m.OwnerEntity == entity).ToArray();
			
			// When the tag is already used, the out value is null and nothing is added to the
			// context.
			if (EntityAlreadyAttached(attachedEntityMappings, tag))
			{
				attachedEntity = null!;
				return false;
			}

			// The attached type must have a parameterless constructor for
			// Activator.CreateInstance. The new entity's name comes from the tag's display name
			// cast to string.
			attachedEntity = (EntityBase)Activator.CreateInstance(attachedEntityType)!;
			attachedEntity.Name = (string)tag.DisplayName!;
			attachedEntity.Parent = entity;
			AttachedEntityMapping attachedEntityMapping = CreateAttachedEntityMapping(entity, tag, attachedEntity, attachedEntityType);
			context.AddEntity(attachedEntity);
			context.AddEntity(attachedEntityMapping);
			return true;
		}

		/// <summary>
		/// Same flow as the context overload, except that existing mappings come from a repository
		/// query on mapping type and owner id rather than an in-memory scan, and the new entities
		/// are stored through repository.Add.
		/// </summary>
		public static bool TryAttachEntity(this IConfigurationRepository repository, EntityBase entity, Type attachedEntityType, AttachedEntityTag tag, out EntityBase? attachedEntity)
		{
			ValidationHelper.IsNotNull(repository, nameof(repository));
			ValidationHelper.IsNotNull(entity, nameof(entity));
			ValidationHelper.IsNotNull(attachedEntityType, nameof(attachedEntityType));
			ValidationHelper.IsNotNull(tag, nameof(tag));

            AttachedEntityMapping[] attachedEntityMappings = repository.GetAttachedEntitiesMappings(entity, attachedEntityType);

            if (EntityAlreadyAttached(attachedEntityMappings, tag))
			{
				attachedEntity = null!;
				return false;
			}

			attachedEntity = (EntityBase)Activator.CreateInstance(attachedEntityType)!;
			attachedEntity.Name = (string)tag.DisplayName!;
			attachedEntity.Parent = entity;
			AttachedEntityMapping attachedEntityMapping = CreateAttachedEntityMapping(entity, tag, attachedEntity, attachedEntityType);
			repository.Add(attachedEntity);
			repository.Add(attachedEntityMapping);
			return true;
		}

		public static bool TryAttachEntity<TAttachedEntity>(this IAutoConfigurationVersionContext context, EntityBase entity, AttachedEntityTag tag, out TAttachedEntity? attachedEntity)
			where TAttachedEntity : EntityBase
		{
			bool entityAttached = TryAttachEntity(context, entity, typeof(TAttachedEntity), tag, out var attachedEntityNonGeneric);
			// The cast only narrows the static type. When the attach is refused, the out value
			// stays null.
			attachedEntity = (TAttachedEntity?)attachedEntityNonGeneric;
			return entityAttached;
		}

		public static bool TryAttachEntity<TAttachedEntity>(this IConfigurationRepository repository, EntityBase entity, AttachedEntityTag tag, out TAttachedEntity? attachedEntity)
			where TAttachedEntity : EntityBase
		{
			bool entityAttached = TryAttachEntity(repository, entity, typeof(TAttachedEntity), tag, out var attachedEntityNonGeneric);
			attachedEntity = (TAttachedEntity?)attachedEntityNonGeneric;
			return entityAttached;
		}

		public static bool TryAttachScalarTimeSeries(this IAutoConfigurationVersionContext context, EntityBase entity, AttachedEntityTag tag, out ScalarTimeSeries? scalarTimeSeries)
		{
			ValidationHelper.IsNotNull(context, nameof(context));
			ValidationHelper.IsNotNull(entity, nameof(entity));
			ValidationHelper.IsNotNull(tag, nameof(tag));

			// OfType also matches subclasses of AttachedScalarTimeSeriesMapping, unlike the exact
			// type test in the general context overload.
			AttachedEntityMapping[] attachedEntityMappings = context.Entities.OfType<AttachedScalarTimeSeriesMapping>().Where(m => m.OwnerEntity == entity).ToArray();

			if (EntityAlreadyAttached(attachedEntityMappings, tag))
			{
                scalarTimeSeries = null;
                return false;
			}

			// The time series is created directly rather than through reflection, and its mapping
			// links it through TimeSeries instead of a reflected Entity setter.
			scalarTimeSeries = new ScalarTimeSeries { Name = (string)tag.DisplayName! };
            scalarTimeSeries.Parent = entity;
            AttachedScalarTimeSeriesMapping attachedScalarTimeSeriesMapping = CreateAttachedScalarTimeSeries(entity, tag, scalarTimeSeries);
			context.AddEntity(scalarTimeSeries);
			context.AddEntity(attachedScalarTimeSeriesMapping);
			return true;
		}

		public static bool TryAttachScalarTimeSeries(this IConfigurationRepository repository, EntityBase entity, AttachedEntityTag tag, out ScalarTimeSeries? scalarTimeSeries)
		{
			ValidationHelper.IsNotNull(entity, nameof(entity));
			ValidationHelper.IsNotNull(tag, nameof(tag));

			// Duplicate tags are detected through the generic repository query on
			// AttachedScalarTimeSeriesMapping filtered by owner id.
			AttachedEntityMapping[] attachedEntityMappings = repository.GetAttachedEntitiesMappings<AttachedScalarTimeSeriesMapping>(entity);

			if (EntityAlreadyAttached(attachedEntityMappings, tag))
			{
                scalarTimeSeries = null;
                return false;
			}

			scalarTimeSeries = new ScalarTimeSeries { Name = (string)tag.DisplayName! };
            scalarTimeSeries.Parent = entity;
			AttachedScalarTimeSeriesMapping attachedScalarTimeSeriesMapping = CreateAttachedScalarTimeSeries(entity, tag, scalarTimeSeries);
			repository.Add(scalarTimeSeries);
			repository.Add(attachedScalarTimeSeriesMapping);
			return true;
		}

		public static void DeleteAttachedEntities(this IConfigurationRepository repository, EntityBase entity)
		{
			// Fetches the objects matched by a criteria whose ReferenceId is the entity's id and
			// keeps only the AttachedEntityMapping instances among them.
			foreach (var attachedEntityMapping in repository.Get(new ObjectCriteria { ReferenceId = entity.Id }).OfType<AttachedEntityMapping>())
			{
				// The attached entity is deleted only when its id is present and differs from the
				// owner's own id, so the owner is never deleted through its own mapping. The
				// mapping itself is deleted in every case.
				if (attachedEntityMapping.AttachedEntityId != null && attachedEntityMapping.AttachedEntityId != entity.Id)
				{
					repository.Delete(attachedEntityMapping.AttachedEntityId!.Value);
				}

				repository.Delete(attachedEntityMapping);
			}
		}

		private static AttachedEntityMapping CreateAttachedEntityMapping(EntityBase entity, AttachedEntityTag tag, EntityBase attachedEntity, Type attachedEntityType)
		{
			(Type entityMappingType, ConstructorInfo mappingConstructor, MethodInfo? mappingPropertySetter) = GetAttachedEntityMappingInfo(attachedEntityType);
			// Uses the cached reflection info. For an owner named Pump, the mapping is named
			// "Attached entity - Pump => " followed by the tag's text.
			var attachedEntityMapping = (AttachedEntityMapping)mappingConstructor.Invoke(Array.Empty<object>());
            attachedEntityMapping.Name = $"Attached entity - {entity.Name} => {tag}";
            attachedEntityMapping.OwnerEntity = entity;
			attachedEntityMapping.Tag = (string)tag;
            // When the mapping type has no public Entity setter, the child is not linked and the
            // mapping holds only the owner and the tag.
            mappingPropertySetter?.Invoke(attachedEntityMapping, new object[] { attachedEntity });
			return attachedEntityMapping;
		}

		private static AttachedScalarTimeSeriesMapping CreateAttachedScalarTimeSeries(EntityBase entity, AttachedEntityTag tag, ScalarTimeSeries scalarTimeSeries)
		{
			return new AttachedScalarTimeSeriesMapping { Name = $"Attached time series - {entity.Name} => {tag}", TimeSeries = scalarTimeSeries, OwnerEntity = entity, Tag = (string)tag };
		}

		private static bool EntityAlreadyAttached(AttachedEntityMapping[] attachedEntityMappings, AttachedEntityTag tag)
		{
			// Compares each stored tag string with the tag through the equality defined between
			// them. An empty array gives false.
			return attachedEntityMappings.Any(e => e.Tag == tag);
		}

		private static AttachedEntityMapping[] GetAttachedEntitiesMappings(this IConfigurationRepository repository, EntityBase entity, Type attachedEntityType)
		{
			(Type entityMappingType, _, _) = GetAttachedEntityMappingInfo(attachedEntityType);

            var criteria = new ObjectCriteria
            {
                Types = { entityMappingType }
            };
            // Filters by owner id on top of the exact mapping type. Every result is then cast to
            // AttachedEntityMapping.
            criteria.WithOwnerEntity(entity.Id);

            return repository.Get(criteria).Cast<AttachedEntityMapping>().ToArray();
		}

		private static TAttachedEntityMapping[] GetAttachedEntitiesMappings<TAttachedEntityMapping>(this IConfigurationRepository repository, EntityBase entity)
			where TAttachedEntityMapping : AttachedEntityMapping
		{
            var criteria = new ObjectCriteria
            {
                Types = { typeof(TAttachedEntityMapping) }
            };
            criteria.WithOwnerEntity(entity.Id);

            return repository.Get(criteria).Cast<TAttachedEntityMapping>().ToArray();
		}

		/// <summary>
		/// Builds the triple on first use per child type. For a child type Valve, it closes
		/// AttachedEntityMapping&lt;Valve&gt;, takes its parameterless constructor (null-forgiven)
		/// and the setter of its Entity property.
		/// </summary>
		private static (Type EntityMappingType, ConstructorInfo MappingConstructor, MethodInfo? MappingPropertySetter) GetAttachedEntityMappingInfo(Type attachedEntityType)
		{
			// Pour le cache
			if (!AttachedEntityMappingReflectionCache.TryGetValue(attachedEntityType, out var mappingInfo))
			{
				Type entityMappingType = typeof(AttachedEntityMapping<>).MakeGenericType(attachedEntityType);
				mappingInfo = (entityMappingType, entityMappingType.GetConstructor(Array.Empty<Type>())!, entityMappingType.GetProperty(nameof(AttachedEntityMapping<EntityBase>.Entity))?.GetSetMethod());
				// The indexer overwrites an entry with the same key instead of throwing as Add
				// would.
				AttachedEntityMappingReflectionCache[attachedEntityType] = mappingInfo;
			}

			return mappingInfo;
		}
	}
}
