/*
 * Data object for one merchant returned by DataLayer.GetMerchantsByLocation, with a computed
 * one-line city, state and zip.
 */
namespace TorbeZa.Common
{
    public class MerchantListing
    {
        public int ID { get; set; }
        public string ShortName { get; set; }
        public string LongName { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Phone { get; set; }
        /// <summary>
        /// Unlike MerchantDetail, coordinates here are not nullable, so a missing value
        /// deserializes as 0.
        /// </summary>
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Distance { get; set; }
        /// <summary>
        /// Joins the parts as "City, ST 12345"; a null part contributes nothing but its separator
        /// stays.
        /// </summary>
        public string CityStateZip { get { return this.City + ", " + this.State + " " + this.Zip; } }
        public string LogoUrl { get; set; }
        public string ThumbnailUrl { get; set; }
    }
}
