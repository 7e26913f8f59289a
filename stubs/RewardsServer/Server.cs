// Stand-in for the rewards REST API under /MyPRAPI and the geocoder at /maps/api/geocode/xml,
// answering from the Store; every customer call checks phone and password (401 when wrong).
using System.Globalization;
using System.Xml.Linq;

namespace RewardsServer;

public static class Server
{
    public static WebApplication Create(string[] args, Store store)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var api = app.MapGroup("/MyPRAPI");

        // A customer call: answered by the handler when phone and password match, else 401.
        void Customer(string name, Func<HttpRequest, Customer, IResult> handler) =>
            api.MapGet("/" + name, (HttpRequest q) =>
            {
                var customer = store.Customer(q.Query["cellPhone"], q.Query["password"]);
                return customer == null ? Results.Unauthorized() : handler(q, customer);
            });

        Customer("LoginPRP", (q, c) => Results.Json(new
        {
            TimeLineEntries = store.TimeLine(c, DateTime.Today.AddDays(1)),
            FirstActivityDate = store.FirstActivityDate(c)
        }));
        Customer("GetTimeLineDataPRP", (q, c) => DateTime.TryParseExact(q.Query["date"], "yyyyMMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
            ? Results.Json(store.TimeLine(c, date)) : Results.BadRequest());
        Customer("GetTimeLineDetailPRP", (q, c) =>
        {
            var detail = store.Detail(c, Int(q, "customerVisitJournalID"), Int(q, "campaignCustomerID"));
            return detail == null ? Results.NotFound() : Results.Json(detail);
        });
        Customer("GetUserProfilePRP", (q, c) => Results.Json(Profile(c)));
        Customer("SaveUserProfilePRP", (q, c) =>
        {
            lock (store)
            {
                c.FirstName = q.Query["firstName"];
                c.LastName = q.Query["lastName"];
                c.DateOfBirth = DateTime.TryParse(q.Query["birthDate"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var dob) ? dob : null;
                c.Gender = q.Query["gender"];
                c.Email = q.Query["email"];
                c.ZipCode = q.Query["zipcode"];
                c.OtherOffers = bool.TryParse(q.Query["otherOffers"], out var other) && other;
            }
            return Results.Json(Profile(c));
        });
        Customer("GetCampaignsByLocationPRP", (q, c) => Results.Json(store.CampaignsNear(c,
            Double(q, "latitude"), Double(q, "longitude"), Double(q, "distance"))));
        Customer("AddCouponPRP", (q, c) =>
        {
            var campaign = store.Campaign(Int(q, "campaignID") ?? 0);
            return campaign == null ? Results.NotFound() : Results.Json(store.AddCoupon(c, campaign));
        });
        Customer("SendKeywordPRP", (q, c) => Results.Json(store.SendKeyword(c, q.Query["keyword"])));
        foreach (var (name, group, optIn) in new[] { ("OptInForMerchantPRP", false, true), ("OptInForMerchantGroupPRP", true, true),
            ("OptOutForMerchantPRP", false, false), ("OptOutForMerchantGroupPRP", true, false) })
            Customer(name, (q, c) =>
            {
                store.SetOptIn(c, group, Int(q, "mid") ?? 0, optIn);
                return Results.Json("OK");
            });
        api.MapGet("/Register", (HttpRequest q) =>
        {
            string phone = q.Query["cellPhone"];
            var password = store.Register(phone);
            if (password == null)
                return Results.BadRequest();
            Console.WriteLine("SMS to " + phone + ": your password is " + password);
            return Results.Json("Your password has been sent.");
        });

        app.MapGet("/maps/api/geocode/xml", (HttpRequest q) =>
        {
            // In this stub, only a seeded place name matched whole, ignoring case and outer
            // spaces, is found; the Google geocoder resolves free-form addresses.
            var place = store.Places.FirstOrDefault(p => string.Equals(p.Name, q.Query["address"].ToString().Trim(), StringComparison.OrdinalIgnoreCase));
            var response = place == null
                ? new XElement("GeocodeResponse", new XElement("status", "ZERO_RESULTS"))
                : new XElement("GeocodeResponse", new XElement("status", "OK"),
                    new XElement("result", new XElement("formatted_address", place.Name), new XElement("geometry",
                        new XElement("location", new XElement("lat", place.Lat), new XElement("lng", place.Lng)))));
            return Results.Text(response.ToString(), "application/xml");
        });
        return app;
    }

    static object Profile(Customer c) => new { c.FirstName, c.LastName, c.DateOfBirth, c.Gender, c.Email, c.ZipCode, c.OtherOffers };

    static int? Int(HttpRequest q, string key) => int.TryParse(q.Query[key], out var value) ? value : null;

    static double Double(HttpRequest q, string key) => double.Parse(q.Query[key], CultureInfo.InvariantCulture);
}
