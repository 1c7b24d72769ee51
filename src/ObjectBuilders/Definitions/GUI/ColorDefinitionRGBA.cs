/*
 * A color stored as four bytes that can also be read or written as a hex string, and converted
 * implicitly to a VRageMath Color component by component.
 */
using System.Globalization;
using System.Xml.Serialization;
using VRageMath;

namespace ObjectBuilders.Definitions.GUI
{
  public struct ColorDefinitionRGBA
  {
    [XmlAttribute]
    public byte R;
    [XmlAttribute]
    public byte G;
    [XmlAttribute]
    public byte B;
    [XmlAttribute]
    public byte A;

    public ColorDefinitionRGBA(byte r, byte g, byte b, byte a)
    {
      R = r;
      G = g;
      B = b;
      A = a;
    }

    /// <summary>
    /// Starts from opaque black, so a string that the Hex setter rejects leaves R, G and B at 0 and
    /// A at 255.
    /// </summary>
    public ColorDefinitionRGBA(string hex)
      : this(0, 0, 0, byte.MaxValue)
    {
      Hex = hex;
    }

    [XmlAttribute]
    public string Hex
    {
      // Alpha is omitted when fully opaque: (26,43,60,255) gives "#1A2B3C", while (26,43,60,128)
      // gives "#1A2B3C80".
      get => A == byte.MaxValue ? $"#{R:X2}{G:X2}{B:X2}" : $"#{R:X2}{G:X2}{B:X2}{A:X2}";
      set
      {
        string digits = (value ?? string.Empty).Trim().TrimStart('#');
        // Null, surrounding whitespace and leading '#' characters are stripped. Anything other
        // than exactly 6 or 8 valid hex digits returns without changing any component.
        if ((digits.Length != 6 && digits.Length != 8) || !uint.TryParse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint packed))
          return;
        // Six digits get FF appended as alpha: "1A2B3C" becomes 0x1A2B3CFF and unpacks to R=0x1A,
        // G=0x2B, B=0x3C, A=0xFF.
        if (digits.Length == 6)
          packed = (packed << 8) | byte.MaxValue;
        R = (byte) (packed >> 24);
        G = (byte) (packed >> 16);
        B = (byte) (packed >> 8);
        A = (byte) packed;
      }
    }

    public static implicit operator Color(ColorDefinitionRGBA color) => new Color(color.R, color.G, color.B, color.A);
  }
}
