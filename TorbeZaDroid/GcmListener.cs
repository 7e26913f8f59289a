using Android.App;
using Android.Gms.Gcm;
using Android.OS;
using TorbeZa.Common;
using Xamarin.Forms;

namespace TorbeZa.Droid
{
    /// <summary>
    /// A push message only tells the app that its timeline has changed.
    /// </summary>
    [Service(Exported = false)]
    public class GcmListener : GcmListenerService
    {
        public override void OnMessageReceived(string from, Bundle data)
        {
            // Android calls the service on a worker thread; the timeline reloads on the UI thread.
            Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(new RefreshMessage(), "Refresh"));
        }
    }
}
