/*
 * Builds small colour sets from colour theory by picking slots on a fixed twelve-slot colour
 * wheel, in either an RGB or an RYB layout, and also complements a single colour's hue.
 * GetRandomBaseColours picks a random base slot and then adds further slots at fixed offsets: six
 * slots is the opposite side of the wheel, four gives thirds and three gives quarters. The random
 * generator is static, so every call continues one shared sequence unless a nonzero seed resets
 * it.
 */
using VRage.Library.Utils;
using VRageMath;

namespace Medieval.Utils
{
    public static class MyColorWheel
    {
        /// <summary>
        /// Shared by all calls; with seed 0 it keeps its current state, so repeated calls give
        /// different picks.
        /// </summary>
        static MyRandom m_randomGenerator = new MyRandom();

        public enum ColorScheme
        {
            RGB = 0,
            RYB = 1
        }

        /// <summary>
        /// Twelve slots, one every 30 degrees of hue; the stride constants below assume this
        /// length.
        /// </summary>
        private static Color[] m_colourWheelRGB = new Color[]
        {
            new Color(0xff, 0x00, 0x00), new Color(0xff, 0x7f, 0x00), new Color(0xff, 0xff, 0x00),
            new Color(0x7f, 0xff, 0x00), new Color(0x00, 0xff, 0x00), new Color(0x00, 0xff, 0x7f),
            new Color(0x00, 0xff, 0xff), new Color(0x00, 0x7f, 0xff), new Color(0x00, 0x00, 0xff),
            new Color(0x7f, 0x00, 0xff), new Color(0xff, 0x00, 0xff), new Color(0xff, 0x00, 0x7f)
        };

        /// <summary>
        /// Holds the same number of slots as the RGB wheel, so the same strides and modulo apply.
        /// </summary>
        private static Color[] m_colourWheelRYB = new Color[]
        {
            new Color(0xff, 0x00, 0x00), new Color(0xbf, 0x00, 0xff), new Color(0x99, 0x00, 0xcc),
            new Color(0x5e, 0x00, 0xff), new Color(0x00, 0x00, 0xff), new Color(0x00, 0xff, 0x40),
            new Color(0x00, 0xff, 0x00), new Color(0x80, 0xff, 0x00), new Color(0xff, 0xff, 0x00),
            new Color(0xff, 0xbf, 0x00), new Color(0xff, 0x80, 0x00), new Color(0xff, 0x33, 0x00)
        };

        /// <summary>
        /// Six of twelve slots is half the wheel, i.e. the opposite colour.
        /// </summary>
        const int m_complementaryStride = 6;
        /// <summary>
        /// Four slots is a third of the wheel, 120 degrees apart.
        /// </summary>
        const int m_triadStride = 4;
        /// <summary>
        /// Three slots is a quarter of the wheel, 90 degrees apart.
        /// </summary>
        const int m_tetradStride = 3;

        public enum ColorSet
        {
            Single, Complementary, SplitComplementary, Triad, Tetrad, DoubleComplements
        }

        /// <summary>
        /// Get complementary color for hue.
        /// </summary>
        /// <param name="color">Input color.</param>
        public static Color GetComplementaryColor(this Color color)
        {
            var hsv = color.ColorToHSV();
            // Example: a hue of 0.8 becomes (0.8 + 0.5) % 1.0 = 0.3.
            hsv.X = (hsv.X + 0.5f) % 1.0f;  //  Complement in hue
            return ColorExtensions.HSVtoColor(hsv);
        }

        /// <summary>
        /// Get 12 colours base on colour theory and colour schemes. 
        /// </summary>
        /// <param name="colorSet">Select from single, complementry, split-complementary, triad, tetrad, double-complementary.</param>
        /// <param name="seed">Create new seed for random colour. Default is same seed.</param>
        /// <param name="colorScheme"> Select RGB or RYB color scheme. Default is RGB.</param>
        public static Color[] GetRandomBaseColours(ColorSet colorSet, int seed = 0, ColorScheme colorScheme = ColorScheme.RGB)
        {
            // Zero is the "keep current sequence" value, so a seed of 0 can never be used to reset
            // the generator.
            if (seed != 0)
                m_randomGenerator.SetSeed(seed);

            Color[] colourWheel = m_colourWheelRGB;
            if (colorScheme == ColorScheme.RYB)
            {
                colourWheel = m_colourWheelRYB;
            }

            Color[] colourSet = null;
            // Next(12) yields a slot from 0 to 11.
            int baseIndex = m_randomGenerator.Next(colourWheel.Length);
            switch (colorSet)
            {
                case ColorSet.Single:
                {
                    colourSet = new Color[1];
                    colourSet[0] = colourWheel[baseIndex];
                    break;
                }
                case ColorSet.Complementary:
                {
                    colourSet = new Color[2];
                    colourSet[0] = colourWheel[baseIndex];
                    // Example: base 9 gives (9 + 6) % 12 = 3.
                    colourSet[1] = colourWheel[(baseIndex + m_complementaryStride) % colourWheel.Length];
                    break;
                }
                case ColorSet.SplitComplementary:
                {
                    colourSet = new Color[3];
                    colourSet[0] = colourWheel[baseIndex];
                    // Takes the two neighbours of the complement: base 2 gives slots 7 and 9.
                    colourSet[1] = colourWheel[(baseIndex + m_complementaryStride - 1) % colourWheel.Length];
                    colourSet[2] = colourWheel[(baseIndex + m_complementaryStride + 1) % colourWheel.Length];
                    break;
                }
                case ColorSet.Triad:
                {
                    colourSet = new Color[3];
                    colourSet[0] = colourWheel[baseIndex];
                    colourSet[1] = colourWheel[(baseIndex + m_triadStride) % colourWheel.Length];
                    // Example: base 10 gives (10 + 4) % 12 = 2 and (10 + 8) % 12 = 6.
                    colourSet[2] = colourWheel[(baseIndex + m_triadStride * 2) % colourWheel.Length];
                    break;
                }
                case ColorSet.Tetrad:
                {
                    colourSet = new Color[4];
                    colourSet[0] = colourWheel[baseIndex];
                    colourSet[1] = colourWheel[(baseIndex + m_tetradStride) % colourWheel.Length];
                    colourSet[2] = colourWheel[(baseIndex + m_tetradStride * 2) % colourWheel.Length];
                    // Example: base 5 gives slots 8, 11 and (5 + 9) % 12 = 2.
                    colourSet[3] = colourWheel[(baseIndex + m_tetradStride * 3) % colourWheel.Length];
                    break;
                }
                case ColorSet.DoubleComplements:
                {
                    colourSet = new Color[4];
                    colourSet[0] = colourWheel[baseIndex];
                    colourSet[1] = colourWheel[(baseIndex + m_complementaryStride) % colourWheel.Length];

                    //  Find a second base colour for complement, is should be 
                    //  different from first base colour otherwise you won't get 4 colours
                    var secondBaseIndex = m_randomGenerator.Next(colourWheel.Length);
                    // This only excludes the first base. If secondBaseIndex lands on the first
                    // complement, the result is the same two colours twice.
                    while (secondBaseIndex == baseIndex)
                    {
                        secondBaseIndex = m_randomGenerator.Next(colourWheel.Length);
                    }
                    colourSet[2] = colourWheel[secondBaseIndex];
                    colourSet[3] = colourWheel[(secondBaseIndex + m_complementaryStride) % colourWheel.Length];
                    break;
                }
            }
            // An enum value not handled above leaves this null.
            return colourSet;
        }
    }
}
