// Stand-in for Mono.Android's Android.Graphics: colours, typefaces from the assets, bitmaps that know their size.
using System;
using System.Globalization;
using System.IO;
using Android.Content.Res;

namespace Android.Graphics
{
    /// <summary>
    /// ParseColor reads only hex; Android's parseColor also accepts colour names such as "red" and
    /// rejects anything but #RRGGBB and #AARRGGBB. Here a name throws FormatException, and "#abc"
    /// passes with alpha 0.
    /// </summary>
    public struct Color
    {
        private readonly int argb;

        public Color(int r, int g, int b, int a)
        {
            this.argb = (a << 24) | (r << 16) | (g << 8) | b;
        }

        public static Color Black { get { return new Color(0, 0, 0, 255); } }

        public static Color DarkGray { get { return new Color(0x44, 0x44, 0x44, 255); } }

        public static Color Blue { get { return new Color(0, 0, 255, 255); } }

        public static Color Transparent { get { return new Color(0, 0, 0, 0); } }

        public static Color Rgb(int red, int green, int blue)
        {
            return new Color(red, green, blue, 255);
        }

        public static Color ParseColor(string colorString)
        {
            var value = uint.Parse(colorString.TrimStart('#'), NumberStyles.HexNumber);
            if (colorString.Length == 7)
                value |= 0xff000000;
            return new Color((int)(value >> 16) & 0xff, (int)(value >> 8) & 0xff, (int)value & 0xff, (int)(value >> 24));
        }

        public int ToArgb()
        {
            return this.argb;
        }

        public static implicit operator int(Color color)
        {
            return color.argb;
        }

        public override string ToString()
        {
            return "#" + this.argb.ToString("x8");
        }
    }

    public class Typeface : Java.Lang.Object
    {
        private Typeface()
        {
        }

        public static Typeface CreateFromAsset(AssetManager mgr, string path)
        {
            using (mgr.Open(path))
                return new Typeface();
        }
    }

    public class Matrix : Java.Lang.Object
    {
        internal float ScaleX = 1, ScaleY = 1;

        public bool PostScale(float sx, float sy)
        {
            this.ScaleX *= sx;
            this.ScaleY *= sy;
            return true;
        }
    }

    public class Bitmap : Java.Lang.Object
    {
        public enum Config
        {
            Argb8888 = 5
        }

        private Bitmap(int width, int height)
        {
            this.Width = width;
            this.Height = height;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public Config GetConfig()
        {
            return Config.Argb8888;
        }

        public Bitmap Copy(Config config, bool isMutable)
        {
            // The copy keeps only the size. config and isMutable are ignored, and no pixels exist
            // in this stub.
            return new Bitmap(this.Width, this.Height);
        }

        public void Recycle()
        {
        }

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            // Only the size is derived, from width, height and the matrix scale. source, x, y and
            // filter are ignored, and Android's bounds checks against the source are absent.
            return new Bitmap((int)Math.Round(width * m.ScaleX), (int)Math.Round(height * m.ScaleY));
        }

        internal static Bitmap FromPng(Stream stream)
        {
            var header = new byte[24];
            if (stream.Read(header, 0, 24) < 24 || header[1] != 'P' || header[2] != 'N' || header[3] != 'G')
                return null;
            return new Bitmap(BigEndian(header, 16), BigEndian(header, 20));
        }

        private static int BigEndian(byte[] bytes, int offset)
        {
            return (bytes[offset] << 24) | (bytes[offset + 1] << 16) | (bytes[offset + 2] << 8) | bytes[offset + 3];
        }
    }

    public static class BitmapFactory
    {
        /// <summary>Reads a PNG's size from its header; null for what is not a PNG.</summary>
        public static Bitmap DecodeStream(Stream stream)
        {
            return Bitmap.FromPng(stream);
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        private Drawable()
        {
        }

        /// <summary>A drawable of a PNG; null for what is not one.</summary>
        public static Drawable CreateFromStream(Stream stream, string srcName)
        {
            return Bitmap.FromPng(stream) == null ? null : new Drawable();
        }
    }
}
