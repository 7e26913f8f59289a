/*
 * Shows a paged activity timeline in a list: entries from the login result are wrapped as display
 * rows, and a trailing "load more" row is appended while FirstActivityDate is earlier than
 * startPoint. Refresh, pull-to-refresh and OnAppearing re-fetch from the start of tomorrow; the
 * load-more row fetches from startPoint and then shifts startPoint by Consts.TimeLinePeriod.
 * Tapping any other row fetches its details and pushes a coupon or visit page. Every data callback
 * is marshalled to the UI thread before it touches the list, alerts or navigation. UnevenRowsCell
 * builds each row and adjusts its layout by entry type when it is bound.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Xamarin.Forms;

using TorbeZa.Common;

namespace TorbeZa.Views
{
	public partial class TimeLineView : ContentPage
    {
        /// <summary>
        /// Compared with startPoint by CanLoadMoreData to decide whether the load-more row is
        /// shown; only the constructor sets it.
        /// </summary>
        public DateTime FirstActivityDate;
        /// <summary>
        /// Date sent to the server for the next load-more request; reset by a successful refresh
        /// and moved by one period after each successful load-more.
        /// </summary>
        private DateTime startPoint = DateTime.Now.AddDays(Consts.TimeLinePeriod);

        public TimeLineView (LoginInfoAndTimeline loginInfoAndTimeline)
		{
			// Must exist before AddToObservableCollection fills it and before it becomes the
			// list's ItemsSource.
			TimeLine = new ObservableCollection<TimeLineLVEntry>();

            TimeLineEntries = loginInfoAndTimeline.TimeLineEntries;
			// Builds lstView, activityIndicator and labelNoDataFound, so it has to run before
			// SetThemeColors and AddToObservableCollection, which use them.
			InitializeComponent ();
            SetThemeColors();
            AddToObservableCollection(TimeLineEntries);

			// Set before the CanLoadMoreData check below, which reads it.
			FirstActivityDate = loginInfoAndTimeline.FirstActivityDate;
            labelNoDataFound.Text = Consts.AlertMessageNoData;

            //Adding "Load More" to the bottom of the list.
            if (CanLoadMoreData ()) {
				// The parameterless constructor makes a LoadMore row; added after the entries so
				// it stays at the bottom.
				TimeLine.Add (new TimeLineLVEntry {});
			} 

			//Now populating listview
			lstView.HasUnevenRows = true;
			lstView.ItemTemplate = GetTemplate ();
			// Assigning ItemsSource inside a batch lets the list apply the initial rows as one
			// update.
			lstView.BatchBegin ();
			lstView.ItemsSource = TimeLine;
			lstView.BatchCommit ();
			lstView.RowHeight = 60;
            lstView.ItemSelected += listView_ItemSelected; 
            this.ToolbarItems.Add(new ToolbarItem("Refresh", Consts.IconRefresh, () => { RefreshData(); }, ToolbarItemOrder.Default, 0));
            lstView.IsPullToRefreshEnabled = true;
            // RefreshData only starts an asynchronous request, so the pull spinner is stopped at
            // once and activityIndicator shows progress until the callback ends.
            lstView.Refreshing += (object sender, EventArgs e) =>
            {
                RefreshData(true);
                lstView.IsRefreshing = false;
            };
		}

        public List<TimeLineEntry> TimeLineEntries { get; set; }
        public ObservableCollection<TimeLineLVEntry> TimeLine
        {
            get;
            private set;
        } 

        /// <summary>
        /// Used by the toolbar item and OnAppearing; it always shows the indicator.
        /// </summary>
        public void RefreshData()
        {
            RefreshData(true);
        }

        /// <summary>
        /// On a login failure the user is invalidated, on a connection error or null result an
        /// alert is shown, and an empty result shows labelNoDataFound; in all three cases the list
        /// stays empty because it is cleared before the request.
        /// </summary>
        public void RefreshData(bool showIndicator)
        {
            labelNoDataFound.IsVisible = false;
            if (showIndicator) SetIndicator(true);

			// Cleared before the request, so the old rows vanish while the new ones load.
			TimeLine.Clear();
            // Asks for data from midnight at the start of tomorrow, so entries dated any time
            // today fall before that point.
            DataLayer.GetTimeLineData(DateTime.Now.AddDays(1).Date, (args) =>
            {
                // The callback may arrive off the UI thread, so all list and alert work is
                // marshalled to it.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (args.LoginRequired)
                    {
                        App.InvalidateUser();
                    }
                    else if (args.Error != null || args.NotConnected || args.Result == null)
                    {
                        DisplayAlert(Consts.AlertHeaderError, Consts.AlertMessageErrorConnecting, Consts.AlertMessageButtonOK);
                    }
                    else {
                        TimeLineEntries = args.Result;

                        if (args.Result.Count == 0)
                        {
                            labelNoDataFound.IsVisible = true;
                        }
                        else
                        {
                            lstView.BatchBegin();
                            AddToObservableCollection(args.Result);
                            //adding "Load More" button at the end
                            if (CanLoadMoreData())
                            {
                                TimeLine.Add(new TimeLineLVEntry { });
                            }
                            lstView.BatchCommit();

                            // Paging restarts one period from now, so the next load-more asks for
                            // the same range as a fresh start.
                            startPoint = DateTime.Now.AddDays(Consts.TimeLinePeriod);
                        }
                    }
                    // Runs after every branch, so the indicator is cleared even after an error
                    // alert.
                    if (showIndicator) SetIndicator(false);        
                });
            });
        }


        void SetThemeColors()
        {
            activityIndicator.Color = App.ActivityIndicatorColor;
        }

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
            // The flag is reset before refreshing, so a refresh requested elsewhere runs only on
            // the next appearance.
            if (App.RefreshTimeLineOnLoad)
            {
                App.RefreshTimeLineOnLoad = false;
                RefreshData();
            } else if (TimeLineEntries.Count() == 0) {
				// With no entries, any leftover rows such as the load-more row are removed and the
				// empty label is shown instead.
				TimeLine.Clear ();
                labelNoDataFound.IsVisible = true;
            }
		}

		/// <summary>
		/// Every row, including the load-more row, uses UnevenRowsCell; the cell decides its layout
		/// from the bound entry.
		/// </summary>
		public DataTemplate GetTemplate ()
		{
			return new DataTemplate (() =>
			{
				return new UnevenRowsCell();
			});
		}

		/// <summary>
		/// Example: if FirstActivityDate is earlier than startPoint the result is true and a
		/// load-more row is added; equal or later dates give false.
		/// </summary>
		bool CanLoadMoreData ()
		{
			if (FirstActivityDate < startPoint) {
				return true;
			} else {
				return false;
			}
		}

		void listView_ItemSelected (object sender, SelectedItemChangedEventArgs e)
		{
			// Null when the selection is cleared at the next step, which raises this handler
			// again.
			var te = e.SelectedItem as TimeLineLVEntry;
			if (te == null) {
				return;
			}

			TimeLineEntry tle = te.tle;
			// Clearing the selection lets the same row be tapped again; the re-raised event stops
			// at the null check above.
			lstView.SelectedItem = null;

			if (te.TimeLineType == TimeLineType.LoadMore) {
				//Loading more data
                SetIndicator(true);
                // Fetches the range starting at startPoint; the list is disabled by SetIndicator
                // until the callback finishes.
                DataLayer.GetTimeLineData(startPoint.Date, (args) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (args.LoginRequired)
				        {
					        App.InvalidateUser();
				        }
				        else if (args.Error != null || args.NotConnected || args.Result == null)
				        {
					        DisplayAlert (Consts.AlertHeaderError, Consts.AlertMessageErrorConnecting, Consts.AlertMessageButtonOK);
				        } else {
							// Index of the load-more row, which is the last row. Example: 10
							// entries plus load-more gives 11 rows and skipRows 10; adding 5 rows
							// makes 16, and moving index 10 to 15 puts load-more last again.
							int skipRows = TimeLine.Count - 1;
							AddToObservableCollection (args.Result);
							// Advanced only on success, so a failed request can be retried with
							// the same date.
							startPoint = startPoint.AddDays (Consts.TimeLinePeriod);

							//Now moving new rows to the correct position (Load more moved to the end)
							TimeLine.Move (skipRows, TimeLine.Count - 1);
						}
                        SetIndicator(false);
                    });
                });
			} else {
				//Getting details about this timeline entry
				SetIndicator (true);
				// Both IDs come from the tapped entry and may be null, since they are nullable.
				DataLayer.GetTimeLineDetailData (te.CustomerVisitJournalID, te.CampaignCustomerID, (args) =>
				{
					// The callback may arrive off the UI thread, so alerts and navigation are
					// marshalled to it.
					Device.BeginInvokeOnMainThread(async () =>
					{
						if (args.LoginRequired)
						{
							App.InvalidateUser();
						}
						else if (args.Error != null || args.NotConnected || args.Result == null)
						{
							await DisplayAlert (Consts.AlertHeaderError, Consts.AlertMessageErrorConnecting, Consts.AlertMessageButtonOK);
						} else
						{
							SetIndicator (false);
							if (te.TimeLineType == TimeLineType.Coupon)
							{
								// The detail page gets both the timeline entry and the fetched
								// detail result.
								await Navigation.PushAsync (new CouponDetailsView (tle, args.Result));
							} else if (te.TimeLineType == TimeLineType.Visit)
							{
								await Navigation.PushAsync (new VisitDetailsView (tle, args.Result));
							}
						}
						SetIndicator (false);
					});
				});
			}
		}
        
		/// <summary>
		/// Wraps each entry in a display row and appends it in order; the batch nests inside the
		/// one RefreshData opens.
		/// </summary>
		void AddToObservableCollection (List<TimeLineEntry> tlEntries)
		{
			lstView.BatchBegin();
			foreach (TimeLineEntry te in tlEntries)
			{
				TimeLine.Add (new TimeLineLVEntry (te));
			}
			lstView.BatchCommit();
        }

        /// <summary>
        /// Disabling the list while busy stops a second tap from starting another request.
        /// </summary>
        void SetIndicator(Boolean isOn)
        {
			lstView.IsEnabled = !isOn;
            activityIndicator.IsRunning = isOn;
            activityIndicator.IsVisible = isOn;
        }
	}

	/// <summary>
	/// Display row bound by UnevenRowsCell; it either wraps a TimeLineEntry or, through the
	/// parameterless constructor, stands for the load-more row.
	/// </summary>
	public class TimeLineLVEntry
	{
		/// <summary>
		/// Null for the load-more row; detail pages receive it for coupon and visit rows.
		/// </summary>
		public TimeLineEntry tle;
        public TimeLineLVEntry ()
		{
			TimeLineType = TimeLineType.LoadMore;
			tle = null;
			MainText = Consts.TimeLineLoadMore;
            IsRedeemed = false;
		}

		/// <summary>
		/// Derives the display text, thumbnail and age label from the entry; for coupons it also
		/// writes the cleaned text back to tle.CouponText.
		/// </summary>
		public TimeLineLVEntry (TimeLineEntry tle)
		{
			this.tle = tle;
			TimeLineType = tle.TimeLineType;
			CustomerVisitJournalID = tle.CustomerVisitJournalID;
			CampaignCustomerID = tle.CampaignCustomerID;

			//Choose the best image
			String str = tle.MerchantGroupThumbnailUrl;
			// Thumbnail fallback: the group URL, then the merchant URL, then a generic one.
			// Example: empty group URL and set merchant URL gives the merchant URL.
			if (String.IsNullOrEmpty (str)) {
				str = tle.MerchantThumbnailUrl;
			}
			if (String.IsNullOrEmpty (str)) {
				str = Consts.UrlGenericThumbnail;
			}
			ImageUri = str;

			if (tle.TimeLineType == TimeLineType.Coupon) { //Coupon
				//Removing extra characters
				tle.CouponText = tle.CouponText.Replace ('\r', ' ').Replace ('\n', ' ');
                
				//Removing FSContent
				int i = tle.CouponText.IndexOf ('|');
				// Text after the first '|' is dropped, e.g. "Save 10%|extra" becomes "Save 10%"; a
				// '|' at index 0 is kept because i must be above zero.
				if (i > 0) {
					tle.CouponText = tle.CouponText.Substring (0, i);
				}
                CouponImageUrl = tle.CouponImageUrl;
                
				// A coupon with a merchant group is labelled with the group name, otherwise with
				// the merchant name.
				if (tle.MerchantGroupID != null) {
					MainText = tle.MerchantGroupName + ": " + tle.CouponText;
				} else {
					MainText = tle.MerchantName + ": " + tle.CouponText;
				}
                if (tle.CouponRedeemed)
                {
                    IsRedeemed = true;
                }
			} else if (tle.TimeLineType == TimeLineType.Visit) {
				MainText = "Visit @ " + tle.MerchantName;
				if (tle.PointsEarned != null) {
					// Points are appended only above 1, so a visit earning exactly 1 point shows
					// no points.
					if (tle.PointsEarned > 1) {
						MainText = MainText + ", Points Earned: " + tle.PointsEarned;
					}
				}
			} else {
				// Rows of any other type get no image.
				ImageUri = string.Empty;
			}

			//Time Ago
			TimeSpan ts = DateTime.Now.Subtract (tle.TimeLineDate);
			// Age buckets, for example 90 minutes gives "1h", 3.4 days gives "3d", 20 days gives
			// "2W", 100 days gives "3M", 400 days gives "1Y", 800 days gives "2Y".
			if (ts.TotalMinutes < 60) {
				// Uses the Minutes component; a TimeLineDate in the future makes ts negative and
				// also lands here with a negative count.
				TimeAgo = (ts.Minutes).ToString () + "m";
			} else if (ts.TotalHours < 24) {
				//hours
				TimeAgo = Math.Round ((double)ts.Hours, 0).ToString () + "h";
			} else if (ts.TotalDays < 7) {
				//days
				TimeAgo = Math.Round (ts.TotalDays, 0).ToString () + "d";
			} else if (ts.TotalDays >= 7 && ts.TotalDays <= 30) {
				//weeks
				TimeAgo = ((int)ts.TotalDays / 7).ToString () + "W";
			} else if (ts.TotalDays > 30 && ts.TotalDays < 365) {
				//months
				TimeAgo = ((int)ts.TotalDays / 30).ToString () + "M";
			} else if (ts.TotalDays < 365 * 2) {
				//12+ months
				TimeAgo = "1Y";
			} else {
				//+1 year
				TimeAgo = ((int)ts.TotalDays / 365).ToString () + "Y";
			}
		}

		public TimeLineType TimeLineType { get; set; }

		public int? CustomerVisitJournalID { get; set; }

		public int? CampaignCustomerID { get; set; }

		public String ImageUri{ get; set; }

		public String MainText{ get; set; }

		public String TimeAgo{ get; set; }

        public String CouponImageUrl { get; set; }

        public Boolean IsRedeemed { get; set; }
	}

    /// <summary>
    /// Builds a row with logo, text and age label above an optional coupon image with a redeemed
    /// overlay; the layout is tuned per entry type on binding.
    /// </summary>
    public class UnevenRowsCell : ViewCell
    {
        Image logoImg;
        StackLayout timeSL;
        Label mainText;
        StackLayout mainCell;
        RelativeLayout couponRelativeLayout;
        const int avgCharsInRow = 35;
        /// <summary>
        /// Base row height; the content request below adds extraLineHeight, giving 64, to fit two
        /// lines of text.
        /// </summary>
        const int defaultHeight = 44;
        const int extraLineHeight = 20;

        public UnevenRowsCell()
        {
            mainCell = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 0, Device.OnPlatform(0, 10, 0), 0),
                Spacing = 2,
                VerticalOptions = LayoutOptions.Center
            };

            var cell = new StackLayout()
            {
                HeightRequest = defaultHeight + extraLineHeight, //some extra room for getting two lines in
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 10,
            };

            logoImg = new Image()
            {
                WidthRequest = 44,
                HeightRequest = 44,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            logoImg.SetBinding(Image.SourceProperty, "ImageUri");

            mainText = new Label()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };
            // Fixed text widths on Android and iOS leave room for the age column; other platforms
            // size the label automatically.
            if (Device.OS == TargetPlatform.Android)
            {
                mainText.WidthRequest = 245;
            }
            else if (Device.OS == TargetPlatform.iOS)
            {
                mainText.WidthRequest = 220;
            }
            mainText.SetBinding(Label.TextProperty, "MainText");

            var timeIcon = new Image()
            {
                HeightRequest = 16,
                WidthRequest = 16,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Source = new FileImageSource
                {
                    File = Consts.IconClock,
                }
            };

            var timeAgoLabel = new Label
            {
                XAlign = TextAlignment.End,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Font = Font.SystemFontOfSize(NamedSize.Micro),
            };
            timeAgoLabel.SetBinding(Label.TextProperty, "TimeAgo");

            cell.Children.Add(logoImg);
            cell.Children.Add(mainText);
            timeSL = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 2,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = Device.OnPlatform(50, 40, 40)
            };
            timeSL.Children.Add(timeIcon);
            timeSL.Children.Add(timeAgoLabel);
            cell.Children.Add(timeSL);

            mainCell.Children.Add(cell);

            couponRelativeLayout = new RelativeLayout();
            

            var image = new Image()
            {
                HeightRequest = 120,
                WidthRequest= Device.OnPlatform(300, 300, 300),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Aspect = Aspect.AspectFit,
            };
            //using visibility converter to hide coupon when no image is available
            image.SetBinding(Image.IsVisibleProperty, new Binding("CouponImageUrl", BindingMode.OneWay, new CouponImageVisibilityConverter()));
            // The coupon image loads from CouponImageUrl, while the converter binding above
            // controls whether it is visible.
            image.SetBinding(Image.SourceProperty, new Binding("CouponImageUrl", BindingMode.OneWay));
            image.SetValue(RelativeLayout.XConstraintProperty, 0);
            image.SetValue(RelativeLayout.YConstraintProperty, 0);

            // Placed at the same origin as the coupon image and inserted after it, so when
            // IsRedeemed is true it draws over the coupon.
            var redeemedImage = new Image()
            {
                HeightRequest = 120,
                WidthRequest = Device.OnPlatform(300, 300, 300),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Aspect = Aspect.AspectFit,
                IsVisible=false,
                Source = Consts.UrlRedeemedImage
            };
            redeemedImage.SetBinding(Image.IsVisibleProperty, "IsRedeemed");
            redeemedImage.SetValue(RelativeLayout.XConstraintProperty, 0);
            redeemedImage.SetValue(RelativeLayout.YConstraintProperty, 0);

            couponRelativeLayout.Children.Insert(0, image);
            couponRelativeLayout.Children.Insert(1, redeemedImage);
            mainCell.Children.Add(couponRelativeLayout);
            View = mainCell;
        }

        /// <summary>
        /// Hides the coupon area first, then shows it only for coupons with an image URL or a
        /// redeemed flag; on iOS those rows get an explicit height of 186 when the text exceeds 90
        /// characters, otherwise 175.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A direct cast, so the binding context must be a TimeLineLVEntry; null returns early.
            var tleTemplated = (TimeLineLVEntry)BindingContext;
            if (tleTemplated == null)
                return;
            if (couponRelativeLayout != null)
            {
                couponRelativeLayout.IsVisible = false;
            }

            if (tleTemplated.TimeLineType == TimeLineType.Visit)
            {
            }
            else if (tleTemplated.TimeLineType == TimeLineType.Coupon)
            {
                if (!String.IsNullOrEmpty(tleTemplated.CouponImageUrl) || tleTemplated.IsRedeemed)
                {
                    couponRelativeLayout.IsVisible = true;
                    if (Device.OS == TargetPlatform.iOS)
                    {
                        if (tleTemplated.MainText.Length > 90)
                        {
                            Height = 186;
                        }
                        else
                        {
                            Height = 175;
                        }
                    }
                }
            }
            else if (tleTemplated.TimeLineType == TimeLineType.LoadMore)
            {
                // Load-more rows are 42 high, two less than the base height.
                Height = defaultHeight - 2;
                // Replaces the whole content with a single centred icon.
                mainCell.Children.Clear();

                var img = new Image();
                img.Source = Consts.IconMoreBlack;
                img.VerticalOptions = LayoutOptions.Center;
                img.HorizontalOptions = LayoutOptions.Center;
                img.WidthRequest = 40;
                img.HeightRequest = 40;

                mainCell.Children.Add(img);

                timeSL.IsVisible = false;
                logoImg.IsVisible = false;
                mainText.XAlign = TextAlignment.Center;
                mainText.VerticalOptions = LayoutOptions.Center;
                mainText.HorizontalOptions = LayoutOptions.FillAndExpand;
                mainText.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(ListView));


            }
            else
            { //don't know how it can be happening, but collapsing empty entries anyway
                // Rows of any other type collapse to 32.
                Height = defaultHeight - 12;
            }
        }

        /// <summary>
        /// Counts ASCII capitals and returns true when they make up more than 40% of the
        /// characters. Example: "ABCde" gives 3/5 = 0.6, true; "ABcde" gives exactly 0.4, false.
        /// </summary>
        bool HasLotsOfUppers(String x)
        {
            if (String.IsNullOrEmpty(x)) return false;
            int i = 0;
            foreach (char ch in x)
            {
                if (ch >= 'A' && ch <= 'Z') i++;
            }
            if ((float)i / x.Length > 0.4) { return true; }
            return false;
        }
    }
}
