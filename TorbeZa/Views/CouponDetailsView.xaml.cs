/*
 * Fills a coupon's detail page from a timeline entry and its detail: the heading takes the
 * merchant's or group's name through MerchantOrGroupConverter, the logo falls back to the generic
 * logo address, and the code and expiration fill their rows. The redemption row is removed unless
 * the coupon is redeemed and has a redemption date.
 */
using Xamarin.Forms;
using TorbeZa.Common;
using System;

namespace TorbeZa.Views
{
	public partial class CouponDetailsView : ContentPage
	{
		public CouponDetailsView(TimeLineEntry tle, TimeLineEntryDetail tled)
		{
			InitializeComponent();

			if (Device.OS == TargetPlatform.Android)
			{
				this.BackgroundColor = Color.White;
			}
			//Merchant Name Info
			merchantNameLabel.BindingContext = tle;
			merchantNameLabel.SetBinding(Label.TextProperty, new Binding(".", converter: new MerchantOrGroupConverter()));
			//Logo
			imgLogo.Source = new UriImageSource
			{
				CachingEnabled = true,
				Uri = new Uri(tle.MerchantLogoUrl == null ? Consts.UrlGenericLogo : tle.MerchantLogoUrl)
			};
			imgLogo.HeightRequest = 120;
			imgLogo.Aspect = Aspect.AspectFit;

			couponTextLabel.Text = tle.CouponText;
			couponCodeLabel.Detail = tled.CouponCode;
			expirationLabel.Detail = tled.CouponExpiration.HasValue ? tled.CouponExpiration.Value.ToString("d") : "No Expiration";
			if (tled.CouponRedeemed && tled.CouponRedemptionDate.HasValue)
			{
				redeemedLabel.Detail = tled.CouponRedemptionDate.Value.ToString("d");
			}
			else
			{
				// Removing the cell drops the row from the section, rather than showing it with an
				// empty date.
				sectionInfo.Remove(redeemedLabel);
			}
		}
	}
}
