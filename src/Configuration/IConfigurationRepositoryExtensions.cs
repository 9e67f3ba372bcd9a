/*
 * Pairs each conflicted entity's user version with its latest stored version by running two
 * repository queries, and yields one EntityDifferential per conflicted id.
 */
namespace FendaVia.Em2s.Configuration;

public static class IConfigurationRepositoryExtensions
{
    public static IEnumerable<EntityDifferential> GetAllConflictedEntities(
        this IConfigurationRepository repository, bool? fromAutoConfiguration = false)
    {
        // This is an iterator, so the queries run only when the result is enumerated and run again
        // on every enumeration. ToDictionary throws if a query returns two entities with the same
        // Id.
        var userEntities = repository
            .Get(new ObjectCriteria {
                Conflicted = true,
                FromAutoConfiguration = fromAutoConfiguration,
            })
            .ToDictionary(en => en.Id);

        // When there are no conflicted entities, the latest-version query is skipped entirely.
        if (userEntities.Keys.Count == 0)
        {
            yield break;
        }

        var criteria = new ObjectCriteria { Latest = true };
        criteria.ObjectIds.AddRange(userEntities.Keys);

        var latestEntities = repository
            .Get(criteria)
            .ToDictionary(en => en.Id);

        foreach (var userEntityKv in userEntities)
        {
            // UserVersion is always found because the key comes from the same dictionary.
            // LatestVersion is null when no latest entity has that id, and the name then comes
            // from the user version. For example, conflicted ids A and B with only A among the
            // latest results give B a null LatestVersion.
            yield return new EntityDifferential {
                EntityId = userEntityKv.Key,
                UserVersion = userEntities.TryGetValue(userEntityKv.Key, out var userVersion)
                    ? userVersion
                    : null,

                LatestVersion = latestEntities.TryGetValue(userEntityKv.Key, out var latestVersion)
                    ? latestVersion
                    : null,

                EntityName = userVersion?.Name ?? latestVersion?.Name,
            };
        }
    }
}
