/*
 * Holds app-wide static state and settings: the constructor resolves one geolocator through the
 * XLabs resolver and shows LoginView, and static members keep the current position, the signed-in
 * phone and password, and a cached device token and OS version. DataLayer reads Phone, PW,
 * DeviceToken(), PlatformID, GroupID, AppID and GetVersion() to build most of its request URIs, so
 * those values must be set before such calls. StartGps and GetPosition both use the geolocator, so
 * an App must have been constructed first. The variant name, colors, folder and sender ID all
 * follow from AppID through AppType.
 */
using TorbeZa.Common;
using System;
using System.Threading;
using System.Threading.Tasks;
using XLabs.Ioc;
using XLabs.Platform.Services.Geolocation;
using Xamarin.Forms;

namespace TorbeZa
{
    public class App : Application
    {

        /// <summary>
        /// Shared by CanGetLocation, StartGps and GetPosition; it stays null until the first App is
        /// constructed.
        /// </summary>
        public static IGeolocator geoLocator;
        /// <summary>
        /// Written only by GetPosition's continuation: it is null before any lookup and again after
        /// a lookup that faulted or was cancelled.
        /// </summary>
        public static Position CurrentPosition;
        /// <summary>
        /// GetPosition replaces this with a fresh source on every call; nothing in this class ever
        /// cancels it.
        /// </summary>
        private static CancellationTokenSource cancelSource;
        private static EventHandler<XLabs.Platform.Services.Geolocation.PositionEventArgs> positionChanged;
        private static EventHandler<XLabs.Platform.Services.Geolocation.PositionErrorEventArgs> positionError;

        /// <summary>
        /// Makes the constructor resolve the geolocator only once, so a later App instance reuses
        /// the same one.
        /// </summary>
        public static bool loadedOnce = false;
        /// <summary>
        /// Stays true until StartGps runs with a geolocator present, because StartGps returns on a
        /// null geolocator before clearing it.
        /// </summary>
        private static bool startUp = true;
        private static String deviceToken = String.Empty;
        private static String osVersion = String.Empty;

        public App()
        {
            if (!loadedOnce)
            {
                geoLocator = Resolver.Resolve<IGeolocator>();

                loadedOnce = true;
            }

            // Runs on every construction, even when loadedOnce is already true, so each new App
            // starts at a fresh LoginView.
            MainPage = new LoginView();
        }

        /// <summary>
        /// InvalidateUser calls this without a null check, so it must be assigned before any
        /// invalidation.
        /// </summary>
        public static MainPage MainNavigation { get; set; }

        /// <summary>
        /// Phone and PW are the credentials DataLayer puts into most request query strings;
        /// InvalidateUser clears PW but keeps Phone.
        /// </summary>
        public static string Phone { get; set; }
        public static string PW { get; set; }
        public static bool CredsInvalidated { get; set; }
        public static ILocationManager LocationMgr { get; private set; }
        public static bool RefreshTimeLineOnLoad { get; set; }

        /// <summary>
        /// Returns false when no geolocator was resolved; otherwise geolocation must be both
        /// enabled and available.
        /// </summary>
        public static bool CanGetLocation()
        {
            if (geoLocator == null)
                return false;

            return geoLocator.IsGeolocationEnabled && geoLocator.IsGeolocationAvailable;
        }

        public static void StartGps()
        {
            if (geoLocator == null)
                return;

            // Only the first call that gets past the null check does this work, so the handlers
            // are subscribed once and repeated calls don't stack duplicates. Continuous listening
            // is started here only on Android.
            if (startUp)
            {
                if (Device.OS == TargetPlatform.Android)
                {
                    geoLocator.StartListening(8000, 50, true);
                }

                geoLocator.PositionChanged += (sender, e) =>
                {
                };

                geoLocator.PositionError += (sender, e) =>
                {
                    if (e.Error == GeolocationError.Unauthorized)
                    {
                    }
                };
            }

            // Reached only after the null check, so a call made before the geolocator exists
            // leaves startUp true and a later call can still subscribe.
            startUp = false;
        }

        /// <summary>
        /// Always 0; sent as the groupID query value by DataLayer.
        /// </summary>
        public static int GroupID
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Maps the running platform to the platformID sent to the server: iOS 1, Android 2,
        /// WinPhone 3, and 4 for anything else.
        /// </summary>
        public static int PlatformID
        {
            get
            {
                if (Device.OS == TargetPlatform.iOS)
                {
                    return 1;
                }
                else if (Device.OS == TargetPlatform.Android)
                {
                    return 2;
                }
                else if (Device.OS == TargetPlatform.WinPhone)
                {
                    return 3;
                }
                return 4;
            }
        }

        /// <summary>
        /// Makes one position lookup and stores the outcome in CurrentPosition instead of returning
        /// it; the geolocator must already be resolved, since it is used here without a null check.
        /// </summary>
        public static async Task GetPosition()
        {
            // Get current Location
            if ((Device.OS == TargetPlatform.Android) && (!App.geoLocator.IsListening))
            {
                geoLocator.StartListening(5000, 50, true);
            }

            // Each call gets a new token source, so the token passed below belongs only to this
            // lookup.
            cancelSource = new CancellationTokenSource();

            // Device.OnPlatform takes the iOS, Android and WinPhone values in that order, so the
            // timeout argument is 5000 on iOS and 8000 elsewhere. The continuation deals with
            // fault and cancellation itself, so awaiting this never throws for a failed lookup;
            // the caller sees CurrentPosition set to null instead. The awaited task is the
            // continuation's, so CurrentPosition is written before the await resumes.
            await geoLocator.GetPositionAsync(Device.OnPlatform(5000, 8000, 8000), cancelSource.Token, true)
               .ContinueWith(t =>
               {

                   if (t.IsFaulted || t.IsCanceled)
                   {
                       App.CurrentPosition = null;
                   }
                   else
                   {
                       App.CurrentPosition = t.Result;
                   }
               }, TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// Overrides the cached token; passing null or empty makes the next DeviceToken() call
        /// query the platform service again.
        /// </summary>
        public static void SetDeviceToken(String token)
        {
            deviceToken = token;
        }

        /// <summary>
        /// Lazily fetches the token from the global IDevicePushNotification instance. An empty
        /// result is not treated as cached, so the lookup repeats on each call until it returns a
        /// non-empty token.
        /// </summary>
        public static String DeviceToken()
        {
            if (String.IsNullOrEmpty(deviceToken))
            {
                IDevicePushNotification notif = DependencyService.Get<IDevicePushNotification>(DependencyFetchTarget.GlobalInstance);
                deviceToken = notif.GetDeviceToken();
                return deviceToken;
            }
            else
                return deviceToken;
        }

        /// <summary>
        /// Cached the same way as DeviceToken(): the platform service is queried again while the
        /// stored value is null or empty.
        /// </summary>
        public static String OSVersion()
        {
            if (String.IsNullOrEmpty(osVersion))
            {
                IDevicePushNotification notif = DependencyService.Get<IDevicePushNotification>(DependencyFetchTarget.GlobalInstance);
                osVersion = notif.OSVersion;
            }
            return osVersion;
        }

        /// <summary>
        /// After this, requests that carry credentials still send Phone but an empty password; the
        /// flag is set before navigation is closed.
        /// </summary>
        public static void InvalidateUser()
        {
            PW = String.Empty;
            CredsInvalidated = true;
            MainNavigation.CallToCloseNav();
        }

        /// <summary>
        /// Sent as the version query value by Login and GetTimeLineData.
        /// </summary>
        public static String GetVersion()
        {
            return "1.36";
        }
        /// <summary>
        /// Drives every variant setting below through the cast in AppType, and is also sent as
        /// appID in several requests.
        /// </summary>
        public static int AppID
        {
            get
            {
                return 1;
            }
        }
        public static AppType AppType
        {
            get
            {
                return (AppType)AppID;
            }
        }

        public static string ApplicationName
        {
            get
            {
                // Each variant property checks the same two AppType values; any other value falls
                // through to the last return.
                if (AppType == AppType.NorvaVik) return "NorvaVik";
                if (AppType == AppType.DorveNia) return "DorveNia";

                return "BravaNor";
            }
        }

        /// <summary>
        /// Get Button Color.
        /// </summary>
        public static Color ButtonColor
        {
            get
            {
                if (AppType == AppType.NorvaVik)
                    return Color.FromHex("0297D6");
                if (AppType == AppType.DorveNia)
                    return Color.FromHex("77BC1F");
                // Any AppType other than the two checked gets Color.Purple; NavBarColor and
                // ActivityIndicatorColor use the same fallback.
                return Color.Purple;
            }
        }

        /// <summary>
        /// Get the color for the Nav Bar
        /// </summary>
        public static Color NavBarColor
        {
            get
            {
                if (AppType == AppType.NorvaVik)
                    return Color.FromHex("005DAB");
                if (AppType == AppType.DorveNia)
                    return Color.FromHex("783CBD");
                return Color.Purple;
            }
        }

        /// <summary>
        /// Get Color when running.
        /// </summary>
        public static Color ActivityIndicatorColor
        {
            get
            {
                // Uses the same hex values as ButtonColor for each variant.
                if (AppType == AppType.NorvaVik)
                    return Color.FromHex("0297D6");
                if (AppType == AppType.DorveNia)
                    return Color.FromHex("77BC1F");
                return Color.Purple;
            }
        }

        public static string AppFolder
        {
            get
            {
                if (AppType == AppType.NorvaVik) return "norvavik";
                // Returned strings are used as written, and their casing differs between variants.
                if (AppType == AppType.DorveNia) return "DorveNia";

                return "bravanor";
            }
        }

        public static string GoogleSenderID
        {
            get
            {
                if (AppType == AppType.NorvaVik) return "YOUR_ALT_GCM_SENDER_ID";
                // For this variant the sender ID is empty rather than a value.
                if (AppType == AppType.DorveNia) return String.Empty;

                return "YOUR_GCM_SENDER_ID";
            }
        }
    }
}
