using System;
using System.Net.Http;
using Xamarin.Forms.Maps;
using XLabs.Forms;
using System.Net.Http.Headers;
using Xamarin.Forms;

namespace TorbeZa.Common
{
	//type of transactions
	
	public enum CouponTypeCode { None = 1, Single = 2, SinglePerDay = 3, Multi = 4, Other = 5}
	/// <summary>
	/// Numbering starts at 1, as in the other codes here.
	/// </summary>
	public enum PointSystemTypeCode { Visits = 1, Points = 2}
	public enum CustomerStatusCode { Pending = 1, OptedIn = 2, OptedOut = 3, Unsupported = 4, Deactivated = 5}
	public enum MobileDevice { iPhone = 1, iPod = 2, iPad = 3 }
	public enum TimeLineType { LoadMore = 0, Visit = 1, Coupon = 2, Survey = 3}
	
	/// <summary>
	/// Callback for asynchronous results; the args carry the result and any error.
	/// </summary>
	public delegate void Completed<T>(CompletedArgs<T> result);
}
