/*
 * "More" page with two links, badges and feedback. Both open in a BasicBrowseView built from a
 * Consts template filled with user details. On iOS the links are image buttons created in code and
 * placed in a grid. On other platforms they are XAML table cells whose commands call the same
 * handlers.
 */
using Xamarin.Forms;
using XLabs.Forms.Controls;
using ImageButton = XLabs.Forms.Controls.ImageButton;
using System;
using TorbeZa.Common;

namespace TorbeZa
{
	public partial class MoreView : ContentPage
	{
		ImageButton pinsButton;
		ImageButton feedbackButton;

		public MoreView()
		{
			InitializeComponent ();
		
			// DorveNia shows the grid only; iOS uses image buttons in the grid; other platforms
			// use the table cells.
			if (App.AppType == AppType.DorveNia)
			{
				// Only the table is hidden here. The grid keeps the visibility set in the XAML.
				tbl.IsVisible = false;
			}
			else if (Device.OS == TargetPlatform.iOS)
			{
				grid.IsVisible = true;
				tbl.IsVisible = false;

				pinsButton = new ImageButton ();
				// This branch only runs on iOS, so OnPlatform always picks the iOS image address
				// here.
				pinsButton.Source = new UriImageSource{ CachingEnabled = false, Uri = new Uri (Device.OnPlatform<string>(Consts.UriMoreImagePins, Consts.UriMoreImagePinsAndroid, Consts.UriMoreImagePinsAndroid)) };
				feedbackButton = new ImageButton ();
				feedbackButton.Source = new UriImageSource{ CachingEnabled = false, Uri = new Uri (Device.OnPlatform<string>(Consts.UriMoreImageFeedback, Consts.UriMoreImageFeedbackAndroid, Consts.UriMoreImageFeedbackAndroid)) };

				pinsButton.Clicked += HandleBadgesClicked;
				pinsButton.HeightRequest = 100;
				pinsButton.WidthRequest = 100;
				pinsButton.ImageWidthRequest = 100;
				pinsButton.ImageHeightRequest = 100;

				feedbackButton.Clicked += HandleFeedbackClicked;
				feedbackButton.HeightRequest = 100;
				feedbackButton.WidthRequest = 100;
				feedbackButton.ImageWidthRequest = 100;
				feedbackButton.ImageHeightRequest = 100;

				// Feedback goes in column 0 and pins in column 1 of the first row.
				pinsButton.SetValue (Grid.ColumnProperty, 1);
				pinsButton.SetValue (Grid.RowProperty, 0);
				feedbackButton.SetValue (Grid.ColumnProperty, 0);
				feedbackButton.SetValue (Grid.RowProperty, 0);

				grid.Children.Add (feedbackButton);
				grid.Children.Add (pinsButton);
			}
			else
			{
				grid.IsVisible = false;
				tbl.IsVisible = true;

				feedbackImg.ImageSource = new UriImageSource { CachingEnabled = true, Uri = new Uri(Consts.UriMoreImageFeedbackAndroid) };
				pinsImg.ImageSource = new UriImageSource { CachingEnabled = true, Uri = new Uri(Consts.UriMoreImagePinsAndroid) };

				// The handlers ignore their arguments, so passing the page and null is enough.
				pinsImg.Command = new Command(x => HandleBadgesClicked(this, null));
				feedbackImg.Command = new Command(y => HandleFeedbackClicked(this, null));
			}
		}

		private void HandleBadgesClicked(object sender, EventArgs e)
		{
			// Phone fills {0} and group id fills {1} of the pins template.
			var url = string.Format(Consts.UriMorePinsLink, App.Phone, App.GroupID);

			Navigation.PushAsync (new BasicBrowseView (url));
		}

		private void HandleFeedbackClicked(object sender, EventArgs e)
		{
			// The four values must stay in this order to match placeholders {0} to {3} in the
			// feedback template.
			var url = string.Format(Consts.UriMoreFeedbackLink, new object [4] { Device.OS.ToString(), App.Phone, App.GetVersion(), App.OSVersion()});

			Navigation.PushAsync (new BasicBrowseView (url));
		}
	}
}
