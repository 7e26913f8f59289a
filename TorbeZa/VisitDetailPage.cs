/*
 * Builds a visit details page in code. The constructor stores the entry and detail, then GetLayout
 * stacks the merchant or group name, the prefixed visit date and the totals, followed by a coupon
 * block. GetLayout reads the stored fields, so they must be assigned before it runs.
 */
using Xamarin.Forms;
using TorbeZa.Common;

namespace TorbeZa
{
	public class VisitDetailPage : ContentPage
	{
		private TimeLineEntry timeLineEntry;

		private TimeLineEntryDetail timeLineDetail;

		public VisitDetailPage (TimeLineEntry tle, TimeLineEntryDetail tled)
		{
			this.timeLineEntry = tle;
			this.timeLineDetail = tled;

			StackLayout stack = GetLayout ();

			// Device.OnPlatform takes iOS, Android and Windows Phone values in that order, so only
			// iOS gets a 20-unit top inset.
			this.Padding = new Thickness(10, Device.OnPlatform(20,0,0), 10, 5);
			this.Content = stack;
		}

		public StackLayout GetLayout()
		{
			StackLayout stack = new StackLayout () { Orientation = StackOrientation.Vertical };

			StackLayout subStack;
			Label serverInfo;

			serverInfo = new Label 
			{ 
				BindingContext = timeLineEntry, 
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Font = Font.BoldSystemFontOfSize(16)
			};
			serverInfo.SetBinding (Label.TextProperty, new Binding (".", BindingMode.OneWay, new MerchantOrGroupConverter ()));
			stack.Children.Add (serverInfo);

			// One label variable is reused; each label is added to the stack before the variable
			// is replaced.
			serverInfo = new Label 
			{ 
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Font = Font.BoldSystemFontOfSize(14),
				BindingContext = timeLineEntry,
			}; 
			// The converter parameter supplies the "Visit Date: " prefix shown before the date.
			serverInfo.SetBinding (Label.TextProperty, new Binding ("TimeLineDate", BindingMode.OneWay, new DateConverterWPrefix (), "Visit Date: "));
			stack.Children.Add (serverInfo);

			serverInfo = new Label 
			{ 
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Font = Font.BoldSystemFontOfSize(14),
				BindingContext = timeLineDetail,
			};
			serverInfo.SetBinding (Label.TextProperty, new Binding (".", BindingMode.OneWay, new TotalVisitsOrPointsConverter()));
			stack.Children.Add (serverInfo);

			// The coupon block is always built but is hidden when the coupon text is empty.
			subStack = new StackLayout
			{
				Padding = new Thickness(20),
				Orientation = StackOrientation.Vertical,
				IsVisible = !string.IsNullOrEmpty(timeLineDetail.CouponText)
			};
			serverInfo = new Label 
			{ 
				HorizontalOptions = LayoutOptions.Start,
				Font = Font.BoldSystemFontOfSize(10),
				BindingContext = timeLineDetail,
				Text = "Coupon Redeemed:"
			};
			subStack.Children.Add (serverInfo);

			serverInfo = new Label 
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Font = Font.BoldSystemFontOfSize(10),
				BindingContext = timeLineDetail,
			};
			serverInfo.SetBinding (Label.TextProperty, "CouponText");
			// Wrapping the coupon label in a stack with 30-unit padding indents it under its
			// heading.
			subStack.Children.Add (new StackLayout { Padding = new Thickness(30), Children = { serverInfo } });

			stack.Children.Add (subStack);
			
			return stack;
		}
	}
}
