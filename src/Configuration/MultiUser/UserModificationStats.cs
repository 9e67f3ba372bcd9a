namespace FendaVia.Em2s.Configuration.MultiUser;

/// <summary>
/// Represents the stats of the user modifications since the last save of his configuration
/// </summary>
/// <param name="NbOfModifiedEntities">The number of entities that have been modified</param>
/// <param name="NbOfModifications">The total number of modifications on entities</param>
public record UserModificationStats(int NbOfModifiedEntities, int NbOfModifications)
{
    /// <summary>
    /// The number of entities that have been modified
    /// </summary>
    public int NbOfModifiedEntities { get; init; } = NbOfModifiedEntities;
    /// <summary>
    /// The total number of modifications on entities
    /// </summary>
    public int NbOfModifications { get; init; } = NbOfModifications;
}
