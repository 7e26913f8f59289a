/*
 * Defines shared enums and the callback model used for server requests. RESTLayer issues GET
 * requests through one shared HttpClient. It turns each outcome into a CompletedArgs, which
 * carries either a result or the failure flags. GetDataAsync sits on top of GetXMLAsync: it copies
 * the flags across and deserialises the response body as JSON.
 */
using System;
using System.Net.Http;
using Xamarin.Forms.Maps;
using XLabs.Forms;
using System.Net.Http.Headers;
using Xamarin.Forms;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace TorbeZa.Common
{
	//type of transactions
	
	public enum CouponTypeCode { None = 1, Single = 2, SinglePerDay = 3, Multi = 4, Other = 5}
	/// <summary>
	/// The numeric values are set explicitly, so they stay stable if the enum members are
	/// reordered.
	/// </summary>
	public enum PointSystemTypeCode { Visits = 1, Points = 2}
	public enum CustomerStatusCode { Pending = 1, OptedIn = 2, OptedOut = 3, Unsupported = 4, Deactivated = 5}
	public enum MobileDevice { iPhone = 1, iPod = 2, iPad = 3 }
	/// <summary>
	/// LoadMore is 0 and the other members start at 1.
	/// </summary>
	public enum TimeLineType { LoadMore = 0, Visit = 1, Coupon = 2, Survey = 3}
	
	/// <summary>
	/// Takes the outcome of a request. Callbacks of this type are invoked on whatever thread the
	/// response arrives on.
	/// </summary>
	public delegate void Completed<T>(CompletedArgs<T> result);

	/// <summary>
	/// Outcome of a request: Result on success, else one of the failure flags or Error.
	/// </summary>
	public class CompletedArgs<T>
	{
		public T Result { get; set; }
		public Exception Error { get; set; }
		public bool Cancelled { get; set; }
		public bool LoginRequired { get; set; }
		public bool NotConnected { get; set; }
	}

	/// <summary>
	/// GET requests to the server; the callback is called once, on the thread where the response
	/// arrives, so callers marshal to the UI thread themselves.
	/// </summary>
	public static class RESTLayer
	{
		/// <summary>
		/// A single client shared by every request, so connections are reused across calls.
		/// </summary>
		private static readonly HttpClient client = new HttpClient();

		/// <summary>
		/// Runs the GET, copies every flag and the error, then deserialises the text into T. It
		/// only deserialises when there was no error and the text is non-null. A JsonException is
		/// stored in Error with Result left at its default. The callback is invoked exactly once,
		/// either way.
		/// </summary>
		public static void GetDataAsync<T>(Uri uri, Completed<T> callback)
		{
			GetXMLAsync(uri, (text) =>
			{
				var args = new CompletedArgs<T> { Error = text.Error, Cancelled = text.Cancelled,
					LoginRequired = text.LoginRequired, NotConnected = text.NotConnected };
				if (text.Error == null && text.Result != null)
				{
					try
					{
						args.Result = JsonConvert.DeserializeObject<T>(text.Result);
					}
					catch (JsonException e)
					{
						args.Error = e;
					}
				}
				callback(args);
			});
		}

		/// <summary>
		/// Any 2xx status yields the body text. A 401 sets LoginRequired without an Error. Any
		/// other status sets Error to, for example, "404 Not Found". Because the awaits use
		/// ConfigureAwait(false), the callback runs on a pool thread. Only the two caught exception
		/// types are turned into flags.
		/// </summary>
		public static async void GetXMLAsync(Uri uri, Completed<string> callback)
		{
			var args = new CompletedArgs<string>();
			try
			{
				using (var response = await client.GetAsync(uri).ConfigureAwait(false))
				{
					if (response.StatusCode == HttpStatusCode.Unauthorized)
						args.LoginRequired = true;
					else if (!response.IsSuccessStatusCode)
						args.Error = new HttpRequestException((int)response.StatusCode + " " + response.ReasonPhrase);
					else
						args.Result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				}
			}
			catch (TaskCanceledException)
			{
				// HttpClient raises this exception for cancellation and for its own timeout.
				args.Cancelled = true;
			}
			catch (HttpRequestException e)
			{
				// Transport failures set both NotConnected and Error, so checks on either flag
				// catch them.
				args.NotConnected = true;
				args.Error = e;
			}
			// Called after the response has been disposed; the body is already read into a string
			// by then.
			callback(args);
		}
	}
}
