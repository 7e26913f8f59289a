/*
 * Collects a phone number, reformats it as the user types, and on Send strips it back to digits,
 * requires at least ten, and passes them to DataLayer.Register. The callback's UI work is
 * marshalled with Device.BeginInvokeOnMainThread. A failure shows an alert. A success shows an
 * alert, stores the digits in App.Phone and pops this modal.
 */
using System;
using Xamarin.Forms;
using System.Text.RegularExpressions;
using TorbeZa.Common;


namespace TorbeZa
{
	public partial class ForgotPasswordView : ContentPage
	{

		public ForgotPasswordView()
		{
			InitializeComponent();

			if (Device.OS == TargetPlatform.WinPhone)
			{
				this.BackgroundColor = Color.White;
			}
			SetThemeColors();

			btnCancel.Clicked += async (sender, e) => await Navigation.PopModalAsync ();

			userEntry.Keyboard = Keyboard.Telephone;
			userEntry.TextChanged += HandleTextChanged;
			btnSend.Clicked += HandleButton;
		}

		private void SetThemeColors()
		{
			btnSend.BackgroundColor = App.ButtonColor;
			btnCancel.BackgroundColor = App.ButtonColor;
		}

		private void HandleButton(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(userEntry.Text))
			{
				DisplayAlert(Consts.AlertHeaderInvalidPhone, Consts.AlertMessageErrorInvalidPhone, 
					Consts.AlertMessageButtonOK);
				return;
			}

			// The entry holds formatted text, so non-digits are stripped again here;
			// "(555)123-4567" becomes "5551234567", ten digits, which passes the length check.
			var phoneNumber = Regex.Replace(userEntry.Text, @"\D", string.Empty);
			if (phoneNumber.Length < 10)
			{
				DisplayAlert(Consts.AlertHeaderInvalidPhone, Consts.AlertMessageErrorInvalidPhone, 
					Consts.AlertMessageButtonOK);
				return;
			}

			DataLayer.Register(phoneNumber, x =>
				{
					// error returns zero rows so same as invalid phone
					if (x.Cancelled || x.Error != null || x.LoginRequired || x.NotConnected)
					{
						Device.BeginInvokeOnMainThread(() => DisplayAlert(Consts.AlertHeaderError, Consts.AlertMessageErrorInvalidPhone2, 
							Consts.AlertMessageButtonOK));
						return;
					}

					Device.BeginInvokeOnMainThread(async () =>
						{
							await DisplayAlert(Consts.AlertHeaderPasswordSent, Consts.AlertMessagePasswordSent, 
								Consts.AlertMessageButtonOK);

							// the login page has been updated with the phone number
							// and now waiting
							App.Phone = phoneNumber;
							// App.Phone is set before the pop so the page underneath can fill its
							// phone field in its own OnAppearing.
							await Navigation.PopModalAsync();

						});
				});
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			userEntry.Focus();
		}

		/// <summary>
		/// Assigning Text raises TextChanged again, but the second pass formats the same digits
		/// into the same string, so the cycle ends there.
		/// </summary>
		private void HandleTextChanged(object sender, TextChangedEventArgs e)
		{
			// keyboard overwrites our pos so we track it
			var origText = e.NewTextValue;

			// remove all chars that are not a number
			var digits = Regex.Replace(origText, @"\D", string.Empty);

			// simple formatting
			userEntry.Text = FormatPhone(digits);
		}

		/// <summary>
		/// Digits past the tenth are dropped: "55512345678" gives "(555)123-4567", "5551" gives
		/// "(555)1" and "55" gives "(55".
		/// </summary>
		private string FormatPhone(string phone)
		{
			if (phone == null)
				return string.Empty;
			if (phone.Length >= 10)
				return "(" + phone.Substring(0, 3) + ")" + phone.Substring(3, 3) + "-" + phone.Substring(6, 4);
			if (phone.Length > 6)
				return "(" + phone.Substring(0, 3) + ")" + phone.Substring(3, 3) + "-" + phone.Substring(6);
			if (phone.Length >= 4)
				return "(" + phone.Substring(0, 3) + ")" + phone.Substring(3);
			if (phone.Length >= 1)
				return "(" + phone.Substring(0);

			return string.Empty;
		}
	}
}
