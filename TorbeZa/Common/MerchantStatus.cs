/*
 * Data object for one merchant or merchant group entry returned by DataLayer.GetStoresAsync, with
 * opt status text and a visit count.
 */
namespace TorbeZa.Common
{
    public class MerchantStatus
    {
        public int? MerchantGroupID { get; set; }
        public int? MerchantID { get; set; }
        public string MerchantHref { get; set; }
        public string MerchantName { get; set; }
        public string Status { get; set; }
        public int Visits { get; set; }
    }
}
