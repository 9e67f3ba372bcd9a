/*
 * Fills in missing additional information on the time series references held by entities, only
 * when the criteria ask for it. References without an id or already filled are skipped, the rest
 * are grouped by target id, all targets are fetched in one repository query, and each fetched
 * entity is passed to every reference that points at it.
 */
using FendaVia.Em2s.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s.Entities;

internal class EntityAdditionalInformationProvider : IEntityAdditionalInformationProvider
{
   public void CompleteAdditionalInformation(IConfigurationRepository configurationRepository, ObjectCriteria? criteria, IEntityBase[] entities)
   {
      if (criteria?.IncludeEntityReferenceAdditionalInformation != true)
      {
         return;
      }

      // The set keeps each id once, so the query asks for a shared target only once.
      var idsToComplete = new HashSet<Guid>();
      var mapper = new Dictionary<Guid, Action<IEntityBase>>();
      foreach (var timeSeriesEntityReference in entities.SelectMany(EntityReferencesProvider.GetAllTimeSeriesReferences))
      {
         if (timeSeriesEntityReference.Id is null || timeSeriesEntityReference.EntityReferenceAdditionalInformation != null)
         {
            continue;
         }

         idsToComplete.Add(timeSeriesEntityReference.Id.Value);
         // The indexer read inside += below throws for a missing key, so each id is first seeded
         // with a no-op delegate.
         if (!mapper.TryGetValue(timeSeriesEntityReference.Id.Value, out _))
         {
            mapper[timeSeriesEntityReference.Id.Value] = _ => { };
         }

         // Setters chain per id: two references to id G are both filled from the single entity
         // fetched for G.
         mapper[timeSeriesEntityReference.Id.Value] += e => timeSeriesEntityReference.EntityReferenceAdditionalInformation = EntityReferenceAdditionalInformation.BuildAdditionalInformation(e);
      }

      if (idsToComplete.Count == 0)
      {
         return;
      }

      var additionalInformationCriteria = new ObjectCriteria();
      additionalInformationCriteria.ObjectIds.AddRange(idsToComplete);
      foreach (var entity in configurationRepository.Get(additionalInformationCriteria))
      {
         mapper[entity.Id].Invoke(entity);
      }
   }
}
