// Stand-in for Google Cloud Messaging (Xamarin.GooglePlayServices.Gcm): registering answers a
// new token, and the screen's `push` command delivers a message to the app's listener service.
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Gms.Gcm
{
    public class GoogleCloudMessaging
    {
        public static GoogleCloudMessaging GetInstance(Context context)
        {
            return new GoogleCloudMessaging();
        }

        public string Register(params string[] senderIds)
        {
            return Guid.NewGuid().ToString("N");
        }
    }

    public abstract class GcmListenerService : Service
    {
        public virtual void OnMessageReceived(string from, Bundle data)
        {
        }
    }
}
