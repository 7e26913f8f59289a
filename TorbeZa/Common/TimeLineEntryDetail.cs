/*
 * Data object returned by DataLayer.GetTimeLineDetailData, holding the full detail behind one
 * timeline row: opt-in status, visit and point totals, coupon state and threshold progress.
 */
using System;

namespace TorbeZa.Common
{
    public class TimeLineEntryDetail
    {
        public DateTime TimeLineDate { get; set; }
        public int? MerchantID { get; set; }
        public int? MerchantGroupID { get; set; }
        public string MerchantName { get; set; }
        public string MerchantGroupName { get; set; }
        /// <summary>
        /// OptInStatus, DeliveryFlag and MessageOptInTypes are kept as raw integers; nothing here
        /// maps them to named values.
        /// </summary>
        public int OptInStatus { get; set; }
        public int? TotalVisitsStore { get; set; }
        public int? TotalVisitsGroup { get; set; }
        public int? TotalPoints { get; set; }
        public int? PointsEarned { get; set; }
        /// <summary>
        /// Not nullable here, unlike PointSystemTypeCode in TimeLineEntry, so a missing value
        /// deserializes as 0.
        /// </summary>
        public int PointSystemTypeCode { get; set; }
        public int? CampaignType { get; set; }
        public int? CouponType { get; set; }
        public string CouponCode { get; set; }
        public string CouponText { get; set; }
        public DateTime? CouponExpiration { get; set; }
        public bool CouponRedeemed { get; set; }
        public DateTime? CouponRedemptionDate { get; set; }
        public int DeliveryFlag { get; set; }
        public int MessageOptInTypes { get; set; }

        /// <summary>
        /// Nullable like the other optional counts; both are null when the server sends no
        /// threshold.
        /// </summary>
        public Nullable<int> VisitsNeededToHitThreshold { get; set; }
        public Nullable<int> ThresholdTarget { get; set; }
    }
}
