/*
 * Row model for the offer list on the merchant details page.
 */
using Xamarin.Forms;

namespace TorbeZa
{
	public class CampaignListItem
	{
		public CampaignListItem ()
		{
		}

		public int CampaignID {
			get;
			set;
		}

		public string Text {
			get;
			set;
		}
	}
}
