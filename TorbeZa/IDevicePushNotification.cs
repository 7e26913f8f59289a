/*
 * Platform contract for the OS version and push notification device token.
 */
using Xamarin.Forms;

namespace TorbeZa
{
	public interface IDevicePushNotification
	{
		string OSVersion {get;set;}
		bool HaveToken();
		string GetDeviceToken ();
	}
}
