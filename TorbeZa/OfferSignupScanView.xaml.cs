/*
 * Keyword signup page. Text entered in the search bar is sent with DataLayer.SendKeyword, and the
 * reply is shown on the UI thread. The page also shows a remote instruction image, with layout
 * adjusted per platform.
 */
using System;
using Xamarin.Forms;
using XLabs.Forms;
using TorbeZa.Common;

namespace TorbeZa
{
	public partial class OfferSignupScanView : ContentPage
	{
		public OfferSignupScanView()
		{
			InitializeComponent ();
			SetThemeColors();

			// Fires when the user presses search. The raw bar text is sent as the keyword.
			searchBar.SearchButtonPressed += (object o, EventArgs e) =>
			{
				var text = searchBar.Text;

				// The callback may arrive off the UI thread, so the reply is shown on it.
				DataLayer.SendKeyword(text, (result) => Device.BeginInvokeOnMainThread(() => {
					
					// Unlike the merchant page, a login failure here both shows an alert and
					// invalidates the user.
					if (result.LoginRequired)
					{
						DisplayAlert(Consts.AlertHeaderError, Consts.AlertMessageErrorCreds, Consts.AlertMessageButtonOK);
						App.InvalidateUser();
					}
					else if (result.Error != null || result.NotConnected)
					{
						DisplayAlert(Consts.AlertHeaderError, Consts.AlertMessageErrorConnecting, Consts.AlertMessageButtonOK);
					}
					else if (result.Result != null)
					{
						DisplayAlert(string.Empty, result.Result, "OK");
						// The bar is cleared only on success, so the user can correct and resend
						// after an error.
						searchBar.Text = string.Empty;
						App.RefreshTimeLineOnLoad = true;
					}
				}));
			};

			imgInstructions.Aspect = Aspect.AspectFill;
			imgInstructions.Source = new UriImageSource {
				CachingEnabled = false,
				Uri = new Uri(Consts.UrlImageCaptureInstructions)
			};
			// On Android these centred options are replaced with fill options just below.
			imgInstructions.VerticalOptions = LayoutOptions.CenterAndExpand;
			imgInstructions.HorizontalOptions = LayoutOptions.CenterAndExpand;

			if (Device.OS == TargetPlatform.Android)
			{
				imgStack.HorizontalOptions = LayoutOptions.FillAndExpand;
				imgStack.VerticalOptions = LayoutOptions.FillAndExpand;
				searchBar.BackgroundColor = Color.White;
				imgInstructions.HorizontalOptions = LayoutOptions.FillAndExpand;
				imgInstructions.VerticalOptions = LayoutOptions.FillAndExpand;
			}

			if (Device.OS == TargetPlatform.iOS)
			{
				// On iOS, tapping the image clears and unfocuses the search bar, which dismisses
				// the keyboard.
				var tapGestureRecognizer = new TapGestureRecognizer {
					Command = new Command (() => {
						searchBar.Text = string.Empty;
						searchBar.Unfocus();}),
				};
				imgInstructions.GestureRecognizers.Add (tapGestureRecognizer);
			}
		}

		private void SetThemeColors()
		{
			// The whole page takes the app's button colour.
			this.BackgroundColor = App.ButtonColor;
		}
	}
}
