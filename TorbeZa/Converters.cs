using System;
using System.Globalization;
using TorbeZa.Common;
using Xamarin.Forms;

namespace TorbeZa
{
	/// <summary>
	/// Timeline entry to the name it is shown under: its merchant group's when it has one.
	/// </summary>
	public class MerchantOrGroupConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var tle = value as TimeLineEntry;
			if (tle == null)
				return string.Empty;
			return tle.MerchantGroupID != null ? tle.MerchantGroupName : tle.MerchantName;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// Date to text, after the prefix given as the parameter.
	/// </summary>
	public class DateConverterWPrefix : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (!(value is DateTime))
				return parameter as string;
			return (parameter as string) + ((DateTime)value).ToString("d", culture);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// Detail to the caption of its total: points for a points merchant, else visits.
	/// </summary>
	public class LabelVisitsOrPointsConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var tled = value as TimeLineEntryDetail;
			return tled != null && tled.PointSystemTypeCode == (int)PointSystemTypeCode.Points ? "Total Points" : "Total Visits";
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// Detail to the total its caption names: points, the group's visits when the merchant is in a
	/// group, else the store's visits.
	/// </summary>
	public class TotalVisitsOrPointsConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var tled = value as TimeLineEntryDetail;
			if (tled == null)
				return string.Empty;
			if (tled.PointSystemTypeCode == (int)PointSystemTypeCode.Points)
				return tled.TotalPoints.ToString();
			return (tled.MerchantGroupID != null ? tled.TotalVisitsGroup : tled.TotalVisitsStore).ToString();
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// Coupon image address to visibility: shown only when there is one.
	/// </summary>
	public class CouponImageVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return !string.IsNullOrEmpty(value as string);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
