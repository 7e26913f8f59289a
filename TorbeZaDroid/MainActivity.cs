/*
 * Starts the Xamarin.Forms app and does process-wide setup only once, guarded by a static flag: it
 * records the OS build string, starts push registration and installs an XLabs resolver that
 * provides a geolocator. Every activity creation then initialises Forms and loads a new App. The
 * push token arrives later from a background task and is exposed through static fields and saved
 * under "dtok".
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Xamarin.Forms;
using Android.Gms.Gcm;
using Android.Gms.Common;
using Android.Support.V4.Content;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Content;
using System.Threading.Tasks;
using Android.Gms.Gcm.Iid;

namespace TorbeZa.Droid
{
    [Activity (Label = "BravaNor", Icon = "@drawable/Icon", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : XLabs.Forms.XFormsApplicationDroid
    {
        public static string DeviceToken;
        public static string OSVersion = null;
        Android.Gms.Gcm.GoogleCloudMessaging gcm;

        /// <summary>
        /// Becomes true only after a registration call returns a token.
        /// </summary>
        public static bool HaveToken { get; private set; }

        /// <summary>
        /// Static, so it outlives this activity instance; when the activity is recreated the
        /// one-time setup below is skipped, and Forms is set up with the new activity before a new
        /// App is loaded.
        /// </summary>
        static bool hasBeenCreated = false;

        protected override void OnCreate (Bundle bundle)
        {
            base.OnCreate (bundle);

            if (!hasBeenCreated)
            {
                //set title to correct name
                base.Title = App.ApplicationName;

                //get os version
                MainActivity.OSVersion = Android.OS.Build.VERSION.Incremental;

                //force to portrait
                RequestedOrientation = ScreenOrientation.Portrait;

                RegisterWithGCM ();

                Xamarin.Forms.Forms.Init (this, bundle);

                var container = new XLabs.Ioc.SimpleContainer ();
                container.Register<XLabs.Platform.Services.Geolocation.IGeolocator> (new XLabs.Platform.Services.Geolocation.Geolocator ());
                // The resolver is set once per process, so App instances loaded on later creations
                // resolve IGeolocator from this same container.
                XLabs.Ioc.Resolver.SetResolver (container.GetResolver ());

                hasBeenCreated = true;
            }

            Xamarin.Forms.Forms.Init (this, bundle);

            LoadApplication (new App ());
        }
        void UnregisterWithGCM()
        {
            // Sends the legacy C2DM unregister intent; the PendingIntent in the "app" extra
            // identifies this package to the service.
            var intent = new Intent("com.google.android.c2dm.intent.UNREGISTER");
            intent.PutExtra("app", PendingIntent.GetBroadcast(this, 0, new Intent(), 0));
            StartService(intent);

        }
        void RegisterWithGCM ()
        {
            // DorveNia builds skip push registration, so HaveToken stays false and DeviceToken
            // stays null.
            if (App.AppType == AppType.DorveNia) {
                return;
            }
            gcm = Android.Gms.Gcm.GoogleCloudMessaging.GetInstance (this);
            var senders = new string[] { App.GoogleSenderID };
            // Register blocks on network I/O, so it runs on a task that is started but not
            // awaited; OnCreate returns first.
            var t = new Task ( () =>
			{
				var token = gcm.Register(senders);
				MainActivity.HaveToken = true;
				MainActivity.DeviceToken = token;
				SaveAndLoad_Droid sv = new SaveAndLoad_Droid ();
                sv.SaveText("dtok", token);
			});
			t.Start ();
        }

    }
}
