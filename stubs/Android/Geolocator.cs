// Stand-in for XLabs' Android geolocator: the device's position comes from TORBEZA_GPS="lat,lon";
// unset or empty, the location service is off.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace XLabs.Platform.Services.Geolocation
{
    public class Geolocator : IGeolocator
    {
        readonly Position position = Read(Environment.GetEnvironmentVariable("TORBEZA_GPS"));

        public event EventHandler<PositionErrorEventArgs> PositionError;
        public event EventHandler<PositionEventArgs> PositionChanged;

        public bool IsListening { get; private set; }
        public bool IsGeolocationAvailable { get { return position != null; } }
        public bool IsGeolocationEnabled { get { return position != null; } }

        /// <summary>
        /// Timeout, token and heading are ignored, and the fixed position comes back at once.
        /// </summary>
        public Task<Position> GetPositionAsync(int timeout, CancellationToken cancelToken, bool includeHeading)
        {
            if (position == null)
                return Task.FromException<Position>(new InvalidOperationException("Location is off."));
            return Task.FromResult(new Position { Latitude = position.Latitude, Longitude = position.Longitude });
        }

        /// <summary>
        /// PositionChanged is never raised here, so listening yields no positions, unlike XLabs'
        /// geolocator.
        /// </summary>
        public void StartListening(uint minTime, double minDistance, bool includeHeading)
        {
            IsListening = position != null;
        }

        static Position Read(string setting)
        {
            var parts = (setting ?? string.Empty).Split(',');
            if (parts.Length != 2)
                return null;
            return new Position
            {
                Latitude = double.Parse(parts[0], CultureInfo.InvariantCulture),
                Longitude = double.Parse(parts[1], CultureInfo.InvariantCulture)
            };
        }
    }
}
