// Stand-in for Xamarin.Essentials off a phone: the device's storage, network state and GPS, set
// through the DEBTCOLLECTION_* environment variables (see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    internal static class DeviceHome
    {
        public static string Home
        {
            get
            {
                var home = Environment.GetEnvironmentVariable("DEBTCOLLECTION_HOME");
                if (string.IsNullOrEmpty(home))
                    home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DebtCollectionApp");
                Directory.CreateDirectory(home);
                return home;
            }
        }
    }

    public static class Preferences
    {
        static string FilePath => Path.Combine(DeviceHome.Home, "preferences.json");

        static Dictionary<string, string> Load() =>
            File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();

        static void Save(Dictionary<string, string> values) => File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));

        public static string Get(string key, string defaultValue) => Load().TryGetValue(key, out var value) ? value : defaultValue;

        public static bool Get(string key, bool defaultValue) => Load().TryGetValue(key, out var value) ? bool.Parse(value) : defaultValue;

        public static void Set(string key, string value)
        {
            var values = Load();
            if (value == null) values.Remove(key); else values[key] = value;
            Save(values);
        }

        public static void Set(string key, bool value) => Set(key, value.ToString());

        public static void Remove(string key) => Set(key, (string)null);
    }

    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public static class Connectivity
    {
        /// <summary>
        /// Only None or Internet come out here, chosen by DEBTCOLLECTION_OFFLINE being 1.
        /// Xamarin.Essentials reports the device's real state, which can also be Local,
        /// ConstrainedInternet or Unknown.
        /// </summary>
        public static NetworkAccess NetworkAccess =>
            Environment.GetEnvironmentVariable("DEBTCOLLECTION_OFFLINE") == "1" ? NetworkAccess.None : NetworkAccess.Internet;
    }

    public enum GeolocationAccuracy { Default, Lowest, Low, Medium, High, Best }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy) : this(accuracy, TimeSpan.Zero) { }

        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public GeolocationAccuracy DesiredAccuracy { get; }
        public TimeSpan Timeout { get; }
    }

    public static class Geolocation
    {
        public static Task<Location> GetLocationAsync(GeolocationRequest request) => GetLocationAsync(request, CancellationToken.None);

        /// <summary>
        /// The request's accuracy and timeout and the cancellation token are ignored here, and no
        /// permission check runs. Xamarin.Essentials uses them for a real fix and can throw
        /// PermissionException or FeatureNotEnabledException.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancellationToken)
        {
            var fix = Environment.GetEnvironmentVariable("DEBTCOLLECTION_GPS");
            if (string.IsNullOrEmpty(fix)) return Task.FromResult<Location>(null);
            var parts = fix.Split(',');
            // Altitude is fixed at 0 here, where a real fix reports the measured altitude when the
            // device has one.
            return Task.FromResult(new Location(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture)) { Altitude = 0 });
        }
    }

    public enum DistanceUnits { Kilometers, Miles }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }

        /// <summary>
        /// Great-circle distance (haversine) on a sphere of the earth's mean radius.
        /// </summary>
        public static double CalculateDistance(Location locationStart, Location locationEnd, DistanceUnits units)
        {
            double Radians(double degrees) => degrees * Math.PI / 180;
            var dLat = Radians(locationEnd.Latitude - locationStart.Latitude);
            var dLon = Radians(locationEnd.Longitude - locationStart.Longitude);
            var a = Math.Pow(Math.Sin(dLat / 2), 2) +
                    Math.Cos(Radians(locationStart.Latitude)) * Math.Cos(Radians(locationEnd.Latitude)) * Math.Pow(Math.Sin(dLon / 2), 2);
            var kilometers = 6371.0 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return units == DistanceUnits.Kilometers ? kilometers : kilometers * 0.621371;
        }
    }

    public static class AppInfo
    {
        /// <summary>
        /// A phone opens the app's settings screen here; this device has none to open.
        /// </summary>
        public static void ShowSettingsUI() { }
    }

    public class FeatureNotSupportedException : Exception { }

    public class FeatureNotEnabledException : Exception { }

    public class PermissionException : Exception { }
}
