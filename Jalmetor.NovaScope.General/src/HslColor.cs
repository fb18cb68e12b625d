using System;
using System.Windows.Media;

namespace Jalmetor.NovaScope.General
{
    /// <summary>Defines a color structure that is aware of the Hue, Saturation and Luminosity of that color</summary>
    internal sealed class HslColor
    {
        /// <summary>
        /// Hue, saturation and luminosity all use a 0 to 255 scale, the same as the RGB channels.
        /// </summary>
        private const int RgbMax = 255;
        private const int HlsMax = 255;
        
        /// <summary>Initializes a new instance of the <see cref="HslColor"/> class</summary>
        /// <param name="hue">The Hue to use</param>
        /// <param name="saturation">The Saturation to use</param>
        /// <param name="luminosity">The Luminosity to use</param>
        public HslColor(int hue, int saturation, int luminosity)
        {
            this.Hue = hue;
            this.Saturation = saturation;
            this.Luminosity = luminosity;
        }

        /// <summary>Gets the hue</summary>
        public int Hue { get; }

        /// <summary>Gets the saturation</summary>
        public int Saturation { get; }

        /// <summary>Gets the luminosity</summary>
        public int Luminosity { get; }

        /// <summary>Lighten a color by lightening it with a percentage</summary>
        /// <param name="color">The color to lighten</param>
        /// <param name="percentage">The percentage the color should be lightened</param>
        /// <returns>The modified color</returns>
        public static Color Lighten(Color color, float percentage)
        {
            return FromColor(color).Lighten(percentage).ToColor();
        }

        /// <summary>Converts a color value to an HSL object</summary>
        /// <param name="color">The color value to convert</param>
        /// <returns>The converted color</returns>
        public static HslColor FromColor(Color color)
        {
            int h, l, s;
            int r = color.R;
            int g = color.G;
            int b = color.B;
            int v = Math.Max(Math.Max(r, g), b);
            int m = Math.Min(Math.Min(r, g), b);

            // Integer arithmetic; adding RgbMax before dividing by 2*RgbMax rounds to nearest.
            // Example: white gives l = 255, black gives l = 0.
            l = ((v + m) * HlsMax + RgbMax) / (RgbMax * 2);
            // Gray has no hue or saturation and also avoids the division by v - m below.
            if (v == m)
            {
                h = 0;
                s = 0;
            }
            else
            {
                if (l <= (HlsMax / 2))
                {
                    // Each "+ half divisor" term rounds the integer division instead of truncating
                    // it.
                    s = (((v - m) * HlsMax) + ((v + m) / 2)) / (v + m);
                }
                else
                {
                    s = (((v - m) * HlsMax) + ((RgbMax * 2 - v - m) / 2)) / (RgbMax * 2 - v - m);
                }

                int hr = (((v - r) * (HlsMax / 6)) + ((v - m) / 2)) / (v - m);
                int hg = (((v - g) * (HlsMax / 6)) + ((v - m) / 2)) / (v - m);
                int hb = (((v - b) * (HlsMax / 6)) + ((v - m) / 2)) / (v - m);
                if (r == v)
                {
                    h = hb - hg;
                }
                else if (g == v)
                {
                    h = (HlsMax / 3) + hr - hb;
                }
                else
                {
                    h = ((HlsMax * 2) / 3) + hg - hr;
                }

                if (h < 0)
                {
                    // Wraps the hue into 0..HlsMax.
                    h += HlsMax;
                }

                if (h > HlsMax)
                {
                    h -= HlsMax;
                }
            }

            return new HslColor(h, s, l);
        }

        /// <summary>Converts an HSL color to a Color object</summary>
        /// <returns>An HSL color converted to a color object</returns>
        public Color ToColor()
        {
            int r, g, b;

            if (this.Saturation == 0)
            {
                int brightness = this.Luminosity * RgbMax / HlsMax;
                r = brightness;
                g = brightness;
                b = brightness;
            }
            else
            {
                int m2, m1;
                // 127 is half of HlsMax and splits the two HSL lightness formulas.
                if (this.Luminosity <= 127)
                {
                    m2 = ((this.Luminosity * (RgbMax + this.Saturation)) + 127) / 255;
                }
                else
                {
                    m2 = this.Saturation + this.Luminosity - (((this.Saturation * this.Luminosity) + 127) / 255);
                }

                m1 = (2 * this.Luminosity) - m2;

                // Red and blue sit a third of the hue circle either side of green; HueToRGB wraps
                // the out-of-range hues.
                r = Math.Min(255, ((HueToRGB(m1, m2, this.Hue + ((HlsMax * 2) / 6)) * 255) + 127) / 255);
                g = Math.Min(255, ((HueToRGB(m1, m2, this.Hue) * 255) + 127) / 255);
                b = Math.Min(255, ((HueToRGB(m1, m2, this.Hue - ((HlsMax * 2) / 6)) * 255) + 127) / 255);
            }

            return Color.FromRgb((byte)r, (byte)g, (byte)b);
        }

        /// <summary>Lightens the color with a specific percentage</summary>
        /// <param name="percentage">The percentage to lighten the color with</param>
        /// <returns>The HSL object with a modified luminosity</returns>
        public HslColor Lighten(float percentage)
        {
            // Moves half of percentage times the way toward 255. Example: L 100 with 1.0 gives 100
            // + 77 = 177. Hue and saturation stay unchanged.
            byte modifiedLuminosity = (byte)Math.Min(255, (this.Luminosity + (int)((255 - this.Luminosity) * 0.5f * percentage)));
            return new HslColor(this.Hue, this.Saturation, modifiedLuminosity);
        }

        /// <summary>Converts a hue component to RGB</summary>
        /// <param name="n1">Value 1</param>
        /// <param name="n2">Value 2</param>
        /// <param name="hue">Hue color</param>
        /// <returns>The converted color</returns>
        private static int HueToRGB(int n1, int n2, int hue)
        {
            // Accepts a hue up to one full HlsMax outside 0 to 255.
            if (hue < 0)
            {
                hue += HlsMax;
            }

            if (hue > HlsMax)
            {
                hue -= HlsMax;
            }

            if (hue < (HlsMax / 6))
            {
                return n1 + (((n2 - n1) * hue + (HlsMax / 12)) / (HlsMax / 6));
            }

            if (hue < (HlsMax / 2))
            {
                return n2;
            }

            if (hue < ((HlsMax * 2) / 3))
            {
                return n1 + (((n2 - n1) * (((HlsMax * 2) / 3) - hue) + (HlsMax / 12)) / (HlsMax / 6));
            }

            return n1;
        }
    }
}
