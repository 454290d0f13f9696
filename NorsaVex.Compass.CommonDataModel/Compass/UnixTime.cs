using System;

namespace NorsaVex.Compass
{
	/// <summary>
	/// Helper functions to convert between DateTime an Unix times used to
	/// store QPS time stamps in the database
	/// </summary>
	public class UnixTime
	{
		/// <summary>
		/// default format string for dates
		/// </summary>
		public const string DayFormat="yyyy-MM-dd";
		/// <summary>
		/// default format string for times
		/// </summary>
		public const string HourFormat="HH:mm:ss";
		/// <summary>
		/// default shortened format string for times 
		/// </summary>
		public const string HourMinFormat="HH:mm";
		/// <summary>
		/// default normal format strings for times
		/// </summary>
		public const string NormalFormat="yyyy-MM-dd HH:mm:ss";
		/// <summary>
		/// default long format string for times
		/// </summary>
		public const string FullFormat="yyyy-MM-dd HH:mm:ss.ff";
		
		/// <summary>
		/// Unix times are given in seconds while
		/// TimeSpan uses 100 nanosecond ticks
		/// </summary>
		const long tickFactor = 10000000;
		
		/// <summary>
		/// The Kind is Unspecified, so no conversion between local time and UTC takes place.
		/// </summary>
		static readonly DateTime unixTimeZero = new DateTime(1970, 1, 1);

		/// <summary>
		/// UnixTime represents the number of seconds elapsed since 1970-01-01 
		/// </summary>
		/// <param name="time">Time in seconds since 1970-01-01</param>
		/// <returns>Converted time</returns>
		public static DateTime ToDateTime(double time)
		{
			// Seconds are scaled to 100 ns ticks and rounded to the nearest tick. For example, 1.5
			// s gives 15000000 ticks.
			TimeSpan sp = new TimeSpan(Convert.ToInt64(time*tickFactor));
			// The server time offset is added before building the date, so results are shifted by
			// the server's offset, not the machine's time zone.
			sp = sp.Add(GlobalSettings.ServerTimeOffset);
			return unixTimeZero.Add(sp);
		}
		
		/// <summary>
		/// Convert Datetime to seconds since 1970-01-01.
		/// </summary>
		/// <param name="time">Time to convert</param>
		/// <returns>Seconds since 1970-01-01</returns>
		public static double FromDateTime(DateTime time)
		{
			TimeSpan span = time.Subtract(unixTimeZero);
			// This subtracts the same offset that ToDateTime adds, so converting back and forth
			// returns the input up to tick rounding.
			span = span.Subtract(GlobalSettings.ServerTimeOffset);
			// Dividing the total milliseconds keeps fractions of a second. For example, 1500 ms
			// gives 1.5.
			return span.TotalMilliseconds/1000;
		}
		
		/// <summary>
		/// Convert time to a string using the given format
		/// </summary>
		/// <param name="dt">Time</param>
		/// <returns>Formatted time</returns>
		public static string Format2String(DateTime dt, string formatstring)
		{
			// The result depends on the current culture for separators and calendar.
			return dt.ToString(formatstring);
		}
		/// <summary>
		/// Convert time to a string using a standard format
		/// </summary>
		/// <param name="dt">Time</param>
		/// <returns>Formatted time</returns>
		public static string Format2String(DateTime dt)
		{
			return Format2String(dt,NormalFormat);
		}
		/// <summary>
		/// Convert unix time to a string (in local time)
		/// </summary>
		/// <param name="ticks">Time</param>
		/// <returns>Formatted time</returns>
		public static string Format2String(double ticks, string formatstring)
		{
			return Format2String(ToDateTime(ticks),formatstring);
		}
		/// <summary>
		/// Convert time to a string using a standard format (in local time)
		/// </summary>
		/// <param name="ticks">Time</param>
		/// <returns>Formatted time</returns>
		public static string Format2String(double ticks)
		{
			return Format2String(ToDateTime(ticks), NormalFormat);
		}
		
		/// <summary>
		/// Determine the shape of the two-line printout
		/// </summary>
		public enum KindOf2Line
		{
			/// <summary> The first line contains the daytime </summary>
			HourFirst,
			/// <summary> the first line contains the date </summary>
			DateFirst
		}
		/// <summary>
		/// Convert time to a two-liner with hour and date format.
		/// The default standard formats for hour and date
		/// printout are used
		/// </summary>
		/// <param name="dt">The time printout</param>
		/// <param name="firstLineKind">switch between date or hour first</param>
		/// <returns></returns>
		public static string Format2LineString(DateTime dt, KindOf2Line firstLineKind)
		{

			// The two parts are separated by "\n" only. For example, HourFirst gives
			// "13:05:00\n2020-01-31".
			if (firstLineKind==KindOf2Line.HourFirst)
			{
				return Format2String(dt,HourFormat) + "\n" +
					Format2String(dt,DayFormat);
			}
			else
			{
				return Format2String(dt,DayFormat) + "\n" +
					Format2String(dt,HourFormat);
			}
		}
		/// <summary>
		/// Convert time to a two-liner with hour format above date format.
		/// The default standard formats for hour and date
		/// printout are used
		/// </summary>
		/// <param name="dt"></param>
		/// <returns></returns>
		public static string Format2LineString(DateTime dt)
		{
			return Format2LineString(dt,KindOf2Line.HourFirst);
		}
		/// <summary>
		/// Convert unix time to a two-liner with hour and date format
		/// (in local time). The default standard formats for hour and date
		/// printout are used
		/// </summary>
		/// <param name="ticks">The time printout</param>
		/// <param name="firstLineKind">switch between date or hour first</param>
		/// <returns></returns>
		public static string Format2LineString(double ticks, KindOf2Line firstLineKind)
		{
			return Format2LineString(ToDateTime(ticks),firstLineKind);
		}
		/// <summary>
		/// Convert unix time to a two-liner with hour format above date format
		/// (in local time). The default standard formats for hour and date
		/// printout are used
		/// </summary>
		/// <param name="ticks"></param>
		/// <returns></returns>
		public static string Format2LineString(double ticks)
		{
			return Format2LineString(ToDateTime(ticks),KindOf2Line.HourFirst);
		}
	}
}
