/*
 * Trims the three password entries, turning null into empty text, and when the new password is
 * shorter than four characters it shows an alert and stops.
 */
using System;

using Xamarin.Forms;

namespace TorbeZa
{
	public partial class ChangePasswordView : ContentPage
	{
		public ChangePasswordView()
		{

			InitializeComponent();

			changePWButton.Clicked += (object sender, EventArgs e) => {
				newPWEntry.Text = (newPWEntry.Text ?? string.Empty).Trim();
				oldPWEntry.Text = (oldPWEntry.Text ?? string.Empty).Trim();
				verifyPWEntry.Text = (verifyPWEntry.Text ?? string.Empty).Trim();

				if(newPWEntry.Text.Length < 4)
				{
					DisplayAlert("Too short", "Password must be at least 4 characters", "OK");
					return;
				}
					


			};

		}
	}
}
