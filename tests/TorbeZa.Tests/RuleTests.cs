/*
 * Checks the rules behind the timeline and detail pages by calling the app's converters, row class
 * and RESTLayer directly. Converters and timeline rows are fed hand-built entries. The REST test
 * runs requests against a Rewards instance and waits on each callback. It then checks which
 * failure flag each kind of bad response sets.
 */
using System.Globalization;
using TorbeZa.Common;
using TorbeZa.Views;
using Xunit;

namespace TorbeZa.Tests;

/// <summary>
/// The rules the timeline and detail pages rest on, through the app's own classes.
/// </summary>
public class RuleTests
{
    /// <summary>
    /// Invariant culture keeps number and date output the same on any test machine.
    /// </summary>
    static object Convert(Xamarin.Forms.IValueConverter converter, object value, object parameter = null) =>
        converter.Convert(value, typeof(string), parameter, CultureInfo.InvariantCulture);

    [Fact]
    public void Converters_ChooseGroupOrMerchant_AndPointsOrVisits()
    {
        // A group ID with a group name makes the group name win; with no group ID, the merchant
        // name is shown.
        Assert.Equal("Rushmore", Convert(new MerchantOrGroupConverter(), new TimeLineEntry { MerchantGroupID = 1, MerchantGroupName = "Rushmore", MerchantName = "Main St" }));
        Assert.Equal("Main St", Convert(new MerchantOrGroupConverter(), new TimeLineEntry { MerchantName = "Main St" }));

        // PointSystemTypeCode 2 means points (13 here); code 1 means visits, using the group count
        // (4) when a group ID is set and the store count (2) otherwise.
        var points = new TimeLineEntryDetail { PointSystemTypeCode = 2, TotalPoints = 13, TotalVisitsStore = 2 };
        var group = new TimeLineEntryDetail { PointSystemTypeCode = 1, MerchantGroupID = 1, TotalVisitsGroup = 4, TotalVisitsStore = 2 };
        var store = new TimeLineEntryDetail { PointSystemTypeCode = 1, TotalVisitsStore = 2 };
        Assert.Equal("Total Points", Convert(new LabelVisitsOrPointsConverter(), points));
        Assert.Equal("Total Visits", Convert(new LabelVisitsOrPointsConverter(), store));
        Assert.Equal("13", Convert(new TotalVisitsOrPointsConverter(), points));
        Assert.Equal("4", Convert(new TotalVisitsOrPointsConverter(), group));
        Assert.Equal("2", Convert(new TotalVisitsOrPointsConverter(), store));

        // Visibility follows whether an image URL is present, so null hides the image.
        Assert.Equal(true, Convert(new CouponImageVisibilityConverter(), "https://images.example/c.png"));
        Assert.Equal(false, Convert(new CouponImageVisibilityConverter(), null));
        // The parameter is the prefix put before the date, which comes out as two-digit
        // month/day/year.
        Assert.Equal("Visit Date: 12/01/2026", Convert(new DateConverterWPrefix(), new DateTime(2026, 12, 1), "Visit Date: "));
    }

    [Fact]
    public void TimeLineRow_CutsCouponTextAtBar_AndShowsPointsAboveOne()
    {
        // The coupon text is cut at the bar and its CR LF becomes two spaces, giving "Half price
        // scone" after the group name.
        var coupon = new TimeLineLVEntry(new TimeLineEntry
        {
            TimeLineType = TimeLineType.Coupon, TimeLineDate = DateTime.Now, MerchantGroupID = 1,
            MerchantGroupName = "Rushmore", CouponText = "Half price\r\nscone|FS:terms"
        });
        Assert.Equal("Rushmore: Half price  scone", coupon.MainText);

        // 12 points earned are appended to the visit text, but a single point is not.
        Assert.Equal("Visit @ Bella, Points Earned: 12", new TimeLineLVEntry(new TimeLineEntry
        { TimeLineType = TimeLineType.Visit, TimeLineDate = DateTime.Now, MerchantName = "Bella", PointsEarned = 12 }).MainText);
        Assert.Equal("Visit @ Bella", new TimeLineLVEntry(new TimeLineEntry
        { TimeLineType = TimeLineType.Visit, TimeLineDate = DateTime.Now, MerchantName = "Bella", PointsEarned = 1 }).MainText);
    }

    /// <summary>
    /// The expected ages round down to whole units: 90 minutes is "1h", 20 days is "2W", not 3, and
    /// 800 days is "2Y".
    /// </summary>
    [Theory]
    [InlineData(30.0 / 1440, "30m")]
    [InlineData(90.0 / 1440, "1h")]
    [InlineData(3.4, "3d")]
    [InlineData(20, "2W")]
    [InlineData(100, "3M")]
    [InlineData(400, "1Y")]
    [InlineData(800, "2Y")]
    public void TimeLineRow_ShowsAgeBucket(double daysAgo, string age)
    {
        var row = new TimeLineLVEntry(new TimeLineEntry { TimeLineType = TimeLineType.Visit, TimeLineDate = DateTime.Now.AddDays(-daysAgo) });
        Assert.Equal(age, row.TimeAgo);
    }

    /// <summary>
    /// Turns the callback into a blocking result, so the test hangs if the callback never fires.
    /// </summary>
    static CompletedArgs<T> Get<T>(string uri)
    {
        var done = new TaskCompletionSource<CompletedArgs<T>>();
        RESTLayer.GetDataAsync<T>(new Uri(uri), r => done.SetResult(r));
        return done.Task.Result;
    }

    [Fact]
    public void RESTLayer_SetsTheFlagOfEachFailure()
    {
        using var rewards = new Rewards();
        var api = rewards.Url + "/MyPRAPI/";
        var ok = Get<LoginInfoAndTimeline>(api + "LoginPRP/?cellPhone=5551234567&password=plum1");
        Assert.True(ok.Error == null && !ok.LoginRequired && ok.Result.TimeLineEntries.Count > 0);

        // A wrong password sets LoginRequired.
        Assert.True(Get<LoginInfoAndTimeline>(api + "LoginPRP/?cellPhone=5551234567&password=wrong").LoginRequired);
        // An unknown journal ID yields an Error with no Result and no LoginRequired.
        var missing = Get<TimeLineEntryDetail>(api + "GetTimeLineDetailPRP/?cellPhone=5551234567&password=plum1&customerVisitJournalID=999");
        Assert.True(missing.Error != null && missing.Result == null && !missing.LoginRequired);
        // The geocode XML cannot be read as a UserProfile, so only Error is set.
        var unreadable = Get<UserProfile>(rewards.Url + "/maps/api/geocode/xml?address=Denver");
        Assert.True(unreadable.Error != null && unreadable.Result == null);
        // Nothing is expected to answer on loopback port 9, so the request reports NotConnected.
        var down = Get<UserProfile>("http://127.0.0.1:9/MyPRAPI/GetUserProfilePRP/");
        Assert.True(down.NotConnected && down.Result == null);
    }
}
