/*
 * Measures the great-circle distance between locations and converts between Location values and
 * NetTopologySuite points. The conversions map longitude to X, latitude to Y and altitude to Z.
 */
namespace FendaVia.Em2s;

using System;
using NetTopologySuite.Geometries;

public static class LocationExtensions
{
    private static readonly GeometryFactory geometryFactory = GeometryFactory.Default;

    /// <summary>
    /// Uses the haversine formula on a sphere of radius 6,371,000, so the result is in metres.
    /// </summary>
    public static double Distance(this Location from, Location to)
    {
        ValidationHelper.IsNotNull(from, nameof(from));
        ValidationHelper.IsNotNull(to, nameof(to));

        var lat = MathHelper.Rad(to.Latitude - from.Latitude);
        var lon = MathHelper.Rad(to.Longitude - from.Longitude);

        var a =
            Math.Sin(lat / 2)
            *
            Math.Sin(lat / 2)
            +
            Math.Cos(MathHelper.Rad(to.Latitude))
            *
            Math.Cos(MathHelper.Rad(from.Latitude))
            *
            Math.Sin(lon / 2)
            *
            Math.Sin(lon / 2);

        // Atan2 of sqrt(a) and sqrt(1 - a) gives half the central angle; doubling it and scaling
        // by the radius yields the arc length.
        return 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a)) * 6371000d;
    }
    
    /// <summary>
    /// Uses the validating constructor, so a point whose Y or X lies outside the latitude or
    /// longitude range throws. ToLocation3D sets the properties directly and skips that check.
    /// </summary>
    public static Location ToLocation(this Point point)
    {
        return new Location(
            latitude: point.Y,
            longitude: point.X);
    }

    public static Location3D ToLocation3D(this Point point)
    {
        return new Location3D
        {
            Latitude = point.Y,
            Longitude = point.X,
            Altitude = point.Z
        };
    }

    public static Point FromLocation(Location location)
    {
        ValidationHelper.IsNotNull(location, nameof(location));

        return geometryFactory.CreatePoint(new Coordinate(x: location.Longitude, y: location.Latitude));
    }

    public static Point FromLocation3D(Location3D location)
    {
        ValidationHelper.IsNotNull(location, nameof(location));

        // Creates a three-ordinate coordinate so the altitude is kept as Z on the point.
        var coordinate = Coordinates.Create(3);
        coordinate.X = location.Longitude;
        coordinate.Y = location.Latitude;
        coordinate.Z = location.Altitude;
        
        return geometryFactory.CreatePoint(coordinate);
    }
}
