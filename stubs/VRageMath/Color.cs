// Stand-in for the engine's VRageMath: RGBA byte colour, named colours, HSV and hex conversions.
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace VRageMath
{
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        public byte R;
        public byte G;
        public byte B;
        public byte A;

        public Color(int r, int g, int b) : this(r, g, b, 255) { }
        public Color(int r, int g, int b, int a) { R = ClampByte(r); G = ClampByte(g); B = ClampByte(b); A = ClampByte(a); }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public Color(float r, float g, float b, float a) : this(ToByte(r), ToByte(g), ToByte(b), ToByte(a)) { }
        public Color(Vector3 rgb) : this(rgb.X, rgb.Y, rgb.Z, 1f) { }
        public Color(Vector4 rgba) : this(rgba.X, rgba.Y, rgba.Z, rgba.W) { }
        public Color(Color rgb, float alpha) : this(rgb.R, rgb.G, rgb.B, ToByte(alpha)) { }
        public Color(uint packedValue) : this() { PackedValue = packedValue; }

        private static byte ClampByte(int v) => (byte)(v < 0 ? 0 : v > 255 ? 255 : v);
        private static int ToByte(float v) => (int)Math.Round(MathHelper.Clamp(v, 0f, 1f) * 255f);

        [XmlIgnore]
        public uint PackedValue
        {
            get => (uint)(R | G << 8 | B << 16 | A << 24);
            set { R = (byte)value; G = (byte)(value >> 8); B = (byte)(value >> 16); A = (byte)(value >> 24); }
        }


        public Vector3 ToVector3() => new Vector3(R / 255f, G / 255f, B / 255f);
        public Vector4 ToVector4() => new Vector4(R / 255f, G / 255f, B / 255f, A / 255f);
        public Color MultiplyAlpha(float a) => new Color(R, G, B, ToByte(a * A / 255f));

        public static Color Lerp(Color a, Color b, float t) => new Color(
            (int)Math.Round(a.R + (b.R - a.R) * t), (int)Math.Round(a.G + (b.G - a.G) * t),
            (int)Math.Round(a.B + (b.B - a.B) * t), (int)Math.Round(a.A + (b.A - a.A) * t));

        public static Color Multiply(Color c, float s) => c * s;

        public static Color operator *(Color c, float s) => new Color(ToScaled(c.R, s), ToScaled(c.G, s), ToScaled(c.B, s), ToScaled(c.A, s));
        public static Color operator *(float s, Color c) => c * s;
        public static Color operator *(Color a, Color b) => new Color(a.R * b.R / 255, a.G * b.G / 255, a.B * b.B / 255, a.A * b.A / 255);
        public static Color operator +(Color a, Color b) => new Color(a.R + b.R, a.G + b.G, a.B + b.B, a.A + b.A);
        public static Color operator -(Color a, Color b) => new Color(a.R - b.R, a.G - b.G, a.B - b.B, a.A - b.A);
        public static bool operator ==(Color a, Color b) => a.PackedValue == b.PackedValue;
        public static bool operator !=(Color a, Color b) => a.PackedValue != b.PackedValue;
        private static int ToScaled(byte v, float s) => (int)Math.Round(v * s);

        public static implicit operator Vector4(Color c) => c.ToVector4();
        public static implicit operator Vector3(Color c) => c.ToVector3();
        public static explicit operator Color(Vector3 v) => new Color(v);
        public static implicit operator Color(Vector4 v) => new Color(v);

        public bool Equals(Color other) => this == other;
        public override bool Equals(object obj) => obj is Color c && this == c;
        public override int GetHashCode() => (int)PackedValue;
        public string ToHex() => $"#{R:X2}{G:X2}{B:X2}{A:X2}";

        public override string ToString() => string.Format(CultureInfo.CurrentCulture, "{{R:{0} G:{1} B:{2} A:{3}}}", R, G, B, A);

        public static Color Transparent => new Color(0u);
        public static Color AliceBlue => new Color(240, 248, 255);
        public static Color AntiqueWhite => new Color(250, 235, 215);
        public static Color Black => new Color(0, 0, 0);
        public static Color Blue => new Color(0, 0, 255);
        public static Color Chocolate => new Color(210, 105, 30);
        public static Color Coral => new Color(255, 127, 80);
        public static Color Crimson => new Color(220, 20, 60);
        public static Color Cyan => new Color(0, 255, 255);
        public static Color DarkBlue => new Color(0, 0, 139);
        public static Color DarkGoldenrod => new Color(184, 134, 11);
        public static Color DarkGray => new Color(169, 169, 169);
        public static Color DarkGreen => new Color(0, 100, 0);
        public static Color DarkMagenta => new Color(139, 0, 139);
        public static Color DarkRed => new Color(139, 0, 0);
        public static Color DarkSalmon => new Color(233, 150, 122);
        public static Color DarkTurquoise => new Color(0, 206, 209);
        public static Color DarkViolet => new Color(148, 0, 211);
        public static Color DeepPink => new Color(255, 20, 147);
        public static Color DeepSkyBlue => new Color(0, 191, 255);
        public static Color DodgerBlue => new Color(30, 144, 255);
        public static Color ForestGreen => new Color(34, 139, 34);
        public static Color Gold => new Color(255, 215, 0);
        public static Color Gray => new Color(128, 128, 128);
        public static Color Green => new Color(0, 128, 0);
        public static Color IndianRed => new Color(205, 92, 92);
        public static Color LawnGreen => new Color(124, 252, 0);
        public static Color LightBlue => new Color(173, 216, 230);
        public static Color LightCoral => new Color(240, 128, 128);
        public static Color LightGreen => new Color(144, 238, 144);
        public static Color Lime => new Color(0, 255, 0);
        public static Color LimeGreen => new Color(50, 205, 50);
        public static Color MediumVioletRed => new Color(199, 21, 133);
        public static Color Orange => new Color(255, 165, 0);
        public static Color OrangeRed => new Color(255, 69, 0);
        public static Color PaleVioletRed => new Color(219, 112, 147);
        public static Color Pink => new Color(255, 192, 203);
        public static Color Purple => new Color(128, 0, 128);
        public static Color Red => new Color(255, 0, 0);
        public static Color RoyalBlue => new Color(65, 105, 225);
        public static Color SaddleBrown => new Color(139, 69, 19);
        public static Color Salmon => new Color(250, 128, 114);
        public static Color SkyBlue => new Color(135, 206, 235);
        public static Color SlateBlue => new Color(106, 90, 205);
        public static Color Violet => new Color(238, 130, 238);
        public static Color Wheat => new Color(245, 222, 179);
        public static Color White => new Color(255, 255, 255);
        public static Color Yellow => new Color(255, 255, 0);
    }

    public static class ColorExtensions
    {
        public static Vector3 ColorToHSV(this Color color)
        {
            float r = color.R / 255f, g = color.G / 255f, b = color.B / 255f;
            float max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b)), delta = max - min;
            float h = 0;
            if (delta > 0)
            {
                if (max == r) h = (g - b) / delta;
                else if (max == g) h = 2 + (b - r) / delta;
                else h = 4 + (r - g) / delta;
                h /= 6;
                if (h < 0) h += 1;
            }
            return new Vector3(h, max == 0 ? 0 : delta / max, max);
        }

        public static Vector3 ColorToHSVDX11(this Color color)
        {
            Vector3 hsv = color.ColorToHSV();
            return new Vector3(hsv.X, hsv.Y * 2 - 1, hsv.Z * 2 - 1);
        }

        public static Color HSVtoColor(this Vector3 hsv)
        {
            float h = (hsv.X % 1 + 1) % 1 * 6, s = MathHelper.Clamp(hsv.Y, 0, 1), v = MathHelper.Clamp(hsv.Z, 0, 1);
            int i = (int)Math.Floor(h) % 6;
            float f = h - (float)Math.Floor(h), p = v * (1 - s), q = v * (1 - f * s), t = v * (1 - (1 - f) * s);
            switch (i)
            {
                case 0: return new Color(v, t, p);
                case 1: return new Color(q, v, p);
                case 2: return new Color(p, v, t);
                case 3: return new Color(p, q, v);
                case 4: return new Color(t, p, v);
                default: return new Color(v, p, q);
            }
        }

        public static Color HexToColor(this string hex)
        {
            hex = hex.TrimStart('#');
            uint v = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            if (hex.Length <= 6)
                return new Color((int)(v >> 16 & 0xFF), (int)(v >> 8 & 0xFF), (int)(v & 0xFF));
            return new Color((int)(v >> 24 & 0xFF), (int)(v >> 16 & 0xFF), (int)(v >> 8 & 0xFF), (int)(v & 0xFF));
        }
    }
}
