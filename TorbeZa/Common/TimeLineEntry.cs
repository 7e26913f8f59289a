/*
 * Data object for one timeline row returned by DataLayer.GetTimeLineData and within
 * LoginInfoAndTimeline, covering both visits and coupons.
 */
using System;

namespace TorbeZa.Common
{
	public class TimeLineEntry
	{
		public DateTime TimeLineDate { get; set; }
		public int? MerchantID { get; set; }
        public string MerchantName { get; set; }
        public string MerchantThumbnailUrl { get; set; }
        public string MerchantLogoUrl { get; set; }
		public int? MerchantGroupID { get; set; }
        public string MerchantGroupName { get; set; }
        public string MerchantGroupThumbnailUrl { get; set; }
        public string MerchantGroupLogoUrl { get; set; }
		/// <summary>
		/// These two IDs are the keys DataLayer.GetTimeLineDetailData sends to fetch this row's
		/// TimeLineEntryDetail.
		/// </summary>
		public int? CustomerVisitJournalID { get; set; }
		public int? PointsEarned { get; set; }
		public int? PointSystemTypeCode { get; set; }
		public int? CampaignCustomerID { get; set; }
		public string CouponCode { get; set; }
		public string CouponText { get; set; }
		public int? CouponTypeCode { get; set; }
		public DateTime? CouponExpiration { get; set; }
		/// <summary>
		/// TimeLineType tells which kind of row this is; nullable fields that don't apply to that
		/// kind are expected to be null.
		/// </summary>
		public TimeLineType TimeLineType { get; set; }
        public bool CouponRedeemed { get; set; }
        public string CouponImageUrl { get; set; }
	}
}
