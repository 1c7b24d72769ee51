/*
 * Converts between a four-byte color struct and VRageMath vectors and colors, writes raw 32-bit
 * pixel buffers to PNG files, turns a 16-bit heightmap into a normal-map image with a Sobel
 * filter, and blurs pixel buffers. Blur hands its pointers to GaussianBlur.Run, which picks three
 * box widths from the radius and then alternates the two buffers through horizontal and vertical
 * running-sum passes. Those passes average in normalized Vector4 space and depend on Pixel's
 * implicit conversions in both directions. Every image routine works on raw pointers, so callers
 * must supply pinned or unmanaged memory of the right size.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using VRageMath;

namespace Medieval.GUI.Ingame.Map
{
    public static class MyImageTransformations
    {
        /// <summary>
        /// Four-byte color whose fields are declared blue, green, red, alpha, so its sequential
        /// memory layout matches one pixel of a 32bpp ARGB bitmap on little-endian machines, which
        /// lets Pixel pointers walk raw bitmap buffers directly.
        /// </summary>
        public struct Pixel
        {
            public byte Blue;
            public byte Green;
            public byte Red;
            public byte Alpha;

            /// <summary>
            /// Takes red first even though the fields are laid out blue first; only the memory
            /// order follows the bitmap layout.
            /// </summary>
            public Pixel(byte red, byte green, byte blue, byte alpha)
            {
                Red = red;
                Green = green;
                Blue = blue;
                Alpha = alpha;
            }

            public Pixel(Vector4 col)
            {
                // Clamping before the cast keeps out-of-range floats from wrapping, so 1.2 gives
                // 306, which is clamped to 255, and -0.1 gives 0; the cast truncates, so 0.5 gives
                // 127.5, which becomes 127.
                Red = (byte)MathHelper.Clamp(col.X * 255.0f, 0, 255);
                Green = (byte)MathHelper.Clamp(col.Y * 255.0f, 0, 255);
                Blue = (byte)MathHelper.Clamp(col.Z * 255.0f, 0, 255);
                Alpha = (byte)MathHelper.Clamp(col.W * 255.0f, 0, 255);
            }

            public Pixel(Vector3 col, byte alpha)
            {
                Red = (byte)MathHelper.Clamp(col.X * 255.0f, 0, 255);
                Green = (byte)MathHelper.Clamp(col.Y * 255.0f, 0, 255);
                Blue = (byte)MathHelper.Clamp(col.Z * 255.0f, 0, 255);
                Alpha = alpha;
            }

            public static implicit operator Vector3(Pixel pix)
            {
                // Drops alpha and scales each channel to 0..1, so 255 becomes 1.0 and 128 becomes
                // about 0.502.
                return new Vector3(pix.Red, pix.Green, pix.Blue) * (1.0f / 255);
            }

            public static implicit operator VRageMath.Color(Pixel pix)
            {
                return new VRageMath.Color(pix.Red, pix.Green, pix.Blue, pix.Alpha);
            }

            public static implicit operator Pixel(VRageMath.Color col)
            {
                return new Pixel(col.R, col.G, col.B, col.A);
            }

            /// <summary>
            /// A Vector3 carries no alpha, so the result is fully opaque.
            /// </summary>
            public static implicit operator Pixel(Vector3 vect)
            {
                return new Pixel(vect, 255);
            }

            public static implicit operator Pixel(Vector4 vec)
            {
                return new Pixel(vec);
            }

            public static implicit operator Vector4(Pixel pix)
            {
                return new Vector4(pix.Red, pix.Green, pix.Blue, pix.Alpha) * (1.0f / 255);
            }

            /// <summary>
            /// Unlike the float conversions there is no clamping: in an unchecked context each cast
            /// keeps only the low 8 bits, so 256 becomes 0 and -1 becomes 255.
            /// </summary>
            public static implicit operator Pixel(Vector4I vec)
            {
                Pixel retPix = new Pixel();
                retPix.Red = (byte)vec.X;
                retPix.Green = (byte)vec.Y;
                retPix.Blue = (byte)vec.Z;
                retPix.Alpha = (byte)vec.W;

                return retPix;
            }

            public static implicit operator Vector4I(Pixel pix)
            {
                return new Vector4I(pix.Red, pix.Green, pix.Blue, pix.Alpha);
            }

            /// <summary>
            /// Per-channel byte arithmetic wraps in an unchecked context rather than saturating, so
            /// 200 + 100 gives 44.
            /// </summary>
            public static Pixel operator +(Pixel value1, Pixel value2)
            {
                Pixel returnval;
                returnval.Red = (byte)(value1.Red + value2.Red);
                returnval.Green = (byte)(value1.Green + value2.Green);
                returnval.Blue = (byte)(value1.Blue + value2.Blue);
                returnval.Alpha = (byte)(value1.Alpha + value2.Alpha);
                return returnval;
            }

            /// <summary>
            /// Differences below zero wrap as well, so 10 - 20 gives 246.
            /// </summary>
            public static Pixel operator -(Pixel value1, Pixel value2)
            {
                Pixel returnval;
                returnval.Red = (byte)(value1.Red - value2.Red);
                returnval.Green = (byte)(value1.Green - value2.Green);
                returnval.Blue = (byte)(value1.Blue - value2.Blue);
                returnval.Alpha = (byte)(value1.Alpha - value2.Alpha);
                return returnval;
            }

            /// <summary>
            /// Multiplies raw 0..255 values without normalizing, so 16 * 16 = 256 wraps to 0; use
            /// the Vector4 conversion for color modulation.
            /// </summary>
            public static Pixel operator *(Pixel value1, Pixel value2)
            {
                Pixel returnval;
                returnval.Red = (byte)(value1.Red * value2.Red);
                returnval.Green = (byte)(value1.Green * value2.Green);
                returnval.Blue = (byte)(value1.Blue * value2.Blue);
                returnval.Alpha = (byte)(value1.Alpha * value2.Alpha);
                return returnval;
            }

            /// <summary>
            /// The scaled value is truncated toward zero, so 101 * 0.5 gives 50.
            /// </summary>
            public static Pixel operator *(Pixel value1, float scaleFactor)
            {
                Pixel returnval;
                returnval.Red = (byte)(value1.Red * scaleFactor);
                returnval.Green = (byte)(value1.Green * scaleFactor);
                returnval.Blue = (byte)(value1.Blue * scaleFactor);
                returnval.Alpha = (byte)(value1.Alpha * scaleFactor);
                return returnval;
            }

            public static Pixel operator *(float scaleFactor, Pixel value1)
            {
                Pixel returnval;
                returnval.Red = (byte)(value1.Red * scaleFactor);
                returnval.Green = (byte)(value1.Green * scaleFactor);
                returnval.Blue = (byte)(value1.Blue * scaleFactor);
                returnval.Alpha = (byte)(value1.Alpha * scaleFactor);
                return returnval;
            }

            /// <summary>
            /// Integer division per channel; a zero channel in value2 throws DivideByZeroException.
            /// </summary>
            public static Pixel operator /(Pixel value1, Pixel value2)
            {
                Pixel returnval;
                returnval.Red = (byte)(value1.Red / value2.Red);
                returnval.Green = (byte)(value1.Green / value2.Green);
                returnval.Blue = (byte)(value1.Blue / value2.Blue);
                returnval.Alpha = (byte)(value1.Alpha / value2.Alpha);
                return returnval;
            }

            /// <summary>
            /// Multiplies by the reciprocal instead of dividing four times; results truncate, so
            /// 100 / 3f gives 33.
            /// </summary>
            public static Pixel operator /(Pixel value1, float divider)
            {
                float inverseDivider = 1f / divider;
                Pixel returnval;
                returnval.Red = (byte)(value1.Red * inverseDivider);
                returnval.Green = (byte)(value1.Green * inverseDivider);
                returnval.Blue = (byte)(value1.Blue * inverseDivider);
                returnval.Alpha = (byte)(value1.Alpha * inverseDivider);
                return returnval;
            }

            /// <summary>
            /// Integer division per channel; a divider of 0 throws DivideByZeroException.
            /// </summary>
            public static Pixel operator /(Pixel value1, int divider)
            {
                Pixel returnval;
                returnval.Red = (byte)(value1.Red / divider);
                returnval.Green = (byte)(value1.Green / divider);
                returnval.Blue = (byte)(value1.Blue / divider);
                returnval.Alpha = (byte)(value1.Alpha / divider);
                return returnval;
            }
        }

        [DllImport("kernel32.dll")]
        public static extern void CopyMemory(IntPtr dest, IntPtr src, uint count);

        /// <summary>
        /// Saves a tightly packed 32-bit buffer of width * height pixels as PNG, creating the
        /// target folder first; the bytes are read in the bitmap's blue, green, red, alpha order,
        /// not reordered.
        /// </summary>
        public static unsafe void SaveRgbaToFile(byte[] rgbaImage, int width, int height, string path)
        {
            if (path == null)
                throw new ArgumentException("Path cannot be null", "path");

            // Pinning keeps the array from moving while the Bitmap wraps its memory without
            // copying, so the bitmap must be saved and disposed inside this block.
            fixed (byte* ptr = rgbaImage)
            {
                // A stride of width * 4 means rows have no padding, so rgbaImage needs at least
                // width * height * 4 bytes.
                Bitmap bitmap = new Bitmap(width, height, width * 4, System.Drawing.Imaging.PixelFormat.Format32bppArgb, (IntPtr)ptr);
                string directory = Path.GetDirectoryName(path);
                if (directory != null)
                    Directory.CreateDirectory(directory);
                bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
                bitmap.Dispose();
            }
        }

        /// <summary>
        /// Builds a tangent-space style normal map from a 16-bit heightmap: each output pixel holds
        /// the unit surface normal at that sample, encoded from -1..1 into 0..255 with full alpha.
        /// </summary>
        public static unsafe void SobelOperator(ushort* heightmap, int heigtmapStride, Pixel* image, int width, int height)
        {
            int widthMin1 = width - 1;
            int heightMin1 = height - 1;
            // The spacing between neighbouring samples, scaled so the whole image spans 8 units on
            // each axis; a smaller step makes the same height change look steeper.
            float Xstep = 8.0f / width;
            float Zstep = 8.0f / height;

            for (int z = 0; z < height; z++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Neighbour coordinates are clamped to the image, so border samples reuse
                    // their own row or column instead of reading outside the buffer.
                    int vl = Math.Max(x - 1, 0);
                    int vr = Math.Min(x + 1, widthMin1);
                    int vu = Math.Max(z - 1, 0);
                    int vd = Math.Min(z + 1, heightMin1);

                    // The heightmap is addressed with x times the stride plus z, so each x selects
                    // a stride-long run and z an offset within it; samples are scaled to 0..1.
                    float a = heightmap[heigtmapStride * vl + vd] * (1.0f / ushort.MaxValue);
                    float b = heightmap[heigtmapStride * vl + vu] * (1.0f / ushort.MaxValue);
                    float c = heightmap[heigtmapStride * vl + z] * (1.0f / ushort.MaxValue);

                    float d = heightmap[heigtmapStride * vr + vd] * (1.0f / ushort.MaxValue);
                    float e = heightmap[heigtmapStride * vr + vu] * (1.0f / ushort.MaxValue);
                    float f = heightmap[heigtmapStride * vr + z] * (1.0f / ushort.MaxValue);

                    float g = heightmap[heigtmapStride * x + vd] * (1.0f / ushort.MaxValue);
                    float h = heightmap[heigtmapStride * x + vu] * (1.0f / ushort.MaxValue);

                    //Sobel filter
                    float dx = (d + 2.0f * f + e) - (a + 2.0f * c + b);
                    // Standard 3x3 Sobel weights with the centre neighbour doubled: dx is the x+1
                    // column minus the x-1 column, and dz is the z-1 row minus the z+1 row.
                    float dz = (b + 2.0f * h + e) - (a + 2.0f * g + d);

                    //normal
                    Vector3 v1 = new Vector3(Xstep, dx, 0.0f);
                    Vector3 v2 = new Vector3(0.0f, dz, Zstep);
                    // Working out the cross product gives (-Zstep*dx, Zstep*Xstep, -dz*Xstep), so
                    // Y stays positive and flat ground, where dx = dz = 0, yields (0, 1, 0) after
                    // normalizing.
                    Vector3 normal = Vector3.Cross(v2, v1);
                    normal.Normalize();
                    //Write pixel into image normal
                    normal = normal * 0.5f + 0.5f;
                    // Output is stored as x * height + z, so each x fills a run of height pixels
                    // and the image needs width * height elements.
                    image[x * height + z] = new Pixel((byte)(normal.X * 255 + 0.5f), (byte)(normal.Y * 255 + 0.5f), (byte)(normal.Z * 255 + 0.5f), (byte)255);
                }
            }
        }

        /// <summary>
        /// The blurred result ends in target, while source is overwritten as scratch space; both
        /// buffers need stride * height pixels.
        /// </summary>
        public static unsafe void Blur(Pixel* source, Pixel* target, int stride, int width, int height, int radius)
        {
            GaussianBlur.Run(source, target, stride, width, height, radius);
        }
    }

    static class GaussianBlur
    {
        public static unsafe void Run(MyImageTransformations.Pixel* source, MyImageTransformations.Pixel* dest, int stride, int width, int height, int radius)
        {
            gaussBlur_4(source, dest, stride, width, height, radius);
        }

        /// <summary>
        /// Approximates a Gaussian with n box filters of odd widths wl and wu = wl + 2, returning
        /// how wide each pass should be; for sigma 5 and n 3, floor(sqrt(101)) = 10, which drops to
        /// 9, giving wl 9 and wu 11.
        /// </summary>
        static int[] boxesForGauss(float sigma, int n)
        {
            double wIdeal = Math.Floor(Math.Sqrt((12 * sigma * sigma / n) + 1));
            if (wIdeal % 2 == 0) wIdeal--;
            double wl = wIdeal;
            double wu = wl + 2;

            // Counts how many boxes use the smaller width so the combined variance matches sigma;
            // for sigma 5 this is -60 / -40 = 1.5, which rounds to 2, so the sizes are 9, 9 and
            // 11.
            double mIdeal = Math.Round((12f * sigma * sigma - n * wl * wl - 4.0 * n * wl - 3.0 * n) / (-4.0 * wl - 4.0));
            int[] sizes = new int[n];
            for (int i = 0; i < n; i++)
                sizes[i] = (int)(i < mIdeal ? wl : wu);
            return sizes;
        }

        /// <summary>
        /// Treats the radius as sigma and runs three box blurs that alternate between the buffers,
        /// so the final pass writes tcl and scl holds intermediate data; box radii for r = 5 come
        /// out as 4, 4 and 5.
        /// </summary>
        static unsafe void gaussBlur_4(MyImageTransformations.Pixel* scl, MyImageTransformations.Pixel* tcl, int s, int w, int h, int r)
        {
            var bxs = boxesForGauss(r, 3);
            boxBlur_4(scl, tcl, s, w, h, (bxs[0] - 1) / 2);
            boxBlur_4(tcl, scl, s, w, h, (bxs[1] - 1) / 2);
            boxBlur_4(scl, tcl, s, w, h, (bxs[2] - 1) / 2);
        }

        /// <summary>
        /// Copies scl into tcl, blurs rows from tcl into scl, then columns from scl back into tcl,
        /// so the result is in tcl and scl is used as scratch.
        /// </summary>
        static unsafe void boxBlur_4(MyImageTransformations.Pixel* scl, MyImageTransformations.Pixel* tcl, int s, int w, int h, int r)
        {
            // A zero radius returns at once, leaving tcl unwritten for this pass.
            if (r == 0)
                return;

            for (int i = 0; i < h; i++)
                for (int j = 0; j < w; j++)
                    tcl[i * s + j] = scl[i * s + j];

            boxBlurH_4(tcl, scl, s, w, h, r);
            boxBlurT_4(scl, tcl, s, w, h, r);
        }

        unsafe static void boxBlurH_4(MyImageTransformations.Pixel* scl, MyImageTransformations.Pixel* tcl, int s, int w, int h, int r)
        {
            // Each output is the mean of 2r + 1 samples, so the running sum is multiplied by this
            // reciprocal.
            float iarr = 1f / (r + r + 1);
            for (int i = 0; i < h; i++)
            {
                // ti is the write index, li trails the window and ri leads it; all three are
                // absolute offsets into the buffer, using s as the row stride.
                int ti = i * s, li = ti, ri = ti + r;
                VRageMath.Vector4 fv = (VRageMath.Vector4)(scl[ti]), lv = (VRageMath.Vector4)(scl[ti + w - 1]);
                // Pixels past the left edge count as copies of the first pixel; with r = 1 and a
                // row a, b, c, d the outputs are (a+a+b)/3, (a+b+c)/3, (b+c+d)/3 and (c+d+d)/3.
                VRageMath.Vector4 val = (r + 1) * fv;
                for (int j = 0; j < r; j++)
                    val += (VRageMath.Vector4)(scl[ti + j]);
                // The first r + 1 outputs still have the padded left edge inside the window, so fv
                // is subtracted instead of a real pixel; reading up to ti + 2r requires w to be at
                // least 2r + 1.
                for (int j = 0; j <= r; j++)
                {
                    val += (VRageMath.Vector4)(scl[ri++]) - fv;
                    tcl[ti++] = (MyImageTransformations.Pixel)(val * iarr);
                }
                for (int j = r + 1; j < w - r; j++)
                {
                    val += (VRageMath.Vector4)(scl[ri++]) - (VRageMath.Vector4)(scl[li++]);
                    tcl[ti++] = (MyImageTransformations.Pixel)(val * iarr);
                }
                for (int j = w - r; j < w; j++)
                {
                    // Past the right edge the last pixel lv is added in place of real samples,
                    // mirroring the left-edge padding.
                    val += lv - (VRageMath.Vector4)(scl[li++]);
                    tcl[ti++] = (MyImageTransformations.Pixel)(val * iarr);
                }
            }
        }

        /// <summary>
        /// Same running-sum box filter as the horizontal pass, but it walks each column by stepping
        /// s elements per row, with the first and last pixel of the column as edge padding.
        /// </summary>
        static unsafe void boxBlurT_4(MyImageTransformations.Pixel* scl, MyImageTransformations.Pixel* tcl, int s, int w, int h, int r)
        {
            float iarr = 1f / (r + r + 1);
            for (int i = 0; i < w; i++)
            {
                int ti = i, li = ti, ri = ti + r * s;
                VRageMath.Vector4 fv = (VRageMath.Vector4)(scl[ti]), lv = (VRageMath.Vector4)(scl[ti + s * (h - 1)]);
                VRageMath.Vector4 val = (r + 1) * fv;
                for (int j = 0; j < r; j++)
                    val += (VRageMath.Vector4)(scl[ti + j * s]);
                for (int j = 0; j <= r; j++)
                {
                    val += (VRageMath.Vector4)(scl[ri]) - fv;
                    tcl[ti] = (MyImageTransformations.Pixel)(val * iarr);
                    ri += s;
                    ti += s;
                }
                for (int j = r + 1; j < h - r; j++)
                {
                    val += (VRageMath.Vector4)(scl[ri]) - (VRageMath.Vector4)(scl[li]);
                    tcl[ti] = (MyImageTransformations.Pixel)(val * iarr);
                    li += s;
                    ri += s;
                    ti += s;
                }
                for (int j = h - r; j < h; j++)
                {
                    val += lv - (VRageMath.Vector4)(scl[li]);
                    tcl[ti] = (MyImageTransformations.Pixel)(val * iarr);
                    li += s;
                    ti += s;
                }
            }
        }

        /// <summary>
        /// Times two loops over a million hashed inputs, one dividing bytes by an integer divisor
        /// and one multiplying floats by a reciprocal, and logs through MySimpleTestTimer.
        /// </summary>
        public static void Test()
        {
            byte sum1 = 0, sum2 = 0, sum3 = 0, sum4 = 0;
            byte sumb1 = 0, sumb2 = 0, sumb3 = 0, sumb4 = 0;

            using (VRage.Library.Utils.MySimpleTestTimer t = new VRage.Library.Utils.MySimpleTestTimer("Four float conv and mul"))
            {
                for (uint i = 0; i < 1000000; i++)
                {
                    byte divisor = (byte)VRage.Library.Utils.MyHashUtils.JenkinsHash(i);
                    // Divisor 0 is bumped to 1 so the division cannot throw.
                    if (divisor == 0)
                        divisor++;

                    sum1 += (byte)(((byte)VRage.Library.Utils.MyHashUtils.JenkinsHash(i + 1)) / divisor);
                    sum2 += (byte)(((byte)VRage.Library.Utils.MyHashUtils.JenkinsHash(i + 2)) / divisor);
                    sum3 += (byte)(((byte)VRage.Library.Utils.MyHashUtils.JenkinsHash(i + 3)) / divisor);
                    sum4 += (byte)(((byte)VRage.Library.Utils.MyHashUtils.JenkinsHash(i + 4)) / divisor);
                }
            }

            using (VRage.Library.Utils.MySimpleTestTimer t = new VRage.Library.Utils.MySimpleTestTimer("Four idivs"))
            {
                for (uint i = 0; i < 1000000; i++)
                {
                    byte divisor = (byte)VRage.Library.Utils.MyHashUtils.JenkinsHash(i);
                    if (divisor == 0)
                        divisor++;

                    float invDivisor = 1.0f / divisor;

                    sumb1 += (byte)(((float)VRage.Library.Utils.MyHashUtils.JenkinsHash(i + 1)) * invDivisor);
                    sumb2 += (byte)(((float)VRage.Library.Utils.MyHashUtils.JenkinsHash(i + 2)) * invDivisor);
                    sumb3 += (byte)(((float)VRage.Library.Utils.MyHashUtils.JenkinsHash(i + 3)) * invDivisor);
                    sumb4 += (byte)(((float)VRage.Library.Utils.MyHashUtils.JenkinsHash(i + 4)) * invDivisor);
                }
            }

            // Byte sums wrap, so only their final values are compared; any mismatch appends a note
            // to perf.log on the desktop.
            if (sum1 != sumb1 || sum2 != sumb2 || sum3 != sumb3 || sum4 != sumb4)
            {
                File.AppendAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "perf.log"), "No match!");
            }
        }
    }
}
