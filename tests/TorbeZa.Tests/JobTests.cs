/*
 * Runs the app end to end: each test gets its own in-process rewards server (the rewards field)
 * and launches one or more app processes through Start or LogIn, pointed at that server's URL. The
 * tests type screen commands with Phone.Do and check the text screen that comes back. Some tests
 * change the server's Store directly, adding visits or resetting a password, to stand for activity
 * that happens elsewhere, and then check that the app picks it up. Other tests read the Store
 * afterwards to confirm what the app sent. Dispose closes every started phone and then stops the
 * server.
 */
using RewardsServer;
using Xunit;

namespace TorbeZa.Tests;

/// <summary>
/// Each job of the app, started as the launcher starts it against the rewards server stand-in,
/// driven through the screen; then what the screen shows and what the server holds.
/// </summary>
public class JobTests : IDisposable
{
    /// <summary>
    /// Phone number of the customer most tests act as; LogIn pairs it with the password "plum1",
    /// and the Customer helper looks it up by default.
    /// </summary>
    const string Ann = "5551234567";
    /// <summary>
    /// xUnit makes a new JobTests instance for every test, so each test gets its own server with a
    /// freshly loaded seed, and visits, coupons or profile changes made in one test never show in
    /// another.
    /// </summary>
    readonly Rewards rewards = new();
    /// <summary>
    /// Filled by Start, so every app process a test launches is closed in Dispose.
    /// </summary>
    readonly List<Phone> phones = new();

    public void Dispose()
    {
        // Phones are closed before the server stops, while their server is still there to answer.
        phones.ForEach(p => p.Dispose());
        rewards.Dispose();
    }

    /// <summary>
    /// home lets a second phone reuse an earlier phone's data folder, and with it that phone's
    /// saved credentials; culture becomes LC_ALL of the app process.
    /// </summary>
    Phone Start(string gps = Phone.RapidCity, string home = null, string culture = null)
    {
        var phone = new Phone(rewards.Url, gps, home, culture);
        phones.Add(phone);
        return phone;
    }

    /// <summary>
    /// The returned phone's Screen is whatever showed after the login tap; LogIn asserts nothing
    /// itself, so a failed login shows up in the caller's own checks.
    /// </summary>
    Phone LogIn(string gps = Phone.RapidCity, string culture = null)
    {
        var phone = Start(gps, culture: culture);
        phone.Do("type userEntry " + Ann, "type pwEntry plum1", "tap btnLogin");
        return phone;
    }

    /// <summary>
    /// Reads the server's Store directly rather than through the API; Single throws when no
    /// customer, or more than one, has the phone.
    /// </summary>
    Customer Customer(string phone = Ann) => rewards.Store.Customers.Single(c => c.Phone == phone);

    /// <summary>
    /// Sets Date directly because Store.Load turns DaysAgo into dates only once, at startup; five
    /// minutes back keeps the visit inside a window ending tomorrow, as LoginPRP's does, and makes
    /// it the newest entry, shown with age "5m". Points stays null, so the row has no "Points
    /// Earned" part.
    /// </summary>
    void AddVisit(int id, int merchantId) =>
        rewards.Store.Visits.Add(new Visit { Id = id, Phone = Ann, MerchantId = merchantId, Date = DateTime.Now.AddMinutes(-5) });

    [Fact]
    public void LogIn_FormatsPhone_OpensTabs_AndSavesCredentials()
    {
        var phone = Start();
        // The typed ten digits are shown formatted as (555)123-4567, while the log file checked
        // below keeps them unformatted.
        Assert.Contains("userEntry: [Phone] (555)123-4567", phone.Do("type userEntry " + Ann));
        // Pressing enter in the password field logs in without tapping btnLogin.
        var screen = phone.Do("type pwEntry plum1", "enter pwEntry");
        Assert.Contains("== TimeLineView: Timeline ==", screen);
        Assert.Contains("tabs: [Timeline] Explore Capture Profile More", screen);
        // Saved credentials live in Documents/log under the phone's data folder: the phone, "-"
        // and the password joined by "|".
        Assert.Equal(Ann + "|-|plum1", phone.File("log"));
    }

    [Fact]
    public void LogIn_WithWrongPassword_Fails()
    {
        // The server answers 401 for a wrong password, and the app stays on LoginView with an
        // alert.
        var screen = Start().Do("type userEntry " + Ann, "type pwEntry nope", "tap btnLogin");
        Assert.Contains("== LoginView ==", screen);
        Assert.Contains("alert: Login Failed | Unable to sign in.", screen);
    }

    [Fact]
    public void Start_WithSavedCredentials_LogsInAgain()
    {
        var first = LogIn();
        // Closing the first app lets it exit before a second one starts on the same data folder
        // and logs in from the saved file without any typing.
        first.Dispose();
        var again = Start(home: first.Home);
        Assert.Contains("tabs: [Timeline] Explore Capture Profile More", again.Screen);
    }

    [Fact]
    public void NewUser_GetsTextedPassword_AndLogsInWithIt()
    {
        var phone = Start();
        // Register creates the new customer with a random six-digit password and only prints it on
        // the server's console, so the test reads it back from the Store a few lines down.
        var screen = phone.Do("tap btnNewUser", "type userEntry 6055550199", "tap btnSend");
        Assert.Contains("alert: Password Sent | Your password has been texted to you.", screen);
        screen = phone.Do("ok");
        Assert.Contains("== LoginView ==", screen);
        Assert.Contains("userEntry: [Phone] (605)555-0199", screen);
        screen = phone.Do("type pwEntry " + Customer("6055550199").Password, "tap btnLogin");
        // A fresh customer has no visits or coupons, so the empty-timeline label shows and no list
        // rows do.
        Assert.Contains("labelNoDataFound: Sorry. We did not find any recent activity", screen);
        Assert.DoesNotContain("lstView 1:", screen);
    }

    [Fact]
    public void TimeLine_ShowsAges_RefreshesAndLoadsOlderDays()
    {
        var phone = LogIn();
        var screen = phone.Screen;
        // Rows are newest first, with ages as the app prints them (1h, 2d, 5d); row 8 is the
        // moreb.png row that loads older activity.
        Assert.Contains("lstView 1: [rushmore.png] | Visit @ Rushmore Coffee Main St | [timeicon24.png] | 1h", screen);
        Assert.Contains("lstView 2: [bella.png] | Visit @ Bella Pizza, Points Earned: 12 | [timeicon24.png] | 2d", screen);
        Assert.Contains("lstView 3: [rushmore.png] | Rushmore Coffee: Half price scone with any drink | [timeicon24.png] | 5d | [scone.png]", screen);
        Assert.Contains("lstView 8: [moreb.png]", screen);
        Assert.DoesNotContain("labelNoDataFound", screen);

        // LoginPRP covers only the 90 days before tomorrow, so a row four months old ("4M") can
        // only come from an older window fetched through the more row, which then moves down to
        // row 9.
        screen = phone.Do("select lstView 8");
        Assert.Contains("lstView 8: [rushmore.png] | Visit @ Rushmore Coffee Main St | [timeicon24.png] | 4M", screen);
        Assert.Contains("lstView 9: [moreb.png]", screen);

        // The two added visits reach the app once through the Refresh button and once through the
        // list's own refresh command.
        AddVisit(100, 4);
        Assert.Contains("lstView 1: [GenericThumbnail.png] | Visit @ Mile High Deli | [timeicon24.png] | 5m", phone.Do("tap Refresh"));
        AddVisit(101, 1);
        Assert.Contains("Visit @ Bella Pizza | [timeicon24.png] | 5m", phone.Do("refresh lstView"));
    }

    [Fact]
    public void VisitDetails_ShowVisitsLeft_AndOptOutOfTheGroup()
    {
        var phone = LogIn();
        // Row 4 is a visit; its detail shows visit counts and reward progress taken from the
        // server's Detail answer.
        var screen = phone.Do("select lstView 4");
        Assert.Contains("merchantNameLabel: Rushmore Coffee", screen);
        Assert.Contains("totalVisitsLabel: Total Visits | 4", screen);
        // Detail gives target minus counted % target, so the count restarts after each reward:
        // with a target of 5, four visits leave 1 and five visits leave 5.
        Assert.Contains("thresholdLabel: Only 1 more visits until your next reward.", screen);
        Assert.Contains("couponTextLabel: Free refill on any coffee", screen);
        // OptInStatus 2 shows as on. Toggling it opts out, and because the test expects group 1 in
        // OptedOutGroups, the app must call the group variant when the merchant belongs to a
        // group.
        Assert.Contains("swOptin: Opt In: on", screen);
        phone.Do("toggle swOptin");
        Assert.Contains(1, Customer().OptedOutGroups);
    }

    [Fact]
    public void CouponDetails_ShowCodeExpiryAndRedemption()
    {
        var phone = LogIn();
        var screen = phone.Do("select lstView 3");
        Assert.Contains("== CouponDetailsView ==", screen);
        Assert.Contains("merchantNameLabel: Rushmore Coffee", screen);
        Assert.Contains("couponCodeLabel: Coupon Code | SCN55", screen);
        // End comes from EndsInDays counted from server start, so the expected text is read from
        // the Store instead of being fixed; "d" is the short date pattern of the test process's
        // culture.
        Assert.Contains("expirationLabel: Expires | " + rewards.Store.Campaign(3).End.Value.ToString("d"), screen);
        // A coupon not yet redeemed has no redeemedLabel line at all.
        Assert.DoesNotContain("redeemedLabel", screen);

        // Coupons[1] relies on seed order: the second seeded coupon is the one at row 5, redeemed
        // and with a campaign that has no end.
        screen = phone.Do("back", "select lstView 5");
        Assert.Contains("expirationLabel: Expires | No Expiration", screen);
        Assert.Contains("redeemedLabel: Redeemed | " + rewards.Store.Coupons[1].Redeemed.Value.ToString("d"), screen);
    }

    [Fact]
    public void Explore_ByGps_ListsMerchantsNearTheDevice()
    {
        // CampaignsNear lists only merchants with campaigns within the requested miles, nearest
        // first; Mile High Deli is missing because it lies beyond that distance from Rapid City.
        var screen = LogIn().Do("tab Explore");
        Assert.Contains("lstStores 1: Bella Pizza | 12 Main St, Rapid City", screen);
        Assert.Contains("lstStores 3: Rushmore Hill City | 7 Elm Ave, Hill City", screen);
        Assert.DoesNotContain("Mile High Deli", screen);
    }

    [Fact]
    public void Explore_WithLocationOff_SaysGpsIsUnavailable()
    {
        // An empty gps value gives the app no position, so GPS Search shows the error and no store
        // list appears.
        var screen = LogIn(gps: "").Do("tab Explore", "tap GPS Search");
        Assert.Contains("alert: Error | Cannot access gps. Please search by address", screen);
        Assert.DoesNotContain("lstStores", screen);
    }

    [Fact]
    public void Explore_ByAddress_ListsMerchantsThere_OrSaysUnknownPlace()
    {
        var phone = LogIn();
        // The geocoder knows only seeded place names, matched ignoring case. Denver resolves and
        // yields one merchant, while Atlantis gives ZERO_RESULTS and an alert.
        var screen = phone.Do("tab Explore", "type searchBar Denver", "enter searchBar");
        Assert.Contains("lstStores 1: Mile High Deli | 900 Colfax Ave, Denver", screen);
        Assert.DoesNotContain("lstStores 2", screen);
        screen = phone.Do("type searchBar Atlantis", "enter searchBar");
        Assert.Contains("alert: Error | Unable to retrieve data for the given location.", screen);

        // With the server stopped, the next search cannot connect at all, which the app reports
        // differently from an unknown place; "ok" first closes the earlier alert.
        rewards.Dispose();
        screen = phone.Do("ok", "type searchBar Denver", "enter searchBar");
        Assert.Contains("alert: Error | Unable to retrieve data. Please check your wifi/cellular connection", screen);
    }

    [Fact]
    public void MerchantDetails_ClaimAnOffer_ThatTheTimelineShows()
    {
        var phone = LogIn();
        var screen = phone.Do("tab Explore", "select lstStores 1");
        Assert.Contains("campaignsListView 1: Free garlic bread with any large pizza", screen);
        screen = phone.Do("select campaignsListView 1");
        // AddCoupon's answer is shown as the alert text, and the coupon now sits in the Store for
        // this customer.
        Assert.Contains("alert: Offer added: Free garlic bread with any large pizza [OK]", screen);
        Assert.Contains(rewards.Store.Coupons, c => c.Phone == Ann && c.CampaignId == 1);
        // Tapping the phone label opens a tel: link with the merchant's number.
        Assert.Contains("opened: tel:6055550101", phone.Do("ok", "tap phoneLabel"));

        Assert.Contains("availbleOffersLabel: No available offers", phone.Do("back", "select lstStores 3"));
        // The new coupon is dated now, so it heads the timeline once the Timeline tab is shown
        // again.
        Assert.Contains("lstView 1: [bella.png] | Bella Pizza: Free garlic bread with any large pizza", phone.Do("back", "tab Timeline"));
    }

    [Fact]
    public void Capture_SendsKeyword_AndShowsTheReply()
    {
        var phone = LogIn();
        // Keywords match campaigns ignoring case and surrounding spaces; "deli" yields a coupon of
        // campaign 4.
        var screen = phone.Do("tab Capture", "type searchBar deli", "enter searchBar");
        Assert.Contains("alert: Offer added: 10% off any sandwich [OK]", screen);
        // After sending, the search bar is left empty.
        Assert.Contains("searchBar: [] \n", screen);
        Assert.Contains(rewards.Store.Coupons, c => c.Phone == Ann && c.CampaignId == 4);

        // Holds finds the customer's unredeemed scone coupon, so AddCoupon refuses a second one;
        // an unknown keyword is echoed back in the reply on the next line.
        Assert.Contains("alert: You already have this offer.", phone.Do("ok", "type searchBar scone", "enter searchBar"));
        Assert.Contains("alert: Sorry, nosuch is not a keyword we know.", phone.Do("ok", "type searchBar nosuch", "enter searchBar"));
    }

    [Fact]
    public void Profile_ShowsStoredProfile_AndSavesIt()
    {
        var phone = LogIn();
        var screen = phone.Do("tab Profile");
        // The stored profile fills the form when the tab opens.
        Assert.Contains("firstName: First Name: [] Ann", screen);
        Assert.Contains("genderPicker: <Female>", screen);
        Assert.Contains("dobPicker: 1985-04-02", screen);
        screen = phone.Do("type firstName Annie", "pick genderPicker 1", "date dobPicker 1990-01-31", "tap btnSave");
        Assert.Contains("alert: Saved | Your profile has been saved", screen);
        var ann = Customer();
        // Only the date part is compared, since the birth date is parsed by the server from
        // whatever the app sends.
        Assert.Equal(("Annie", "M", new DateTime(1990, 1, 31)), (ann.FirstName, ann.Gender, ann.DateOfBirth.Value.Date));

        // Index 0 shows as "< >" once the profile is reloaded by switching to More and back.
        screen = phone.Do("ok", "pick genderPicker 0", "tap btnSave", "ok", "tab More", "tab Profile");
        Assert.Contains("genderPicker: < >", screen);
    }

    [Fact]
    public void GermanDevice_SendsDatesAndPositionsTheServerReads()
    {
        // Under a German culture, decimals use commas and dates use other patterns. The server
        // parses latitude, longitude, distance, the timeline date ("yyyyMMMdd") and the birth date
        // with the invariant culture. Each step therefore passes only if the app sends
        // invariant-formatted values; a coordinate like "44,0805" would be read as a different
        // number.
        var phone = LogIn(culture: "de_DE.UTF-8");
        AddVisit(100, 4);
        Assert.Contains("Visit @ Mile High Deli", phone.Do("tap Refresh"));
        Assert.Contains("lstStores 1: Bella Pizza", phone.Do("tab Explore"));
        phone.Do("tab Profile", "date dobPicker 1990-01-31", "tap btnSave");
        Assert.Equal(new DateTime(1990, 1, 31), Customer().DateOfBirth.Value.Date);
    }

    [Fact]
    public void More_OpensFeedbackAndBadgesLinks()
    {
        var phone = LogIn();
        var screen = phone.Do("tab More", "tap Send Feedback");
        // The feedback and badges links carry the logged-in phone number; back returns to the More
        // page before the second tap.
        Assert.Contains("webView1: web https://feedback.example/forms/feedback/def/field8=Android&Field9=5551234567&Field11=1.36&Field12=", screen);
        Assert.Contains("webView1: web https://rewards.example/home/badges?phone=5551234567&groupid=0", phone.Do("back", "tap Badges"));
    }

    [Fact]
    public void PasswordChangedOnServer_ExpiresTheSession()
    {
        var phone = LogIn();
        // Register gives this customer a new random password, so the app's saved one no longer
        // matches and its next call gets 401.
        rewards.Store.Register(Ann);
        var screen = phone.Do("tap Refresh");
        // The app answers that 401 by returning to LoginView and asking for the credentials again.
        Assert.Contains("== LoginView ==", screen);
        Assert.Contains("alert: Error | Please re-enter your login credentials.", screen);
    }

    [Fact]
    public void Push_RefreshesTimeline_NowOrOnItsNextShowing()
    {
        var phone = LogIn();
        AddVisit(100, 4);
        // A push while the timeline is showing refreshes it at once.
        Assert.Contains("Visit @ Mile High Deli", phone.Do("push"));
        AddVisit(101, 1);
        // A push that arrives while another tab shows takes effect when the timeline is shown
        // again.
        Assert.Contains("lstView 1: [bella.png] | Visit @ Bella Pizza | [timeicon24.png] | 5m", phone.Do("tab Explore", "push", "tab Timeline"));
    }
}
