/*
 * Data object for a merchant returned by the location search in DataLayer.GetCampaignsByDistance,
 * carrying its campaigns, distance, optional coordinates and image URLs.
 */
using System.Collections.Generic;

namespace TorbeZa.Common
{
    public class CampaignFinder
    {
        public int MerchantID { get; set; }
        public string MerchantName { get; set; }
        public string ShortName { get; set; }
        public double Distance { get; set; }
        public List<Campaign> Campaigns { get; set; }
        public double? Lat { get; set; }
        public double? Lon { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string MerchantLogoUrl { get; set; }
        public string MerchantThumbnailUrl { get; set; }
        /// <summary>
        /// A single campaign held alongside the Campaigns list; the two are separate properties and
        /// nothing here keeps them in step.
        /// </summary>
        public Campaign Campaign { get; set; }
    }
}
