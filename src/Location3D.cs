namespace FendaVia.Em2s;

using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;

/// <summary>
/// Represents a 3D location.
/// </summary>
[DataContract(Namespace = "http://schemas.vendor.example/platform/1.0.0")]
[LocalizableDisplayName(typeof(EntitiesResources), "Location3D")]
public class Location3D : Location
{
    /// <summary>
    /// Constructor used during serialization.
    /// </summary>
    public Location3D()
    {
    }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="Location3D"/> class.
    /// </summary>
    /// <param name="latitude">The latitude in decimal degree.</param>
    /// <param name="longitude">The longitude in decimal degree.</param>
    /// <param name="altitude">The altitude in meters.</param>
    public Location3D(double latitude, double longitude, double altitude)
        : base(latitude, longitude)
    {
        // Altitude is not range-checked; any double, including a negative one, is accepted.
        this.Altitude = altitude;
    }
    
    /// <summary>
    /// Gets or sets the altitude coordinate.
    /// </summary>
    /// <value>
    /// The altitude coordinate in meters.
    /// </value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), "Altitude")]
    public double Altitude { get; set; }
}
