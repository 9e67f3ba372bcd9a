using System.Runtime.Serialization;

using FendaVia.Em2s.DataAnnotations;

namespace FendaVia.Em2s;

/// <summary>
/// Represents a time zone in which DateTime values can be converted and identifies the time zone's name.
/// </summary>
[DataContract(Namespace = "http://schemas.em2s.example/em2s/1.0.0")]
[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.SystemTimeZone))]
public sealed class SystemTimeZone : EntityBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SystemTimeZone"/> class.
    /// </summary>
    /// <param name="name">
    /// A new immutable TimeZoneInfo object that has the same data as this instance.
    /// </param>
    /// <exception cref="TimeZoneNotFoundException">The registry does not contain the required data.</exception>
    public SystemTimeZone(string name) : base(name)
    {
        // Rejects null or blank names before the time-zone list is searched.
        ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));

        // The comparison ignores case, but ConvertTime methods look the zone up by the stored
        // name, which then has to resolve on this platform as written.
        if (!TimeZoneInfo.GetSystemTimeZones().Any(tz => String.Compare(tz.Id, name, StringComparison.CurrentCultureIgnoreCase) == 0))
        {
            throw new TimeZoneNotFoundException(StringHelper.FormatCurrentCulture(CoreUIResources.TimeZoneDoesNotExists, name));
        }
    }

    /// <summary>
    /// Defaults to the UTC zone, whose id always exists, so the check in the main constructor
    /// passes.
    /// </summary>
    internal SystemTimeZone()
        : this(TimeZoneInfo.Utc.Id)
    {
    }

    /// <summary>
    /// Converts a Coordinated Universal Time (UTC) to the time in a specified system time zone.
    /// </summary>
    /// <param name="utcDateTime">A date and time in UTC</param>
    /// <returns>A date and time in the target time zone.</returns>
    public DateTime ConvertTimeFromUtc(DateTime utcDateTime)
    {
        // Resolves the zone on every call rather than caching it, so each conversion looks it up
        // again by name.
        var timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(this.Name);

        return TimeZoneInfo.ConvertTimeFromUtc(utcDateTime, timeZoneInfo);
    }

    /// <summary>
    /// Converts the specified date and time to Coordinated Universal Time (UTC).
    /// </summary>
    /// <param name="timeZoneDateTime">A date and time in target time zone.</param>
    /// <returns>
    /// A <see cref="DateTime"/> object that represents the input date and time in UTC,
    /// or null if specified date and time does not exist on the target time zone.
    /// </returns>
    /// <exception cref="InvalidTimeZoneException">
    /// The conversion crosses one or more adjustment rule boundaries,
    /// and an adjustment rule is missing or is incorrectly formatted.
    /// </exception>
    public DateTime? ConvertTimeToUtc(DateTime timeZoneDateTime)
    {
        var timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(this.Name);
        // A local time that is skipped by a clock change has no UTC equivalent and returns null
        // instead of letting ConvertTimeToUtc throw.
        if (timeZoneInfo.IsInvalidTime(timeZoneDateTime))
        {
            return null;
        }

        return TimeZoneInfo.ConvertTimeToUtc(timeZoneDateTime, timeZoneInfo);
    }

    /// <summary>
    /// Validates the current model.
    /// </summary>
    /// <param name="context">The context.</param>
    protected override void OnValidate(IObjectValidationContext context)
    {
        base.OnValidate(context);

        // This check is case-sensitive, unlike the constructor's, so a name differing only in case
        // passes construction but fails validation.
        if (!String.IsNullOrWhiteSpace(this.Name) && !TimeZoneInfo.GetSystemTimeZones().Any(tz => String.Compare(tz.Id, this.Name, false) == 0))
        {
            context.AddPropertyError(() => this.Name, CoreUIResources.TimeZoneDoesNotExists, this.Name);
        }
    }
}
