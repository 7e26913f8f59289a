/*
 * Geocodes an address to coordinates through the Google XML geocoding endpoint. The request goes
 * through RESTLayer.GetXMLAsync, and the completion callback receives a GeocoderResult wrapped in
 * CompletedArgs with the request's flags copied over.
 */
using System;
using System.Globalization;
using System.Net.Http;
using Xamarin.Forms;
using System.Linq;
using System.Xml.Linq;

namespace TorbeZa.Common
{
	public class Geocoder
	{
		public Geocoder ()
		{	
		}

		public static void LocateViaGoogle(string query, Completed<GeocoderResult> completed)
		{

			// The environment variable, if set, replaces the host. The path and query string stay
			// fixed.
			string googleApiBaseAddress = (Environment.GetEnvironmentVariable("TORBEZA_GEOCODER_URL") ?? "http://maps.googleapis.com") + "/maps/api/geocode/xml?sensor=false&address=";

			// The query is appended as given.
			string googleQueryUri = googleApiBaseAddress + query;

			RESTLayer.GetXMLAsync(new Uri(googleQueryUri), (result) => {

				GeocoderResult gResult = new GeocoderResult();
				// The request's flags are handed on; a failed request has no text to read and no result.
				CompletedArgs<GeocoderResult> args = new CompletedArgs<GeocoderResult> { Error = result.Error,
					Cancelled = result.Cancelled, LoginRequired = result.LoginRequired, NotConnected = result.NotConnected };
				// A null body means the request failed. The callback gets the copied flags and a
				// null Result.
				if (result.Result == null)
				{
					if (completed != null)
						completed.Invoke(args);
					return;
				}

	 			XDocument xmlGeoResult = XDocument.Parse(result.Result);

				var status = from item in xmlGeoResult.Descendants("GeocodeResponse").Elements("status")
							 select item;

				// Only the status "OK" leads to reading coordinates.
				if (status.SingleOrDefault().Value == "OK")
				{
					var geoResult = from item in xmlGeoResult.Descendants("GeocodeResponse").Descendants("result").Descendants("geometry").Descendants("location")
								 	select item;

					if (geoResult.Elements("lat") != null)
					{
						// InvariantCulture makes the parse expect '.' as the decimal separator
						// whatever the device locale. When several matches exist, the first
						// location wins.
						gResult.Latitude = double.Parse(geoResult.Elements("lat").FirstOrDefault().Value, CultureInfo.InvariantCulture);
						gResult.Longitude = double.Parse(geoResult.Elements("lng").FirstOrDefault().Value, CultureInfo.InvariantCulture);
					}
				}
				else
				{
					// For a non-OK status, Error is set but Result below still gets a
					// GeocoderResult at 0,0. Callers must check Error before using the
					// coordinates.
					args.Error = new Exception("Unable to find location specified.");
				}

				args.Result = gResult;
				
				// A null callback is allowed; the result is then dropped.
				if (completed != null)
					completed.Invoke(args);

			});
		}
	}
}
