/*
 * Latitude and longitude returned by Geocoder.LocateViaGoogle; zero when not found.
 */
namespace TorbeZa.Common
{
	public class GeocoderResult
	{
		public GeocoderResult ()
		{
			
		}
		
		public double Latitude {
			get;
			set;
		}
		
		public double Longitude {
			get;
			set;
		}
	}
}
