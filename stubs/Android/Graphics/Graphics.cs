// Stand-in for the Android platform: Android.Graphics (colours, fonts and bitmaps as stored values; nothing is drawn).
using System;
using System.Drawing;
using System.Globalization;
using Android.Content.Res;

namespace Android.Graphics
{
    public struct Color : IEquatable<Color>
    {
        readonly int argb;

        public Color(int argb) { this.argb = argb; }
        public int ToArgb() => argb;
        public byte A => (byte)(argb >> 24);

        public static Color ParseColor(string colorString)
        {
            // Surrounding white space is trimmed first, while Android's parseColor does not trim,
            // so a padded string is rejected there.
            string s = colorString.Trim();
            if (s.StartsWith("#") && (s.Length == 7 || s.Length == 9))
            {
                uint v = uint.Parse(s.Substring(1), NumberStyles.HexNumber);
                return new Color((int)(s.Length == 7 ? v | 0xFF000000 : v));
            }
            int rgb = s.ToLowerInvariant() switch
            {
                "black" => 0, "white" => 0xFFFFFF, "red" => 0xFF0000, "green" or "lime" => 0x00FF00, "blue" => 0x0000FF,
                "yellow" => 0xFFFF00, "cyan" or "aqua" => 0x00FFFF, "magenta" or "fuchsia" => 0xFF00FF, "gray" or "grey" => 0x888888,
                "lightgray" or "lightgrey" => 0xCCCCCC, "darkgray" or "darkgrey" => 0x444444, "maroon" => 0x800000, "navy" => 0x000080,
                "olive" => 0x808000, "purple" => 0x800080, "silver" => 0xC0C0C0, "teal" => 0x008080,
                _ => throw new ArgumentException("Unknown color: " + colorString)
            };
            return new Color(rgb | unchecked((int)0xFF000000));
        }

        static Color K(KnownColor c) => new Color(System.Drawing.Color.FromKnownColor(c).ToArgb());
        public static Color Transparent => new Color(0);
        public static Color Black => K(KnownColor.Black);
        public static Color White => K(KnownColor.White);
        public static Color Red => K(KnownColor.Red);
        public static Color OrangeRed => K(KnownColor.OrangeRed);
        public static Color Green => K(KnownColor.Green);
        public static Color DarkGreen => K(KnownColor.DarkGreen);
        public static Color LimeGreen => K(KnownColor.LimeGreen);
        public static Color LightGray => K(KnownColor.LightGray);
        public static Color Wheat => K(KnownColor.Wheat);

        public bool Equals(Color other) => argb == other.argb;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => argb;
        public static bool operator ==(Color a, Color b) => a.argb == b.argb;
        public static bool operator !=(Color a, Color b) => a.argb != b.argb;
        public override string ToString() => "#" + argb.ToString("X8");
    }

    [Flags]
    public enum PaintFlags { AntiAlias = 1, UnderlineText = 8, StrikeThruText = 16, FakeBoldText = 32 }

    public class Typeface : Java.Lang.Object
    {
        Typeface(string source) { Source = source; }
        public string Source { get; }
        /// <summary>
        /// The path is only stored and no asset is opened, so a missing font raises nothing here,
        /// while Android throws.
        /// </summary>
        public static Typeface CreateFromAsset(AssetManager mgr, string path) => new Typeface(path);
    }

    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int resourceId) { ResourceId = resourceId; }
        public int ResourceId { get; }
    }

    public class BitmapFactory : Java.Lang.Object
    {
        /// <summary>
        /// Nothing is decoded: any id gives a Bitmap holding it, while Android returns null for a
        /// resource it cannot decode.
        /// </summary>
        public static Bitmap DecodeResource(Resources res, int id) => new Bitmap(id);
    }
}

namespace Android.Graphics.Drawables
{
    internal class DrawablePlaceholder { }
}
