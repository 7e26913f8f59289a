/*
 * Merchant details page. It shows the merchant's logo, name, address and phone, and lists the
 * offers the user does not already have. Tapping the phone number dials it, and tapping the
 * address opens directions in the platform maps app. Selecting an offer calls DataLayer.AddCoupon
 * and shows the reply on the UI thread. It also sets App.RefreshTimeLineOnLoad so the timeline
 * reloads.
 */
using System;
using System.Collections.ObjectModel;
using TorbeZa.Common;
using XLabs.Forms;
using XLabs.Platform;
using XLabs.Platform.Services.Geolocation;
using Xamarin.Forms;

namespace TorbeZa
{
	public partial class MerchantDetailsView : ContentPage
	{
		private CampaignFinder campFinder;
		private double lat;
		private double lon;

		/// <summary>
		/// Bound to the list view only when it holds at least one item.
		/// </summary>
		ObservableCollection<CampaignListItem> campaigns = new ObservableCollection<CampaignListItem>();

		public MerchantDetailsView (CampaignFinder campaignFinder, double latitude, double longitude)
		{
			lat = latitude;
			lon = longitude;
			campFinder = campaignFinder;
			InitializeComponent ();
			SetThemeColors();

			// The generic logo stands in when the merchant has no logo address.
			imgLogo.Source = new UriImageSource{ CachingEnabled = true, Uri = new Uri(campFinder.MerchantLogoUrl ?? Consts.UrlGenericLogo)};
			imgLogo.HeightRequest = 120;
			imgLogo.Aspect = Aspect.AspectFit;
			merchantNameLabel.Text = campFinder.ShortName;
			addressLabel.Text = campFinder.Address;
			phoneLabel.Text = campFinder.Phone; 
			
			// Writes the fallback back into the shared finder object, so later readers of
			// MerchantLogoUrl see the generic logo.
			if (campFinder.MerchantLogoUrl == null)
				campFinder.MerchantLogoUrl = Consts.UrlGenericLogo;

			// Offers the user already holds are skipped. For example, three campaigns with one
			// held gives two rows.
			foreach (Campaign camp in campaignFinder.Campaigns)
			{
				if (!camp.AlreadyHave)
					campaigns.Add (new CampaignListItem () { CampaignID = camp.ID, Text = camp.Text });
			}

			// With no offers, the list is hidden and ItemSelected is never hooked up.
			if (campaigns.Count == 0)
			{
				availbleOffersLabel.Text = "No available offers";
				campaignsListView.IsVisible = false;
			}
			else
			{
				campaignsListView.ItemsSource = campaigns;
				campaignsListView.ItemSelected += HandleItemSelected;
			}

			this.phoneLabel.TextColor = Color.Blue;

			// The dialled number is whatever text the label shows.
			var tapGestureRecognizer = new TapGestureRecognizer {
				Command = new Command(() => Device.OpenUri (new Uri("tel:" + phoneLabel.Text)))
			};
			this.phoneLabel.GestureRecognizers.Add (tapGestureRecognizer);

			this.addressLabel.TextColor = Color.Blue;

			// Android opens a Google Maps driving-directions URL. iOS builds an Apple Maps URI
			// from a Position. On iOS, Lat and Lon are read with .Value, so both must have values.
			// Other platforms do nothing.
			var tapGestureRecognizer2 = new TapGestureRecognizer {
				Command = new Command((z) => {

					if (Device.OS == TargetPlatform.Android)
					{
						string map = "http://maps.google.com/maps?daddr=" + campFinder.Lat + "," + campFinder.Lon + "&mode=driving";
						Device.OpenUri(new Uri(map));
					}
					else if (Device.OS == TargetPlatform.iOS)
					{
						var position = new Position() { Latitude = campFinder.Lat.Value, Longitude = campFinder.Lon.Value, };

						var appleMapsUri = position.ToAppleMaps();
						Device.OpenUri(appleMapsUri);
					}

				}),
			};
			this.addressLabel.GestureRecognizers.Add (tapGestureRecognizer2);
		}

		private void SetThemeColors()
		{
			activityIndicator.Color = App.ActivityIndicatorColor;

			if (Device.OS == TargetPlatform.Android)
			{
				this.BackgroundColor = Color.White;
			}
		}

		/// <summary>
		/// Clearing the selection at the end of this method raises ItemSelected again with a null
		/// item. The null check turns that second call into a no-op.
		/// </summary>
		private void HandleItemSelected (object sender, SelectedItemChangedEventArgs e)
		{
			var item = e.SelectedItem as CampaignListItem;
			if (item == null)
				return;
			
			//display spinner

			SetActivityIndicator(true);

			// The callback may arrive off the UI thread, so the reply is shown on it.
			DataLayer.AddCoupon(item.CampaignID, (s) => Device.BeginInvokeOnMainThread(() => {

				//hide spinner

				SetActivityIndicator(false);

				// A login failure only invalidates the user, without showing an alert.
				if (s.LoginRequired)
				{
					App.InvalidateUser();
				}
				else if (s.LoginRequired || s.Error != null || s.NotConnected)
				{
					DisplayAlert(Consts.AlertHeaderError, Consts.AlertMessageErrorConnecting, Consts.AlertMessageButtonOK);	
				}
				else
				{
					// On success, the server's reply text is the alert body. The timeline is
					// flagged so it reloads the new coupon.
					DisplayAlert(string.Empty, s.Result, "OK");

					App.RefreshTimeLineOnLoad = true;
				}
			}));
			
			// This runs straight away, before the AddCoupon reply comes back.
			campaignsListView.SelectedItem = null; // de-select the row
		}

		private void SetActivityIndicator(bool isOn)
		{
			activityIndicator.IsRunning = isOn;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}
	}
}
