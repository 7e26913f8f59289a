/*
 * Builds GET request URIs for every server call and hands each to RESTLayer.GetDataAsync together
 * with a callback typed for the expected result. Each method fills a path template with the base
 * URI and either a query string or an ID; none of them waits, and results arrive only through the
 * callback. Most calls read the stored phone, password, device token, platform and group from App,
 * so those must be set first; Login, Register, MobileDeviceAdd, RefreshCouponList and the merchant
 * and coupon listing calls take their values from parameters or send none. Free-text values pass
 * through Encode before they go into a query.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace TorbeZa.Common
{
	public class DataLayer
	{
        /// <summary>
        /// Read once when the class is first used; the environment variable, when set, replaces the
        /// built-in default base URI.
        /// </summary>
        private static string BaseUri = Environment.GetEnvironmentVariable("TORBEZA_API_URL") ?? "https://rewards.example/MyPRAPI";

        /// <summary>
        /// In each template {0} takes BaseUri and {1} takes either a query string starting with "?"
        /// or a bare ID.
        /// </summary>
        private static string LoginUri = "{0}/LoginPRP/{1}";
        private static string GetTimeLineDataUri = "{0}/GetTimeLineDataPRP/{1}";
        private static string GetTimeLineDetailDataUri = "{0}/GetTimeLineDetailPRP/{1}";
        private static string GetUserProfileUri = "{0}/GetUserProfilePRP/{1}";
        private static string SaveUserProfileUri = "{0}/SaveUserProfilePRP/{1}";
        private static string FindCouponsUri = "{0}/GetCampaignsByLocationPRP/{1}";
        private static string AddCouponUri = "{0}/AddCouponPRP/{1}";
        private static string SendKeywordUri = "{0}/SendKeywordPRP/{1}";
        private static string OptInForMerchantUri = "{0}/OptInForMerchantPRP/{1}";
        private static string OptInForMerchantGroupUri = "{0}/OptInForMerchantGroupPRP/{1}";
        private static string OptOutForMerchantUri = "{0}/OptOutForMerchantPRP/{1}";
        private static string OptOutForMerchantGroupUri = "{0}/OptOutForMerchantGroupPRP/{1}";
        private static string MerchantGroupDetailUri = "{0}/GetMerchantGroupDetail/{1}";
        private static string MyCouponsUri = "{0}/GetMyCoupons/{1}";
        private static string MyStoresUri = "{0}/GetMyMerchants/{1}";
        private static string RefreshCouponsListUri = "{0}/RefreshCouponList/{1}";
        /// <summary>
        /// Has no {1} slot, so Logout sends only the base URI and a trailing slash.
        /// </summary>
        private static string LogoutUri = "{0}/Logout/";
        private static string RegisterUri = "{0}/Register/{1}";
        private static string MerchantDetailUri = "{0}/GetMerchantDetail/{1}";
        private static string FindMerchantsUri = "{0}/GetMerchantsByLocation/{1}";
        private static string MobileDeviceAddUrl = "{0}/MobileDeviceAdd/{1}";

        /// <summary>
        /// Turns null into an empty value and percent-escapes everything else, so characters such
        /// as &amp;, = or a space inside a value can't split the query; for example "a&amp;b c"
        /// becomes "a%26b%20c".
        /// </summary>
        private static string Encode(string value)
        {
            return value == null ? string.Empty : Uri.EscapeDataString(value);
        }


        /// <summary>
        /// Uses the credentials and token passed in rather than App's stored ones, and also sends
        /// version and appID.
        /// </summary>
        public static void Login(string cellPhone, string password,
            string deviceToken, int platformID, int groupID,
            Completed<LoginInfoAndTimeline> callback)
        {
            string parameters = string.Format("?cellPhone={0}&password={1}&deviceAddress={2}&platformID={3}&groupID={4}&version={5}&appID={6}",
                Encode(cellPhone), Encode(password), Encode(deviceToken),
                platformID, groupID, App.GetVersion(),
                App.AppID);
            // The query string is placed in the {1} slot after the path segment, giving
            // base/LoginPRP/?cellPhone=...
            var uri = new Uri(string.Format(LoginUri, BaseUri, parameters));


            RESTLayer.GetDataAsync(uri, callback);
        }

        public static void GetTimeLineData(DateTime date,
            Completed<List<TimeLineEntry>> callback)
        {
            // The date goes out as a four-digit year, the invariant three-letter English month
            // abbreviation and a two-digit day, with no separators, whatever the device culture.
            string parameters = string.Format("?cellPhone={0}&password={1}&deviceAddress={2}&platformID={3}&groupID={4}&date={5}&version={6}&appID={7}",
                Encode(App.Phone), Encode(App.PW), Encode(App.DeviceToken()),
                App.PlatformID, App.GroupID, date.ToString("yyyyMMMdd", CultureInfo.InvariantCulture), App.GetVersion(),
                App.AppID);
            var uri = new Uri(string.Format(GetTimeLineDataUri, BaseUri, parameters));

            RESTLayer.GetDataAsync(uri, callback);
        }

        public static void GetTimeLineDetailData(int? customerVisitJournalID,
            int? campaignCustomerID,
            Completed<TimeLineEntryDetail> callback)
        {
            // A null journal or campaign-customer ID is written as an empty value, for example
            // "customerVisitJournalID=&", because string.Format renders null arguments as empty
            // strings.
            string parameters = string.Format("?cellPhone={0}&password={1}&deviceAddress={2}&platformID={3}&groupID={4}&customerVisitJournalID={5}&campaignCustomerID={6}",
                Encode(App.Phone), Encode(App.PW), Encode(App.DeviceToken()),
                App.PlatformID, App.GroupID, customerVisitJournalID,
                campaignCustomerID);
            var uri = new Uri(string.Format(GetTimeLineDetailDataUri, BaseUri, parameters));

            RESTLayer.GetDataAsync(uri, callback);
        }

        public static void GetCampaignsByDistance(double latitude, double longitude,
            int distance,
            Completed<List<CampaignFinder>> callback)
        {
            // Invariant culture keeps "." as the decimal separator for the coordinates, so a
            // latitude of 59.91 is sent as "59.91" even where the device culture would write
            // "59,91".
            string parameters = string.Format(CultureInfo.InvariantCulture, "?cellPhone={0}&password={1}&deviceAddress={2}&platformID={3}&groupID={4}&latitude={5}&longitude={6}&distance={7}&appID={8}",
             Encode(App.Phone), Encode(App.PW), Encode(App.DeviceToken()),
             App.PlatformID, App.GroupID, latitude, longitude, distance, App.AppID);
            var uri = new Uri(string.Format(FindCouponsUri, BaseUri, parameters));

            RESTLayer.GetDataAsync(uri, callback);
        }

        public static void AddCoupon(int campaignId,
            Completed<string> callback)
        {
            // The campaign ID and appID are the only values added to the standard credential
            // block.
            string parameters = string.Format("?cellPhone={0}&password={1}&deviceAddress={2}&platformID={3}&groupID={4}&campaignID={5}&appID={6}",
                Encode(App.Phone), Encode(App.PW), Encode(App.DeviceToken()),
                App.PlatformID, App.GroupID, campaignId, App.AppID);
            var uri = new Uri(string.Format(AddCouponUri, BaseUri, parameters));

            RESTLayer.GetDataAsync<string>(uri, callback);
        }

        public static void GetUserProfile(Completed<UserProfile> callback)
        {
            string parameters = string.Format("?cellPhone={0}&password={1}&deviceAddress={2}&platformID={3}&groupID={4}",
                Encode(App.Phone), Encode(App.PW), Encode(App.DeviceToken()),
                App.PlatformID, App.GroupID);
            var uri = new Uri(string.Format(GetUserProfileUri, BaseUri, parameters));

            RESTLayer.GetDataAsync<UserProfile>(uri, callback);
        }

        public static void SaveUserProfile(
            string firstName, string lastName,
            DateTime? birthDate, string gender,
            string email, string zipCode, bool otherOffers,
            Completed<UserProfile> callback)
        {
            // Invariant culture also fixes how birthDate is written: null becomes an empty value,
            // and a date uses the invariant default date-and-time pattern without going through
            // Encode. otherOffers is sent as "True" or "False".
            string parameters = string.Format(CultureInfo.InvariantCulture, "?cellPhone={0}&password={1}&deviceAddress={2}&platformID={3}&groupID={4}&firstName={5}&lastName={6}&birthDate={7}&gender={8}&email={9}&zipcode={10}&otherOffers={11}",
                Encode(App.Phone), Encode(App.PW), Encode(App.DeviceToken()),
                App.PlatformID, App.GroupID, Encode(firstName),
                Encode(lastName), birthDate, Encode(gender), Encode(email), Encode(zipCode),
                otherOffers);
            var uri = new Uri(string.Format(SaveUserProfileUri, BaseUri, parameters));

            RESTLayer.GetDataAsync<UserProfile>(uri, callback);
        }

        public static void MobileDeviceAdd(string deviceToken, int platformID,
            Completed<int> callback)
        {
              // Carries only the token and platform, with no user credentials, and expects an
              // integer result.
              string parameters = string.Format("?deviceToken={0}&platformID={1}",
                Encode(deviceToken), platformID.ToString());
            var uri = new Uri(string.Format(MobileDeviceAddUrl, BaseUri, parameters));

            RESTLayer.GetDataAsync<int>(uri, callback);
        }

        public static void SendKeyword(string keyword,
            Completed<string> callback)
        {
            string parameters = string.Format("?cellPhone={0}&password={1}&deviceAddress={2}&platformID={3}&groupID={4}&keyword={5}&appID={6}",
                Encode(App.Phone), Encode(App.PW), Encode(App.DeviceToken()), App.PlatformID,
                App.GroupID, Encode(keyword), App.AppID);
            var uri = new Uri(string.Format(SendKeywordUri, BaseUri, parameters));

            RESTLayer.GetDataAsync<string>(uri, callback);
        }

        public static void OptInForMerchant(int id,
            Completed<string> callback)
        {
            // The merchant ID is sent as "mid"; the three opt methods below use the same parameter
            // name for both merchants and merchant groups.
            string parameters = string.Format("?cellPhone={0}&password={1}&deviceAddress={2}&platformID={3}&groupID={4}&mid={5}",
               Encode(App.Phone), Encode(App.PW), Encode(App.DeviceToken()), App.PlatformID,
               App.GroupID, id);
            var uri = new Uri(string.Format(OptInForMerchantUri, BaseUri, parameters));

            RESTLayer.GetDataAsync(uri, callback);
        }

        public static void OptInForMerchantGroup(int id,
            Completed<string> callback)
        {
            string parameters = string.Format("?cellPhone={0}&password={1}&deviceAddress={2}&platformID={3}&groupID={4}&mid={5}",
               Encode(App.Phone), Encode(App.PW), Encode(App.DeviceToken()), App.PlatformID,
               App.GroupID, id);
            var uri = new Uri(string.Format(OptInForMerchantGroupUri, BaseUri, parameters));

            RESTLayer.GetDataAsync(uri, callback);
        }

        public static void OptOutForMerchant(int id,
            Completed<string> callback)
        {
            string parameters = string.Format("?cellPhone={0}&password={1}&deviceAddress={2}&platformID={3}&groupID={4}&mid={5}",
               Encode(App.Phone), Encode(App.PW), Encode(App.DeviceToken()), App.PlatformID,
               App.GroupID, id);
            var uri = new Uri(string.Format(OptOutForMerchantUri, BaseUri, parameters));

            RESTLayer.GetDataAsync(uri, callback);
        }

        public static void OptOutForMerchantGroup(int id,
            Completed<string> callback)
        {
            string parameters = string.Format("?cellPhone={0}&password={1}&deviceAddress={2}&platformID={3}&groupID={4}&mid={5}",
               Encode(App.Phone), Encode(App.PW), Encode(App.DeviceToken()), App.PlatformID,
               App.GroupID, id);
            var uri = new Uri(string.Format(OptOutForMerchantGroupUri, BaseUri, parameters));

            RESTLayer.GetDataAsync(uri, callback);
        }

        public static void RefreshCouponList(string deviceToken, int groupID,
            Completed<List<CouponExt>> callback)
        {
            // Always sends platformID=1 whatever the device platform, and takes the token and
            // group from the caller instead of App.
            string parameters = string.Format("?deviceAddress={0}&platformID={1}&groupID={2}",
                Encode(deviceToken), 1, groupID);
            var uri = new Uri(string.Format(RefreshCouponsListUri, BaseUri, parameters));

            RESTLayer.GetDataAsync(uri, callback);
        }

        public static void Logout(Completed<string> callback)
        {
            var uri = new Uri(string.Format(LogoutUri, BaseUri));

            RESTLayer.GetDataAsync(uri, callback);
        }

        public static void Register(string cellPhone,
            Completed<string> callback)
        {
            // Only the phone number is sent; no password or device data.
            string parameters = string.Format("?cellPhone={0}", Encode(cellPhone));
            var uri = new Uri(string.Format(RegisterUri, BaseUri, parameters));

            RESTLayer.GetDataAsync<string>(uri, callback);
        }

        public static void GetCouponsAsync(string order, Completed<List<GroupedCoupons>> callback)
        {
            // The sort order is the only value sent, and it is escaped like other free text.
            var uri = new Uri(string.Format(MyCouponsUri, BaseUri, "?order=" + Encode(order)));

            RESTLayer.GetDataAsync<List<GroupedCoupons>>(uri, callback);
        }

        public static void GetStoresAsync(Completed<List<MerchantStatus>> callback)
        {
            // An empty {1} leaves the URI ending in "GetMyMerchants/".
            var uri = new Uri(string.Format(MyStoresUri, BaseUri, string.Empty));

            RESTLayer.GetDataAsync<List<MerchantStatus>>(uri, callback);
        }

        public static void GetMerchantDetail(int id, Completed<MerchantDetail> callback)
        {
            // The ID goes straight into the path, so an ID of 42 gives base/GetMerchantDetail/42.
            var uri = new Uri(string.Format(MerchantDetailUri, BaseUri, id));

            RESTLayer.GetDataAsync<MerchantDetail>(uri, callback);
        }

        public static void GetMerchantGroupDetail(int id, Completed<MerchantGroupDetail> callback)
        {
            var uri = new Uri(string.Format(MerchantGroupDetailUri, BaseUri, id));

            RESTLayer.GetDataAsync<MerchantGroupDetail>(uri, callback);
        }

        public static void GetMerchantsByLocation(double latitude, double longitude, int distance, Completed<List<MerchantListing>> callback)
        {
            // Same invariant-culture formatting as GetCampaignsByDistance, but without credentials
            // or appID.
            string parameters = string.Format(CultureInfo.InvariantCulture, "?latitude={0}&longitude={1}&distance={2}",
                latitude, longitude, distance);
            var uri = new Uri(string.Format(FindMerchantsUri, BaseUri, parameters));

            RESTLayer.GetDataAsync<List<MerchantListing>>(uri, callback);
        }
    }
}
