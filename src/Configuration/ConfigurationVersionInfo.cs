/*
 * Holds a fixed description of a configuration version: its ids, name, validity period, link to
 * simulations, times of the last changes, automatic configuration and validation, whether all
 * entities must be saved, and a user id. The constructor checks its own arguments and copies the
 * remaining values from ConfigurationVersionAdditionalInfo, which it does not keep.
 */
using System.Diagnostics.Contracts;

namespace FendaVia.Em2s.Configuration;

public sealed class ConfigurationVersionInfo
{
    private readonly int? id;
    private readonly int? previousId;
    private readonly string name;
    private readonly string? description;
    private readonly DateTime startDate;
    private readonly DateTime? endDate;
    private readonly bool isLinkedToSimulations;
    private readonly DateTime lastChangesTime;
    private readonly DateTime lastAutoConfigurationTime;
    private readonly DateTime? lastValidationTime;
    private readonly bool saveAllEntitiesRequired;
    private readonly string? userId;

    public ConfigurationVersionInfo(
        int? id,
        int? previousId,
        string name,
        DateTime startDate,
        ConfigurationVersionAdditionalInfo additionalInfo)
    {
        ValidationHelper.IsValidId(id);
        ValidationHelper.IsValidId(previousId);
        ValidationHelper.IsNotNullOrWhiteSpace(name);
        // StartDate must be UTC; the other times read from additionalInfo are not checked for kind
        // here.
        ValidationHelper.IsUtcDateTime(startDate);
        ValidationHelper.IsNotNull(additionalInfo);
        // An end date is optional, but when present it must be strictly later than startDate: a
        // start of 08:00 UTC with an end of 08:00 fails, while an end of 08:01 passes.
        ContractReboot.Requires<ArgumentException>(
            !additionalInfo.EndDate.HasValue || startDate < additionalInfo.EndDate.Value);

        this.id = id;
        this.previousId = previousId;
        this.name = name;
        this.startDate = startDate;
        // The remaining values are read once from additionalInfo; only EndDate was checked above,
        // so the rest are taken as given.
        this.endDate = additionalInfo.EndDate;
        this.isLinkedToSimulations = additionalInfo.IsLinkedToSimulations;
        this.description = additionalInfo.Description;
        this.lastChangesTime = additionalInfo.LastChangesTime;
        this.lastAutoConfigurationTime = additionalInfo.LastAutoConfigurationTime;
        this.lastValidationTime = additionalInfo.LastValidationTime;
        this.saveAllEntitiesRequired = additionalInfo.SaveAllEntitiesRequired;
        this.userId = additionalInfo.UserId;
    }

    public int? Id => id;

    public int? PreviousId => previousId;

    public string Name => name;

    public string? Description => description;

    public DateTime StartDate => startDate;

    public DateTime? EndDate => endDate;

    public bool IsLinkedToSimulations => isLinkedToSimulations;

    public DateTime LastChangesTime => lastChangesTime;

    public DateTime LastAutoConfigurationTime => lastAutoConfigurationTime;

    public DateTime? LastValidationTime => lastValidationTime;

    public bool SaveAllEntitiesRequired => saveAllEntitiesRequired;

    public string? UserId => userId;
}
