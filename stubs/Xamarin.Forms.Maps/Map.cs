// Stand-in for Xamarin.Forms.Maps (package not served): the map view and its value types; the
// map is drawn by a platform renderer, which this project has none of.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms.Maps
{
    public enum PinType { Generic, Place, SavedPin, SearchResult }

    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            // Longitude is kept as given in this stub, unlike Xamarin.Forms.Maps, which clamps it
            // to -180..180.
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public struct Distance
    {
        const double MetersPerMile = 1609.344;

        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMiles(double miles)
        {
            return new Distance(miles * MetersPerMile);
        }
    }

    public sealed class MapSpan
    {
        const double EarthCircumferenceMeters = 40075016.686;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var degrees = 2 * radius.Meters / EarthCircumferenceMeters * 360;
            var longitudeDegrees = degrees / Math.Max(Math.Cos(center.Latitude * Math.PI / 180), 1e-6);
            return new MapSpan(center, degrees, longitudeDegrees);
        }
    }

    public class Pin
    {
        public string Address { get; set; }
        public string Label { get; set; }
        public Position Position { get; set; }
        public PinType Type { get; set; }

        public event EventHandler Clicked;
    }

    public class Map : View
    {
        public Map()
        {
            Pins = new List<Pin>();
        }

        public bool IsShowingUser { get; set; }
        public IList<Pin> Pins { get; private set; }
        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            // This stub sets VisibleRegion at once; in Xamarin.Forms.Maps the move goes to the
            // platform renderer, which updates VisibleRegion.
            VisibleRegion = mapSpan;
        }
    }
}
