/*
 * Shows one visit from a timeline. The constructor binds the header, totals and date cells to the
 * entry and its detail through converters. It then trims the table to suit the merchant's point
 * system and coupon. The opt-in switch is set from the detail before its handler is attached, and
 * each later toggle calls the group or merchant opt-in service. The paired data becomes the page's
 * binding context when the page appears.
 */
using Xamarin.Forms;
using TorbeZa.Common;
using System;

namespace TorbeZa.Views
{
	public partial class VisitDetailsView : ContentPage
	{
		private TimeLineEntry timeLineEntry;

		private TimeLineEntryDetail timeLineEntryDetail;

		public VisitDetailsView(TimeLineEntry tle, TimeLineEntryDetail tled)
		{
            InitializeComponent();

			this.timeLineEntry = tle;
			this.timeLineEntryDetail = tled;
            this.TimeLineInfo = new TimeLineInfo()
            {
                TimeLineDetail = tled,
                TimeLineEntry = tle,
            };

			if (Device.OS == TargetPlatform.Android)
			{
				this.BackgroundColor = Color.White;
			}
			//Merchant Name Info
			merchantNameLabel.BindingContext = tle;
			merchantNameLabel.SetBinding (Label.TextProperty, new Binding (".", converter: new MerchantOrGroupConverter ()));
			totalVisitsLabel.BindingContext = tled;
			totalVisitsLabel.SetBinding (TextCell.TextProperty, new Binding (".", converter: new LabelVisitsOrPointsConverter ()));
			totalVisitsLabel.SetBinding (TextCell.DetailProperty, new Binding (".", converter: new TotalVisitsOrPointsConverter ()));
			visitDateLabel.BindingContext = tle;
			visitDateLabel.Text = "Visit Date";
			// The cell's Text already reads Visit Date, so the converter gets an empty prefix;
			// VisitDetailPage passes "Visit Date: " to the same converter instead.
			visitDateLabel.SetBinding (TextCell.DetailProperty, new Binding ("TimeLineDate", converter: new DateConverterWPrefix (), converterParameter: string.Empty));
			// A points merchant shows points earned; any other type drops that row and may show
			// visits left instead.
			if (timeLineEntryDetail.PointSystemTypeCode == (int)PointSystemTypeCode.Points)
			{
				pointsEarnedLabel.Text = "Points Earned";
				pointsEarnedLabel.Detail = tled.PointsEarned.ToString();
			} else
			{
				//Remove Points Earned Info
				sectionInfo.Remove (pointsEarnedLabel);
				// The reward hint is written only when the remaining count is known and not
				// negative and a target exists. For a count of 3 it reads "Only 3 more visits
				// until your next reward."; otherwise the row keeps its existing detail.
				if (timeLineEntryDetail.VisitsNeededToHitThreshold.HasValue && timeLineEntryDetail.VisitsNeededToHitThreshold.Value >= 0 && timeLineEntryDetail.ThresholdTarget.HasValue) {
					thresholdLabel.Detail = "Only " + timeLineEntryDetail.VisitsNeededToHitThreshold.Value + " more visits until your next reward.";
				}
			}
			//Logo
			imgLogo.Source = new UriImageSource
			{
				CachingEnabled = true,
				Uri = new Uri(tle.MerchantLogoUrl == null ? Consts.UrlGenericLogo : tle.MerchantLogoUrl)
			};
			imgLogo.HeightRequest = 120;
			imgLogo.Aspect = Aspect.AspectFit;

			//Optin item
			swOptin.On = false;
			// Only the opted-in status turns the switch on; every other value leaves it off.
			if (tled.OptInStatus == (int)CustomerStatusCode.OptedIn) {
				swOptin.On = true;
			}
			// Subscribing after the initial On value is set means setting up the switch doesn't
			// trigger an opt-in or opt-out call.
			swOptin.OnChanged += SwitchOptInChanged;
			if (!string.IsNullOrEmpty (tled.CouponText)) {
				couponTextLabel.Text = tled.CouponText;
			} else {
				// With no coupon text, the whole coupon section leaves the table.
				tableRoot.Remove (rdmCouponSection);
			}
		}

        public TimeLineInfo TimeLineInfo { get; private set; }

		public void SwitchOptInChanged(object sender, EventArgs e)
		{
			var isOptedIn = swOptin.On;

			// A merchant group ID above zero sends the change to the group; otherwise the merchant
			// ID is used.
			if (this.timeLineEntry.MerchantGroupID.HasValue && this.timeLineEntry.MerchantGroupID.Value > 0) {
				//Opt in Group
				if (isOptedIn) {
					// The callbacks ignore their result, so the switch keeps the user's setting
					// whatever the service reports.
					DataLayer.OptInForMerchantGroup (this.timeLineEntry.MerchantGroupID.Value, s => {
						//Do nothing is fine.
					});
				} else {
					//Opt out Group
					DataLayer.OptOutForMerchantGroup (this.timeLineEntry.MerchantGroupID.Value, s => {
						//Do nothing is fine.
					});
				}

			} else {
				if (isOptedIn) {
					//Opt in
					DataLayer.OptInForMerchant (this.timeLineEntry.MerchantID.Value, s => {
						//Do nothing is fine.
					});
				} else {
					//Opt out
					DataLayer.OptOutForMerchant (this.timeLineEntry.MerchantID.Value, s => {
						//Do nothing is fine.
					});
				}

			}
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
            // This is set on every appearance to the object built in the constructor; controls
            // whose BindingContext was set explicitly keep their own.
            this.BindingContext = TimeLineInfo;
		}
	}

    /// <summary>
    /// A plain holder that pairs an entry with its detail so both can serve as one binding context.
    /// </summary>
    public class TimeLineInfo
    {
        public TimeLineEntry TimeLineEntry { get; set; }

        public TimeLineEntryDetail TimeLineDetail { get; set; }
    }
}
