/*
 * Signs the user in with a phone number and password, taken either from a saved "log" entry at
 * startup or from the entry fields. Both paths call DataLayer.Login with SignInCompleted as the
 * callback. On success that callback saves the credentials, copies them to App and pushes MainPage
 * inside a modal NavigationPage. The phone and pw fields are shared by the code that starts a
 * login and the callback that saves them. OnAppearing restores the login form when
 * App.CredsInvalidated is set, and MainPage's close event pops the modal back to this page.
 */
using System;

using Xamarin.Forms;
using TorbeZa.Common;
using System.Text.RegularExpressions;
using TorbeZa.Views;

namespace TorbeZa
{
	public partial class LoginView : ContentPage
	{	
		public LoginView ()
		{
			// Device.OnPlatform takes iOS, Android and Windows Phone values in that order, so only
			// iOS gets a top inset of 25.
			Padding = new Thickness(10, Device.OnPlatform(25,0,0), 10, 5);
			InitializeComponent();

			if (Device.OS == TargetPlatform.WinPhone)
			{
				this.BackgroundColor = Color.White;
			}

			//because this page is the first screen
			App.CredsInvalidated = false;

			SetThemeColors();

			lblVersion.Text = "v" + App.GetVersion();
			userEntry.Keyboard = Keyboard.Telephone;
			userEntry.TextChanged += HandleTextChanged;
			userEntry.Completed += HandlePhoneCompleted;

			pwEntry.Completed += HandlePWCompleted;
			btnLogin.Clicked += HandlePWCompleted;
			btnForgotPW.Clicked += HandlePWClicked;
			btnNewUser.Clicked += HandlePWClicked;

			var savedLogin = string.Empty;
			var saveAndLoad = DependencyService.Get<ISaveAndLoad>();
			try
			{
				// A missing or unreadable saved login leaves savedLogin empty, so the form stays
				// visible for manual entry.
				savedLogin = saveAndLoad.LoadText("log");
			}
			catch
			{  
			}
			try
			{
				App.SetDeviceToken(saveAndLoad.LoadText("dtok"));
			}
			catch (Exception e)
			{
				// Any failure to load the stored token falls back to an empty token.
				App.SetDeviceToken(string.Empty);
			}

			// Saved credentials use the form phone + "|-|" + pw written by SignInCompleted;
			// "5551234567|-|abcd" splits into "5551234567" and "abcd", and the form stays hidden
			// while the automatic login runs.
			if (!string.IsNullOrEmpty(savedLogin))
			{
				loginStack.IsVisible = false;
				var separator = new string[] { "|-|" };
				phone = savedLogin.Split(separator, StringSplitOptions.None)[0];
				pw = savedLogin.Split(separator, StringSplitOptions.None)[1];
				userEntry.Text = phone;
				pwEntry.Text = pw;

				activityIndicator.IsRunning = true;

				// The automatic path uses the token held by App, while the manual path asks
				// IDevicePushNotification for one.
				DataLayer.Login(phone, pw, App.DeviceToken(), App.PlatformID, App.GroupID, SignInCompleted);
			}
		}

		private void HandlePhoneCompleted(object sender, EventArgs e)
		{
			pwEntry.Focus();
		}

		string phone;
		string pw;
		/// <summary>
		/// Handles both the password entry's Completed event and the login button.
		/// </summary>
		private void HandlePWCompleted(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(userEntry.Text) || string.IsNullOrEmpty(pwEntry.Text))
			{
				DisplayAlert(Consts.AlertHeaderError, Consts.AlertMissingLoginInfoMessage, 
					Consts.AlertMessageButtonOK);
				return;
			}
			// get the raw phone & pw
			phone = Regex.Replace(userEntry.Text, @"\D", string.Empty);
			pw = pwEntry.Text.Trim();
            
			// begin activity
			activityIndicator.IsRunning = true;

			// disable for now
			btnForgotPW.IsEnabled = 
			btnNewUser.IsEnabled = 
			btnLogin.IsEnabled = false;


			var dps = DependencyService.Get<IDevicePushNotification>();
			var deviceToken = dps.GetDeviceToken();
			DataLayer.Login(phone, pw, deviceToken ,App.PlatformID,App.GroupID,SignInCompleted);
		}

		/// <summary>
		/// The forgot-password and new-user buttons both open ForgotPasswordView, which registers
		/// the number.
		/// </summary>
		private void HandlePWClicked(object sender, EventArgs e)
		{
			Navigation.PushModalAsync(new ForgotPasswordView());
		}

		private void HandleTextChanged(object sender, TextChangedEventArgs e)
		{
			// stop changes from firing multiple times
			userEntry.BatchBegin();

			// keyboard overwrites our pos so we track it
			var origText = e.NewTextValue;

			// remove all chars that are not a number
			var digits = Regex.Replace(origText, @"\D", string.Empty);

			// simple formatting
			userEntry.Text = FormatPhone(digits);

			userEntry.BatchCommit();
		}

		/// <summary>
		/// Uses the same masking as the forgot-password page; App.Phone holds raw digits, so
		/// callers pass it through here before display.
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

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// did a request fail because of incomplete login info?  If so...
			if (App.CredsInvalidated)
			{
				loginStack.IsVisible = true;
				// The raw digits assigned here fire HandleTextChanged, which formats them.
				userEntry.Text = App.Phone;
				pwEntry.Text = string.Empty;
				// Resetting the flag means the password is only cleared once per invalidation.
				App.CredsInvalidated = false;
			}
			else
			{
				// we're already set up for login, but a phone # is possibly saved
				if (loginStack.IsVisible && !string.IsNullOrEmpty(App.Phone))
				{
					userEntry.Text = FormatPhone(App.Phone);
				}
			}
		}

		private void SetThemeColors()
		{
			activityIndicator.Color = App.ActivityIndicatorColor;
			btnLogin.BackgroundColor = App.ButtonColor;
			btnForgotPW.BackgroundColor = App.ButtonColor;
			btnNewUser.BackgroundColor = App.ButtonColor;
		}

		/// <summary>
		/// Called by DataLayer.Login; all UI work moves to the main thread. Cases are tested in
		/// order: no connection, then error, cancel or login-required, then a non-null Result. A
		/// result matching none of them only stops the indicator and re-enables the buttons.
		/// </summary>
		private void SignInCompleted(CompletedArgs<LoginInfoAndTimeline> result)
		{
				Device.BeginInvokeOnMainThread(async ()=>
				{
					activityIndicator.IsRunning = false;
					btnForgotPW.IsEnabled =
						btnNewUser.IsEnabled =
						btnLogin.IsEnabled = true;

					// if this failed because of a connection error, alert
					// and ignore other error checks
					if (result.NotConnected)
					{
						await DisplayAlert("Login Failed", "Unable to establish a connection to our server. Please check your wifi/cellular setting and try again.", "OK");
						loginStack.IsVisible = true;

					}
					// if it's any error, reset the whole login process
					// also note LoginRequired != logged in
					else if (result.Error != null || result.Cancelled || result.LoginRequired)
					{
						loginStack.IsVisible = true;
						await DisplayAlert("Login Failed", "Unable to sign in. Please ensure your phone and password are correct.", "OK");

					}
					else if (result.Result != null)
					{
						// all is kosher, load up the timeline
						ISaveAndLoad saveAndLoad = DependencyService.Get<ISaveAndLoad>();
						// Written in the "|-|" form the constructor splits, so the next launch
						// signs in automatically.
						saveAndLoad.SaveText("log", phone + "|-|" + pw);
						var loginInfoAndTimeline = result.Result;

						var modalNav = new NavigationPage(new MainPage(loginInfoAndTimeline))
						{
							BarBackgroundColor = App.NavBarColor,
							BarTextColor = Color.White
						};

						App.Phone = phone;
						App.PW = pw;

						// The CurrentPage of a fresh NavigationPage is its root, the MainPage
						// built just above.
						App.MainNavigation = (MainPage)modalNav.CurrentPage;

						// app returned to login page and needs to re-sign in
						App.MainNavigation.MainNavigationNeedsToClose += async (sender, e) =>
						{
							// Runs when MainPage.CallToCloseNav fires the event: it pops the
							// modal, alerts, and leaves the formatted phone with an empty password
							// for re-entry.
							await Navigation.PopModalAsync();
							await DisplayAlert(Consts.AlertHeaderError, Consts.AlertMessageErrorCreds, Consts.AlertMessageButtonOK);
							userEntry.Text = FormatPhone(App.Phone);
							pwEntry.Text = string.Empty;
						};

						await Navigation.PushModalAsync(modalNav);
					}
				});

		}

	}
}
