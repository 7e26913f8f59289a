using Xamarin.Forms;
using TorbeZa.Common;
using TorbeZa.Views;
using System;

namespace TorbeZa
{
	public class MainPage : TabbedPage
	{
		// ios hack to get these to close nav when the credentials are no longer valid
		public EventHandler MainNavigationNeedsToClose;
	
		public enum ActivePage { Timeline, Explore, Offers, Profile, More, Other };
		private TimeLineView TimeLinePage { get; set; }

		FindLocationsView findLocationsView;

		public ActivePage VisiblePage { get; set; }


		public MainPage(LoginInfoAndTimeline loginInfoAndTimeline)
		{
			this.Title = "PlumReward";

			App.StartGps();//ios user will see dialog

			//fixing android null activity
			findLocationsView = new FindLocationsView()
			{
				Title = "Explore",
				Icon = Consts.IconExplore
			};

			TimeLinePage = new TimeLineView(loginInfoAndTimeline)
			{
				Title = "Timeline",
				Icon = Consts.IconTimeline
			};
			this.Children.Add(TimeLinePage);
			this.Children.Add(findLocationsView);

			this.Children.Add(new OfferSignupScanView() { Title = "Capture", Icon = Consts.IconCapture });
			this.Children.Add(new ProfileView() { Title = "Profile", Icon = Consts.IconProfile });
			this.Children.Add(new MoreView() { Title = "More", Icon = Consts.IconMore });
			if (Device.OS == TargetPlatform.WinPhone)
			{
				this.BackgroundColor = Color.White;
			}

			//we don't need the sender, just a notifier
			MessagingCenter.Subscribe<RefreshMessage>(this, "Refresh", (sender) =>
				{
					//only refresh if timeline is the visible page, otherwise set a flag so timeline
					//only reloads if/when the user visits that page
					if (this.CurrentPage is TimeLineView)
					{ 
						(this.CurrentPage as TimeLineView).RefreshData();
					}
					else
					{
						App.RefreshTimeLineOnLoad = true;
					}
				});
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		protected override void OnCurrentPageChanged()
		{
			base.OnCurrentPageChanged();
			if (this.CurrentPage.GetType() == typeof(TimeLineView))
				VisiblePage = ActivePage.Timeline;
			else
				VisiblePage = ActivePage.Other;
		}

		public void CallToCloseNav()
		{
			if (MainNavigationNeedsToClose != null)
				MainNavigationNeedsToClose(null,new System.EventArgs());

		}


	}
}
