// Stand-in for XLabs.Platform.Services.Geolocation (package not served): the geolocator
// contract and its value types; each platform head supplies the Geolocator itself.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace XLabs.Platform.Services.Geolocation
{
    public enum GeolocationError { PositionUnavailable, Unauthorized }

    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; private set; }
    }

    public class PositionErrorEventArgs : EventArgs
    {
        public PositionErrorEventArgs(GeolocationError error)
        {
            Error = error;
        }

        public GeolocationError Error { get; private set; }
    }

    public interface IGeolocator
    {
        event EventHandler<PositionErrorEventArgs> PositionError;
        event EventHandler<PositionEventArgs> PositionChanged;
        bool IsListening { get; }
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }
        Task<Position> GetPositionAsync(int timeout, CancellationToken cancelToken, bool includeHeading);
        void StartListening(uint minTime, double minDistance, bool includeHeading);
    }

    public static class PositionExtensions
    {
        /// <summary>
        /// The Apple Maps address that shows the position.
        /// </summary>
        public static Uri ToAppleMaps(this Position position)
        {
            return new Uri(string.Format(CultureInfo.InvariantCulture, "http://maps.apple.com/?ll={0},{1}", position.Latitude, position.Longitude));
        }
    }
}
