// Stand-in for the rewards server's data: customers, merchants and their groups, campaigns,
// visits and coupons, held in memory from the seed file; dates in the seed count days back
// from the server's start.
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace RewardsServer;

public class Customer
{
    public string Phone { get; set; }
    public string Password { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public DateTime? DateOfBirth { get; set; }
    public string Gender { get; set; }
    public string Email { get; set; }
    public string ZipCode { get; set; }
    public bool OtherOffers { get; set; }
    public HashSet<int> OptedOutMerchants { get; set; } = new();
    public HashSet<int> OptedOutGroups { get; set; } = new();
}

public class Group
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int? RewardThreshold { get; set; }
    public string LogoUrl { get; set; }
    public string ThumbnailUrl { get; set; }
}

public class Merchant
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string ShortName { get; set; }
    public string Address { get; set; }
    public string Phone { get; set; }
    public double Lat { get; set; }
    public double Lon { get; set; }
    public int? GroupId { get; set; }
    public int PointSystem { get; set; } = 1;
    public int? RewardThreshold { get; set; }
    public string LogoUrl { get; set; }
    public string ThumbnailUrl { get; set; }
}

public class Campaign
{
    public int Id { get; set; }
    public int MerchantId { get; set; }
    public string Title { get; set; }
    public string Text { get; set; }
    public string Keyword { get; set; }
    public DateTime? End { get; set; }
    public double? EndsInDays { get; set; }
}

public class Visit
{
    public int Id { get; set; }
    public string Phone { get; set; }
    public int MerchantId { get; set; }
    public DateTime Date { get; set; }
    public double DaysAgo { get; set; }
    public int? Points { get; set; }
    public int? RedeemedCouponId { get; set; }
}

public class Coupon
{
    public int Id { get; set; }
    public string Phone { get; set; }
    public int CampaignId { get; set; }
    public DateTime Date { get; set; }
    public double DaysAgo { get; set; }
    public string Code { get; set; }
    public DateTime? Redeemed { get; set; }
    public double? RedeemedDaysAgo { get; set; }
    public string ImageUrl { get; set; }
}

public class Place
{
    public string Name { get; set; }
    public double Lat { get; set; }
    public double Lng { get; set; }
}

public class Store
{
    public const int TimeLineDays = 90;

    public List<Customer> Customers { get; set; } = new();
    public List<Group> Groups { get; set; } = new();
    public List<Merchant> Merchants { get; set; } = new();
    public List<Campaign> Campaigns { get; set; } = new();
    public List<Visit> Visits { get; set; } = new();
    public List<Coupon> Coupons { get; set; } = new();
    public List<Place> Places { get; set; } = new();

    public static Store Load(string path)
    {
        var store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        var start = DateTime.Now;
        foreach (var c in store.Campaigns)
            c.End = c.EndsInDays == null ? null : start.AddDays(c.EndsInDays.Value);
        foreach (var v in store.Visits)
            v.Date = start.AddDays(-v.DaysAgo);
        foreach (var c in store.Coupons)
        {
            c.Date = start.AddDays(-c.DaysAgo);
            c.Redeemed = c.RedeemedDaysAgo == null ? null : start.AddDays(-c.RedeemedDaysAgo.Value);
        }
        return store;
    }

    public Customer Customer(string phone, string password)
    {
        lock (this)
            return Customers.FirstOrDefault(c => c.Phone == phone && c.Password == password);
    }

    public Merchant Merchant(int id) => Merchants.First(m => m.Id == id);
    public Group Group(int? id) => Groups.FirstOrDefault(g => g.Id == id);
    public Campaign Campaign(int id) => Campaigns.FirstOrDefault(c => c.Id == id);

    /// <summary>
    /// The customer's visits and coupons dated in [end - 90 days, end), newest first.
    /// </summary>
    public List<object> TimeLine(Customer customer, DateTime end)
    {
        var start = end.AddDays(-TimeLineDays);
        lock (this)
        {
            var visits = Visits.Where(v => v.Phone == customer.Phone && v.Date >= start && v.Date < end)
                .Select(v => (v.Date, Entry: VisitEntry(v)));
            var coupons = Coupons.Where(c => c.Phone == customer.Phone && c.Date >= start && c.Date < end)
                .Select(c => (c.Date, Entry: CouponEntry(c)));
            return visits.Concat(coupons).OrderByDescending(e => e.Date).Select(e => e.Entry).ToList();
        }
    }

    public DateTime FirstActivityDate(Customer customer)
    {
        lock (this)
            return Visits.Where(v => v.Phone == customer.Phone).Select(v => v.Date)
                .Concat(Coupons.Where(c => c.Phone == customer.Phone).Select(c => c.Date))
                .DefaultIfEmpty(DateTime.Now).Min();
    }

    object VisitEntry(Visit v)
    {
        var m = Merchant(v.MerchantId);
        var g = Group(m.GroupId);
        return new
        {
            TimeLineDate = v.Date, MerchantID = m.Id, MerchantName = m.Name, MerchantThumbnailUrl = m.ThumbnailUrl,
            MerchantLogoUrl = m.LogoUrl, MerchantGroupID = g?.Id, MerchantGroupName = g?.Name,
            MerchantGroupThumbnailUrl = g?.ThumbnailUrl, MerchantGroupLogoUrl = g?.LogoUrl,
            CustomerVisitJournalID = v.Id, PointsEarned = v.Points, PointSystemTypeCode = m.PointSystem, TimeLineType = 1
        };
    }

    object CouponEntry(Coupon c)
    {
        var camp = Campaign(c.CampaignId);
        var m = Merchant(camp.MerchantId);
        var g = Group(m.GroupId);
        return new
        {
            TimeLineDate = c.Date, MerchantID = m.Id, MerchantName = m.Name, MerchantThumbnailUrl = m.ThumbnailUrl,
            MerchantLogoUrl = m.LogoUrl, MerchantGroupID = g?.Id, MerchantGroupName = g?.Name,
            MerchantGroupThumbnailUrl = g?.ThumbnailUrl, MerchantGroupLogoUrl = g?.LogoUrl,
            CampaignCustomerID = c.Id, CouponCode = c.Code, CouponText = camp.Text, CouponTypeCode = 2,
            CouponExpiration = camp.End, TimeLineType = 2, CouponRedeemed = c.Redeemed != null, CouponImageUrl = c.ImageUrl
        };
    }

    /// <summary>
    /// A visit's or a coupon's detail, or null when the customer has no such entry.
    /// </summary>
    public object Detail(Customer customer, int? visitId, int? couponId)
    {
        lock (this)
        {
            var visit = Visits.FirstOrDefault(v => v.Id == visitId && v.Phone == customer.Phone);
            var coupon = visit == null
                ? Coupons.FirstOrDefault(c => c.Id == couponId && c.Phone == customer.Phone)
                : Coupons.FirstOrDefault(c => c.Id == visit.RedeemedCouponId);
            if (visit == null && coupon == null)
                return null;
            var camp = coupon == null ? null : Campaign(coupon.CampaignId);
            var m = Merchant(visit?.MerchantId ?? camp.MerchantId);
            var g = Group(m.GroupId);
            var mine = Visits.Where(v => v.Phone == customer.Phone).ToList();
            var storeVisits = mine.Count(v => v.MerchantId == m.Id);
            var groupVisits = g == null ? (int?)null : mine.Count(v => Merchant(v.MerchantId).GroupId == g.Id);
            var target = g?.RewardThreshold ?? m.RewardThreshold;
            var counted = groupVisits ?? storeVisits;
            var optedOut = g != null ? customer.OptedOutGroups.Contains(g.Id) : customer.OptedOutMerchants.Contains(m.Id);
            return new
            {
                TimeLineDate = visit?.Date ?? coupon.Date, MerchantID = m.Id, MerchantGroupID = g?.Id,
                MerchantName = m.Name, MerchantGroupName = g?.Name, OptInStatus = optedOut ? 3 : 2,
                TotalVisitsStore = storeVisits, TotalVisitsGroup = groupVisits,
                TotalPoints = m.PointSystem == 2 ? mine.Where(v => v.MerchantId == m.Id).Sum(v => v.Points ?? 0) : (int?)null,
                PointsEarned = visit?.Points, PointSystemTypeCode = m.PointSystem,
                CouponType = coupon == null ? (int?)null : 2, CouponCode = coupon?.Code, CouponText = camp?.Text,
                CouponExpiration = camp?.End, CouponRedeemed = coupon?.Redeemed != null, CouponRedemptionDate = coupon?.Redeemed,
                VisitsNeededToHitThreshold = target == null ? null : target - counted % target, ThresholdTarget = target
            };
        }
    }

    public void SetOptIn(Customer customer, bool group, int id, bool optIn)
    {
        lock (this)
        {
            var set = group ? customer.OptedOutGroups : customer.OptedOutMerchants;
            if (optIn) set.Remove(id); else set.Add(id);
        }
    }

    /// <summary>
    /// Merchants within the distance in miles that have campaigns, nearest first.
    /// </summary>
    public List<object> CampaignsNear(Customer customer, double lat, double lon, double miles)
    {
        lock (this)
            return Merchants.Select(m => (m, Distance: Miles(lat, lon, m.Lat, m.Lon)))
                .Where(x => x.Distance <= miles && Campaigns.Any(c => c.MerchantId == x.m.Id))
                .OrderBy(x => x.Distance)
                .Select(x => (object)new
                {
                    MerchantID = x.m.Id, MerchantName = x.m.Name, ShortName = x.m.ShortName, Distance = x.Distance,
                    Lat = x.m.Lat, Lon = x.m.Lon, Address = x.m.Address, Phone = x.m.Phone,
                    MerchantLogoUrl = x.m.LogoUrl, MerchantThumbnailUrl = x.m.ThumbnailUrl,
                    Campaigns = Campaigns.Where(c => c.MerchantId == x.m.Id).Select(c => new
                    {
                        ID = c.Id, Title = c.Title, Text = c.Text, EndDate = c.End, MerchantName = x.m.Name,
                        MerchantID = x.m.Id, AlreadyHave = Holds(customer, c.Id)
                    }).ToList()
                }).ToList();
    }

    // A redeemed coupon is used up: the offer can be claimed again.
    bool Holds(Customer customer, int campaignId) => Coupons.Any(c => c.Phone == customer.Phone && c.CampaignId == campaignId && c.Redeemed == null);

    /// <summary>
    /// Great-circle distance in miles.
    /// </summary>
    public static double Miles(double lat1, double lon1, double lat2, double lon2)
    {
        double rad(double d) => d * Math.PI / 180;
        var a = Math.Pow(Math.Sin(rad(lat2 - lat1) / 2), 2)
            + Math.Cos(rad(lat1)) * Math.Cos(rad(lat2)) * Math.Pow(Math.Sin(rad(lon2 - lon1) / 2), 2);
        return 2 * 3958.8 * Math.Asin(Math.Sqrt(a));
    }

    /// <summary>
    /// Gives the customer a coupon of the campaign, with its timeline entry; the answer is the
    /// message the app shows.
    /// </summary>
    public string AddCoupon(Customer customer, Campaign campaign)
    {
        lock (this)
        {
            if (Holds(customer, campaign.Id))
                return "You already have this offer.";
            Coupons.Add(new Coupon
            {
                Id = Coupons.Select(c => c.Id).DefaultIfEmpty(0).Max() + 1, Phone = customer.Phone,
                CampaignId = campaign.Id, Date = DateTime.Now, Code = RandomNumberGenerator.GetHexString(6)
            });
            return "Offer added: " + campaign.Text;
        }
    }

    public string SendKeyword(Customer customer, string keyword)
    {
        var campaign = Campaigns.FirstOrDefault(c => string.Equals(c.Keyword, keyword?.Trim(), StringComparison.OrdinalIgnoreCase));
        return campaign == null ? "Sorry, " + keyword + " is not a keyword we know." : AddCoupon(customer, campaign);
    }

    /// <summary>
    /// Sets a new password for the phone, making the customer when new; null for a phone that
    /// is not 10 digits.
    /// </summary>
    public string Register(string phone)
    {
        if (phone == null || !Regex.IsMatch(phone, @"^\d{10}$"))
            return null;
        lock (this)
        {
            var customer = Customers.FirstOrDefault(c => c.Phone == phone);
            if (customer == null)
                Customers.Add(customer = new Customer { Phone = phone });
            customer.Password = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
            return customer.Password;
        }
    }
}
