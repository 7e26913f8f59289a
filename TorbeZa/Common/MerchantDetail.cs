/*
 * Data object for one merchant returned by DataLayer.GetMerchantDetail, also nested in
 * MerchantGroupDetail.Merchants.
 */
using System.Collections.Generic;

namespace TorbeZa.Common
{
    public class MerchantDetail
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Phone { get; set; }
        public List<Campaign> Campaigns { get; set; }
        /// <summary>
        /// Coordinates are nullable, so a merchant may come without a location.
        /// </summary>
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        /// <summary>
        /// Status is kept as a raw integer; nothing here maps it to named values.
        /// </summary>
        public int MerchantCustomerStatus { get; set; }
        public int Visits { get; set; }
    }
}
