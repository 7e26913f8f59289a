/*
 * Page that shows a single web address in a full-size WebView. MoreView opens its pin and feedback
 * links in this page.
 */
using Xamarin.Forms;

namespace TorbeZa
{
	public partial class BasicBrowseView : ContentPage
	{
		WebView webView1;
		string Url;

		public BasicBrowseView (string uri)
		{
			InitializeComponent ();

			// Source is assigned the address string directly, so the page starts loading it when
			// it is built.
			webView1 = new WebView
			{
				Source = uri,
				IsEnabled = true,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			// The view is added from code, into a stack declared in the page's XAML.
			mainStack.Children.Add (webView1);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}
	}
}
