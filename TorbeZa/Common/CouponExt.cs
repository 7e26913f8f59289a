/*
 * Data object for one coupon the customer holds; RefreshCouponList returns a list of these and
 * GroupedCoupons groups them.
 */
using System;

namespace TorbeZa.Common
{
    public class CouponExt
    {
        public int CampaignCustomerID { get; set; }
        public string MerchantName { get; set; }
        /// <summary>
        /// Both IDs are nullable, so a coupon may carry a merchant, a merchant group or neither.
        /// </summary>
        public int? MerchantID { get; set; }
        public int? MerchantGroupID { get; set; }
        public string CouponType { get; set; }
        public string CouponText { get; set; }
        public string CouponCode { get; set; }
        public DateTime? End { get; set; }
        public DateTime CreatedDate { get; set; }
        public bool IsNew { get; set; }
    }
}
