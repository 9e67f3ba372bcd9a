namespace FendaVia.Em2s;

using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;

/// <summary>
/// Represents a location.
/// </summary>
[DataContract(Namespace = "http://schemas.vendor.example/platform/1.0.0")]
[LocalizableDisplayName(typeof(EntitiesResources), "Location")]
public class Location
{
	/// <summary>
	/// Constructor used during serialization.
	/// </summary>
	public Location()
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="Location"/> class.
	/// </summary>
	/// <param name="latitude">The latitude in decimal degree.</param>
	/// <param name="longitude">The longitude in decimal degree.</param>
	public Location(double latitude, double longitude)
	{
		// Only this constructor checks ranges; the parameterless one and the setters accept any
		// value, and only the Range attributes mark the valid ranges.
		ValidationHelper.IsLatitude(latitude, nameof(latitude));
		ValidationHelper.IsLongitude(longitude, nameof(longitude));

		this.Latitude = latitude;
		this.Longitude = longitude;
	}
    
    /// <summary>
    /// Gets or sets the latitude coordinate.
    /// </summary>
    /// <value>
    /// The latitude coordinate in decimal degree.
    /// </value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), "Latitude")]
    [Range(-90d, 90d)]
    public double Latitude { get; set; }

    /// <summary>
    /// Gets or sets the longitude coordinate.
    /// </summary>
    /// <value>
    /// The longitude coordinate in decimal degree.
    /// </value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), "Longitude")]
    [Range(-180d, 180d)]
    public double Longitude { get; set; }

    public override string ToString()
    {
	    // Uses the current UI culture, so the decimal separator changes between cultures; this
	    // text is for display and is not meant to be parsed back.
	    return StringHelper.FormatCurrentUICulture("{0};{1}", Latitude, Longitude);
    }
}
