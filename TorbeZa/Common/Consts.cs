/*
 * Holds app-wide constants: remote image addresses, link templates with format placeholders, local
 * icon file names and user-facing alert text. The fields are static, and because they are not
 * readonly, any code can reassign them at runtime. The S3 addresses read App.AppFolder when the
 * class is first initialised, so App.AppFolder must already be set before any Consts member is
 * touched. If it is still null at that point, it concatenates as an empty string, and the result
 * is a path with a double slash.
 */
namespace TorbeZa.Common
{
	public class Consts
	{
		public Consts () { }

		/// <summary>
		/// Negative so it can be added to the current date to reach back in time.
		/// </summary>
		public static int TimeLinePeriod = -90; //days

		//url to images
		public static string UriMoreImagePins = "https://s3.amazonaws.com/" + App.AppFolder + "/app/iOS/PinsIcon.png";
		/// <summary>
		/// Each image has an iOS and an Android variant under separate folders. MoreView picks the
		/// variant by platform.
		/// </summary>
		public static string UriMoreImagePinsAndroid = "https://s3.amazonaws.com/" + App.AppFolder + "/app/Android/PinsIcon.png";

		public static string UriMoreImageFeedback = "https://s3.amazonaws.com/" + App.AppFolder + "/app/iOS/FeedbackIcon.png";
		public static string UriMoreImageFeedbackAndroid = "https://s3.amazonaws.com/" + App.AppFolder + "/app/Android/FeedbackIcon.png";

		/// <summary>
		/// Filled by string.Format with the user's phone as {0} and the group id as {1}.
		/// </summary>
		public static string UriMorePinsLink = "https://rewards.example/home/badges?phone={0}&groupid={1}";
		/// <summary>
		/// Filled by string.Format with four values in this order: platform name, phone, app
		/// version, OS version. The argument order must match the placeholders.
		/// </summary>
		public static string UriMoreFeedbackLink = "https://feedback.example/forms/feedback/def/field8={0}&Field9={1}&Field11={2}&Field12={3}";

		//generic images
		public static string UrlGenericThumbnail = "https://s3.amazonaws.com/" + App.AppFolder + "/app/shared/GenericThumbnail.png";
		/// <summary>
		/// Fallback images used when the server gives none. For example, MerchantDetailsView uses
		/// UrlGenericLogo when a merchant has no logo.
		/// </summary>
		public static string UrlGenericLogo = "https://s3.amazonaws.com/" + App.AppFolder + "/app/shared/GenericLogo.png";
		public static string UrlGenericCouponImage = "https://s3.amazonaws.com/" + App.AppFolder + "/app/shared/GenericCoupon.png";
		public static string UrlRedeemedImage = "https://s3.amazonaws.com/" + App.AppFolder + "/app/shared/RedeemedOverlay.png";
		public static string UrlImageCaptureInstructions = "https://s3.amazonaws.com/" + App.AppFolder + "/app/shared/CaptureInstructions.png";

		//images
		public static string IconRefresh = "refresh.png";
		/// <summary>
		/// Names of images bundled with the app, not remote addresses.
		/// </summary>
		public static string IconGPS = "gps.png";
		public static string IconMap = "icon_map.png";
		public static string IconList = "icon_list.png";
		public static string IconClock = "timeicon24.png";
		public static string IconBanner = "plumBannerW.png";

		public static string IconTimeline = "home.png";
		public static string IconExplore = "explore.png";
		public static string IconCapture = "capture.png";
		public static string IconProfile = "profile.png";
		public static string IconMore = "more.png";
		public static string IconMoreBlack = "moreb.png";

		//text
		public static string TimeLineLoadMore = "More";

		//Alert Headers
		public static string AlertHeaderSaved = "Saved";
		/// <summary>
		/// Alert titles, used as the first argument to DisplayAlert.
		/// </summary>
		public static string AlertHeaderError = "Error";
		public static string AlertHeaderNoData = "No data";
		public static string AlertHeaderPasswordSent = "Password Sent";
		public static string AlertHeaderInvalidPhone = "Invalid Phone";
		public static string AlertHeaderPlum = "BravaNor";

		//Alert Messages
		public static string AlertMessageProfileSaved = "Your profile has been saved";
		/// <summary>
		/// Alert bodies. ErrorConnecting is the common message for both network failures and server
		/// errors.
		/// </summary>
		public static string AlertMessageErrorConnecting = "Unable to retrieve data. Please check your wifi/cellular connection and try again.";
		public static string AlertMessageGPSAddressNotFound = "Unable to retrieve data for the given location. Please enter a new location and try again";
		public static string AlertMessageErrorCreds = "Please re-enter your login credentials.";
		public static string AlertMessageErrorInvalidPhone = "The phone number entered is invalid.";
		public static string AlertMessageErrorInvalidPhone2 = "There was an error processing your request. Please ensure your phone number is correct and try again.";
		public static string AlertMessagePasswordSent = "Your password has been texted to you.";
		public static string AlertMessageNoData = "Sorry. We did not find any recent activity on your account. Use our explore option to search for offers.";
		public static string AlertMessageGPSNotAvail = "Cannot access gps. Please search by address";
		public static string AlertMissingLoginInfoMessage = "Please enter both a phone number and a password.";

		//Alert buttons
		public static string AlertMessageButtonOK = "OK";

		//Messages
		public static string MessageFindLocationsNoGps = "Unable to get GPS location";
		/// <summary>
		/// Plain status messages, separate from the alert texts above.
		/// </summary>
		public static string MessageFindLocationsNoneFound = "No locations found.";
	}
}
