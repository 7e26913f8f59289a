using Xamarin.Forms;

[assembly: Dependency(typeof(TorbeZa.Droid.DevicePushNotification_Droid))]

namespace TorbeZa.Droid
{
    /// <summary>
    /// The push token and OS version that MainActivity got at start.
    /// </summary>
    public class DevicePushNotification_Droid : IDevicePushNotification
    {
        public string OSVersion
        {
            get { return MainActivity.OSVersion; }
            set { MainActivity.OSVersion = value; }
        }

        public bool HaveToken()
        {
            return MainActivity.HaveToken;
        }

        public string GetDeviceToken()
        {
            return MainActivity.DeviceToken;
        }
    }
}
