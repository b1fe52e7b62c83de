/*
 * Formatting and day-boundary helpers for DateTime values; the formatting uses the current
 * culture's patterns.
 */
using System;
using System.Globalization;

namespace ValneTra.Tools
{
  public static class DateTimeTool
  {
    public static string GetGeneralDateTimePattern(DateTime dateTime)
    {
      var dateTimeFormat = CultureInfo.CurrentCulture.DateTimeFormat;
      // "g" is the general pattern: short date followed by short time.
      return dateTime.ToString("g", dateTimeFormat);
    }

    public static string GetShortDatePattern(DateTime dateTime)
    {
      var dateTimeFormat = CultureInfo.CurrentCulture.DateTimeFormat;
      return dateTime.ToString(dateTimeFormat.ShortDatePattern, dateTimeFormat);
    }

    public static string GetShortTimePattern(DateTime dateTime)
    {
      var dateTimeFormat = CultureInfo.CurrentCulture.DateTimeFormat;
      return dateTime.ToString(dateTimeFormat.ShortTimePattern, dateTimeFormat);
    }
    
    public static DateTime GetStartOfDay(DateTime dateTime)
    {
      // Keeps the input's Kind so that Local or Utc values stay comparable with their source.
      return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 0, 0, 0, 0, dateTime.Kind);
    }
    
    public static DateTime GetEndOfDay(DateTime dateTime)
    {
      // The last millisecond of the day, 23:59:59.999, so paired with GetStartOfDay it spans a
      // whole calendar day.
      return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 23, 59, 59, 999, dateTime.Kind);
    }
  }
}
