// Stand-in for Mono.Android's Java.* bindings that the app calls.
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public static class String
    {
        private static readonly Regex specifier = new Regex(@"%(?:(\d+)\$)?([-#+ 0,(]*)(\d+)?(?:\.(\d+))?([sdf%n])");

        /// <summary>Java's String.format for the specifiers the app uses: %s, %d, %f (with width, precision and n$ indexes), %%, %n.</summary>
        public static string Format(Java.Util.Locale locale, string format, params object[] args)
        {
            var culture = locale.Culture;
            int next = 0;
            return specifier.Replace(format, m =>
            {
                var conversion = m.Groups[5].Value;
                if (conversion == "%")
                    return "%";
                if (conversion == "n")
                    return "\n";
                // An index past the end of args throws IndexOutOfRangeException here, where Java
                // throws MissingFormatArgumentException.
                var arg = args[m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : next++];
                string text;
                // A null %s gives an empty string here, not Java's "null". %d accepts any
                // convertible value, such as a double, which Java rejects. Of the flags, only '-'
                // and '0' have any effect.
                if (conversion == "f")
                    text = Convert.ToDouble(arg, culture).ToString("F" + (m.Groups[4].Success ? m.Groups[4].Value : "6"), culture);
                else if (conversion == "d")
                    text = Convert.ToInt64(arg, culture).ToString(culture);
                else
                    text = Convert.ToString(arg, culture);
                if (m.Groups[3].Success)
                {
                    int width = int.Parse(m.Groups[3].Value);
                    text = m.Groups[2].Value.Contains("-") ? text.PadRight(width) : text.PadLeft(width, m.Groups[2].Value.Contains("0") ? '0' : ' ');
                }
                return text;
            });
        }
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        public static readonly Locale English = new Locale(CultureInfo.InvariantCulture);

        private Locale(CultureInfo culture)
        {
            this.Culture = culture;
        }

        internal static Locale Default
        {
            get { return new Locale(CultureInfo.CurrentCulture); }
        }

        internal CultureInfo Culture { get; private set; }
    }
}

namespace Java.IO
{
    public class IOException : Exception
    {
        public IOException(string message) : base(message)
        {
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
        string GetAttributeValue(string namespaceUri, string name);
    }

    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            Console.Error.WriteLine("D/" + tag + ": " + msg);
            return 0;
        }

        public static int Info(string tag, string msg)
        {
            Console.Error.WriteLine("I/" + tag + ": " + msg);
            return 0;
        }
    }
}

namespace Android.OS
{
    using System.Collections.Generic;

    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public void PutString(string key, string value)
        {
            this.values[key] = value;
        }

        public string GetString(string key)
        {
            string value;
            return this.values.TryGetValue(key, out value) ? value : null;
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string text;

        private Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return this.text;
        }
    }
}

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        /// <summary>The distance in metres between two points on the WGS84 sphere (haversine on the mean radius).</summary>
        public static void DistanceBetween(double startLatitude, double startLongitude, double endLatitude, double endLongitude, float[] results)
        {
            // Android computes this on the WGS84 ellipsoid and also writes bearings into
            // results[1] and results[2] when the array is long enough. This stub sets only
            // results[0].
            const double radius = 6371008.8;
            double lat1 = startLatitude * Math.PI / 180, lat2 = endLatitude * Math.PI / 180;
            double dLat = lat2 - lat1, dLng = (endLongitude - startLongitude) * Math.PI / 180;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            results[0] = (float)(2 * radius * Math.Asin(Math.Min(1, Math.Sqrt(a))));
        }
    }
}

namespace Android.Text
{
    public interface IEditable
    {
    }
}
