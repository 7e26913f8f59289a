/*
 * Named group of coupons as returned by DataLayer.GetCouponsAsync.
 */
using System.Collections.Generic;

namespace TorbeZa.Common
{
    public class GroupedCoupons
    {
        public string Group { get; set; }

        public List<CouponExt> Coupons { get; set; }

        /// <summary>
        /// True for any Group value other than the exact, case-sensitive "No Expiration", including
        /// null.
        /// </summary>
        public bool HasExpiration { get { return this.Group != "No Expiration"; } }
    }
}
