using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using IXVEVO.PrintPreview.Services;
using IXVEVO.PrintPreview.Services.Log;

namespace HostPreviewApp.AppLibrary
{
    /// <summary>
    /// This static class contains helper methods for preview. Consider it a toolbox with methods for different 
    /// actions in preview.
    /// </summary>
    public static class PreviewHelper
    {
        // in some cases an intermediate color with premultiplied opacity can remain, this should be resolved 
        // by using a threshold -- alternatively we could adapt the color matrix, and add another offset to the 
        // gray value multiplied with the inverse alpha value that this comes from
        private const int PureBlackAndWhitePixelThreshold = 255;
        /// <summary>
        /// Passed to ImageAttributes.SetThreshold, where GDI+ takes a value from 0 to 1. Each
        /// channel at or above 0.9 after the gray matrix turns full on and each below it turns full
        /// off.
        /// </summary>
        private const float PureBlackAndWhiteThreshold = 0.9f;

        // These arrays are the required transformation matrices to get a bitmap from one color mode to another
        private static readonly float[][] s_grayScaleConversionMatrix =
            {
                new float[] {0.2126f, 0.2126f, 0.2126f, 0, 0},
                new float[] {0.7152f, 0.7152f, 0.7152f, 0, 0},
                new float[] {0.0722f, 0.0722f, 0.0722f, 0, 0},
                new float[] {0, 0, 0, 1, 0},
                new float[] {0, 0, 0, 0, 1}
            };

        // blueprint with grayscale
        private static readonly float[][] s_bluePrintConversionMatrix =
            {
                new float[] {0.15987518f, 0.13521358f, 0.103323594f, 0, 0},
                new float[] {0.5378304f, 0.45486718f, 0.3475872f, 0, 0},
                new float[] {0.0542944f, 0.0459192f, 0.0350892f, 0, 0},
                new float[] {0, 0, 0, 1, 0},
                new float[] {0.008f, 0.234f, 0.494f, 0, 1}
            };

        // blueprint without grayscale
        private static readonly float[][] s_bluePrintNoGrayscaleConversionMatrix =
            {
                new float[] {0.341f, -0.018f, 0.108f, 0, 0},
                new float[] {0.066f, 0.319f, 0.186f, 0, 0},
                new float[] {-0.012f, 0.198f, 0.441f, 0, 0},
                new float[] {0, 0, 0, 1, 0},
                new float[] {0.365f, 0.371f, 0.245f, 0, 1}
            };

        /// <summary>
        /// This method gets an Matrix and returns whether or not is othogonal with its values 
        /// </summary>
        /// <param name="matrix"> Matrix to be tested </param>
        /// <returns> True if it is othogonal false otherwise </returns>
        public static bool IsOrthogonal(Matrix matrix)
            => (Math.Abs(matrix.M11) < double.Epsilon && Math.Abs(matrix.M22) < double.Epsilon)
                        || (Math.Abs(matrix.M12) < double.Epsilon && Math.Abs(matrix.M21) < double.Epsilon);

        /// <summary>
        /// This method gets a matrix and turns into a orthogonal matrix, 
        ///  setting the small values to zero.
        /// </summary>
        /// <param name="matrix"> Matrix to be converted </param>
        /// <returns> Orthogonal matrix </returns>
        public static Matrix MakeMatrixOrthogonal(Matrix matrix)
        {
            // Matrix is a struct, so this is a copy and the caller's matrix stays unchanged.
            var matrixOrthogonal = matrix;

            // Keeps whichever diagonal is larger in magnitude. For example M11=0.999, M12=0.03
            // zeroes M12 and M21 and keeps the scale and flip part. The offsets OffsetX and
            // OffsetY are never touched.
            if (Math.Abs(matrixOrthogonal.M11) < Math.Abs(matrixOrthogonal.M12))
            {
                matrixOrthogonal.M11 = 0;
                matrixOrthogonal.M22 = 0;
            }
            else
            {
                matrixOrthogonal.M12 = 0;
                matrixOrthogonal.M21 = 0;
            }

            return matrixOrthogonal;
        }

        /// <summary>
        /// This method applies the given color conversion to the given bitmap and position (depending on the dpi ratio)
        /// </summary>
        /// <param name="colorMode">Requested colormode.</param>
        /// <param name="bitmapSource"> The bitmap source to get the color applied to. </param>
        /// <param name="autoDetectedColorMode"></param>
        public static BitmapSource ApplyColorModeToBitmapSource(eColorMode colorMode, BitmapSource bitmapSource,
                                                                eColorMode? autoDetectedColorMode = null)
        {
            var logger = ServiceLocator.GetService<ILogger>();

            BitmapSource result;

            // Every branch assigns result, so the method always returns a bitmap. On a failed
            // conversion it returns the input unchanged rather than throwing.
            switch (colorMode)
            {
                case eColorMode.Invalid:
                case eColorMode.Color:
                    result = bitmapSource;
                    logger.WriteInfo($"No color conversion performed for preview, ColorMode = color requested.");
                    break;
                case eColorMode.GrayAndBlack:
                case eColorMode.FullSetInk:
                    // Recolouring is skipped when the source was already detected as gray, because
                    // running the gray matrix on gray pixels again would give the same image.
                    if (autoDetectedColorMode == eColorMode.FullSetInk ||
                        autoDetectedColorMode == eColorMode.GrayAndBlack)
                    {
                        result = bitmapSource;
                        logger.WriteInfo(
                            $"No color conversion performed for preview, requested and original is gray.");
                    }
                    else
                    {
                        try
                        {
                            result = ConvertBitmapSourceToGrayscale(bitmapSource);
                            logger.WriteInfo($"Preview converted to grayscale.");
                        }
                        catch (ArgumentException e)
                        {
                            result = bitmapSource;
                            logger.WriteError(e.Message);
                        }
                    }

                    break;
                case eColorMode.BlackAndWhite:
                    try
                    {
                        result = ConvertBitmapSourceToBlackAndWhite(bitmapSource);
                        logger.WriteInfo($"Preview converted to pure black and white.");
                    }
                    catch (ArgumentException e)
                    {
                        result = bitmapSource;
                        logger.WriteError(e.Message);
                    }

                    break;
                default:
                    logger.WriteError("Unknown color mode when converting bitmap source.");
                    result = bitmapSource;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Converts a given BitmapSource to grayscale.
        /// </summary>
        /// <param name="bitmapSource">BitmapSource to be converted.</param>
        /// <returns>Grayscale BitmapSource.</returns>
        private static BitmapSource ConvertBitmapSourceToGrayscale(BitmapSource bitmapSource)
        {
            ServiceLocator.GetService<ILogger>()
                          .WriteInfo($"Started color conversion to grayscale.");

            var returnBitmap = ApplyConversionMatrixToBitmapSource(bitmapSource, s_grayScaleConversionMatrix);

            ServiceLocator.GetService<ILogger>()
                          .WriteInfo($"Finished color conversion to grayscale.");

            return returnBitmap;
        }

        /// <summary>
        /// Converts a given BitmapSource to pure black and white.
        /// </summary>
        /// <param name="bitmapSource">BitmapSource to be converted.</param>
        /// <returns>Black and white BitmapSource</returns>
        private static BitmapSource ConvertBitmapSourceToBlackAndWhite(BitmapSource bitmapSource)
        {
            ServiceLocator.GetService<ILogger>()
                          .WriteInfo($"Started color conversion to pure black and white.");

            // Uses the same luminance matrix as grayscale. The threshold then snaps each channel
            // to 0 or 255 so that no gray levels survive.
            var returnBitmap =  ApplyConversionMatrixToBitmapSource(bitmapSource, s_grayScaleConversionMatrix,
                                                                    PureBlackAndWhiteThreshold);

            ServiceLocator.GetService<ILogger>()
                          .WriteInfo($"Finished color conversion to pure black and white.");

            return returnBitmap;
        }

        /// <summary>
        /// Converts a given BitmapSource into a bitmap with a blueprint renderning, as it would appear on the actual print-out.
        /// </summary>
        /// <param name="bitmapSource">The BitmapSource to be converted.</param>
        /// <returns>Converted BitmapSource in blueprint.</returns>
        public static BitmapSource ApplyBlueprintToBitmapSource(BitmapSource bitmapSource)
        {
            ServiceLocator.GetService<ILogger>()
                          .WriteInfo($"Started color conversion to blueprint.");

            var returnBitmap =  ApplyConversionMatrixToBitmapSource(bitmapSource, s_bluePrintConversionMatrix);

            ServiceLocator.GetService<ILogger>()
                          .WriteInfo($"Finished color conversion to blueprint.");

            return returnBitmap;
        }

        /// <summary>
        /// Converts a given BitmapSource into a bitmap with a blueprint renderning without grayscale. This means that the preview may contain 
        /// color information that doesn't actually get printed. Use only if explicetly asked to.
        /// </summary>
        /// <param name="bitmapSource">The BitmapSource to be converted.</param>
        /// <returns>Converted BitmapSource in blueprint.</returns>
        public static BitmapSource ApplyBlueprintWithoutGrayscaleToBitmapSource(BitmapSource bitmapSource)
        {
            ServiceLocator.GetService<ILogger>()
                          .WriteInfo($"Started color conversion to blueprint (without previous conversion to grayscale).");

            var returnBitmap =  ApplyConversionMatrixToBitmapSource(bitmapSource, s_bluePrintNoGrayscaleConversionMatrix);

            ServiceLocator.GetService<ILogger>()
                          .WriteInfo($"Finished color conversion to blueprint (without previous conversion to grayscale).");

            return returnBitmap;
        }

        /// <summary>
        /// This method can be used to apply any conversion matrix to a given BitmapSource.
        /// </summary>
        /// <param name="bitmapSource">BitmapSource to be converted.</param>
        /// <param name="conversionMatrix">Matrix to be applied (##to from color channels).</param>
        /// <param name="threshold">Threshold for pure black and white conversion.</param>
        /// <returns>Converted BitmapSource.</returns>
        private static BitmapSource ApplyConversionMatrixToBitmapSource(BitmapSource bitmapSource,
                                                                        float[][] conversionMatrix,
                                                                        float? threshold = null)
        {
            // This Bitmap is disposed by hand at the end, not by a using block. If anything in
            // between throws, it is left for the finalizer.
            Bitmap tempFirstBitmap = ConvertBitmapSourceToBitmap(bitmapSource);
            BitmapSource returnBitmapSource;
            using (Bitmap tempOutputBitmap = new Bitmap(tempFirstBitmap.Width, tempFirstBitmap.Height))
            {
                // GDI+ uses row vectors, so row i of the 5x5 array gives the weights of input
                // channel i (R, G, B, A, then a constant 1) for each output channel. The fifth row
                // is an offset, which is how the blueprint matrices add a blue tint.
                ColorMatrix cmPtr = new ColorMatrix(conversionMatrix);
                using (ImageAttributes imageAttrib = new ImageAttributes())
                {
                    imageAttrib.SetColorMatrix(cmPtr);
                    if (threshold != null) imageAttrib.SetThreshold((float) threshold);

                    using (Graphics completedGraphic = Graphics.FromImage(tempOutputBitmap))
                    {
                        completedGraphic.DrawImage(tempFirstBitmap,
                                                   new System.Drawing.Rectangle(0, 0, tempFirstBitmap.Width,
                                                                                tempFirstBitmap.Height),
                                                   0, 0, tempFirstBitmap.Width,
                                                   tempFirstBitmap.Height, GraphicsUnit.Pixel, imageAttrib);
                    }
                }

                // The output is always Bgra32, matching the Format32bppArgb layout of a new
                // Bitmap. The source palette is passed on, although Bgra32 does not use one.
                returnBitmapSource = ConvertBitmapToBitmapSource(tempOutputBitmap, bitmapSource.DpiX, bitmapSource.DpiY,
                                                                 PixelFormats.Bgra32, bitmapSource.Palette);
            }

            tempFirstBitmap.Dispose();

            return returnBitmapSource;
        }

        /// <summary>
        /// This method can be used to convert a given BitmapSource to a Bitmap.
        /// </summary>
        /// <param name="bitmapSource">BitmapSource to be converted.</param>
        /// <returns>Converted Bitmap.</returns>
        public static Bitmap ConvertBitmapSourceToBitmap(BitmapSource bitmapSource)
        {
            ServiceLocator.GetService<ILogger>()
                          .WriteInfo($"Started conversion from BitmapSource to Bitmap.");

            // Normalises any source format to Bgra32 so that its byte layout matches the GDI+
            // Format32bppArgb buffer it is copied into.
            FormatConvertedBitmap fb = new FormatConvertedBitmap();
            fb.BeginInit();
            fb.Source = bitmapSource;
            fb.DestinationFormat = PixelFormats.Bgra32;
            fb.EndInit();

            Bitmap valid = new Bitmap(fb.PixelWidth, fb.PixelHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            System.Drawing.Imaging.BitmapData data = valid.LockBits(new Rectangle(System.Drawing.Point.Empty,
                                                                                  valid.Size),
                                                                    ImageLockMode.WriteOnly,
                                                                    System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            // Int32Rect.Empty copies the whole image. The buffer size is Height * Stride, which is
            // exactly the locked region.
            fb.CopyPixels(Int32Rect.Empty, data.Scan0, data.Height * data.Stride, data.Stride);
            valid.UnlockBits(data);

            ServiceLocator.GetService<ILogger>()
                          .WriteInfo($"Finished conversion from BitmapSource to Bitmap.");
            
            return valid;
        }

        /// <summary>
        /// This method can be used to convert a given BitmapSource to a BitmapImage.
        /// </summary>
        /// <param name="bitmapSource">BitmapSource to be converted.</param>
        /// <returns>Converted BitmapImage.</returns>
        public static BitmapImage ConvertBitmapSourceToBitmapImage(BitmapSource bitmapSource)
        {
            // JPEG is lossy and drops alpha, so transparent areas and fine detail do not survive
            // this round trip.
            var encoder = new JpegBitmapEncoder();
            var tempStream = new MemoryStream();
            var returnBitmapImage = new BitmapImage();
            encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
            encoder.Save(tempStream);
            tempStream.Position = 0;
            returnBitmapImage.BeginInit();

            // The BitmapImage gets its own copy of the bytes, so tempStream can be closed. Because
            // the stream is left unread until first use with the default cache option, the
            // separate copy must stay open.
            returnBitmapImage.StreamSource = new MemoryStream(tempStream.ToArray());
            returnBitmapImage.EndInit();
            // Freezing the image lets it be used from threads other than the one that created it.
            returnBitmapImage.Freeze();
            tempStream.Close();

            return returnBitmapImage;
        }

        /// <summary>
        /// This method can be used to convert a given Bitmap to a BitmapSource.
        /// </summary>
        /// <param name="bitmap">The Bitmap to be converted.</param>
        /// <param name="dpiX">The resolution in x.</param>
        /// <param name="dpiY">The resolution in y.</param>
        /// <param name="pixelFormat">This pixel format of the source.</param>
        /// <param name="palette">The palette of the source.</param>
        /// <returns>Converted BitmapSource.</returns>
        private static BitmapSource ConvertBitmapToBitmapSource(Bitmap bitmap, double dpiX, double dpiY, System.Windows.Media.PixelFormat pixelFormat, BitmapPalette palette)
        {
            ServiceLocator.GetService<ILogger>()
                          .WriteInfo($"Started conversion from Bitmap to BitmapSource.");
            
            // The bitmap stays locked only while BitmapSource.Create copies the pixels out of
            // Scan0. After UnlockBits, the returned source no longer depends on the Bitmap.
            BitmapData bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat);
            BitmapSource returnBitmapSource = BitmapSource.Create(bitmapData.Width, bitmapData.Height, dpiX, dpiY,  pixelFormat, palette, bitmapData.Scan0, bitmapData.Stride * bitmapData.Height, bitmapData.Stride);
            bitmap.UnlockBits(bitmapData);

            ServiceLocator.GetService<ILogger>()
                          .WriteInfo($"Finished conversion from Bitmap to BitmapSource.");
            
            return returnBitmapSource;
        }

        /// <summary>
        /// color is packed 0xRRGGBB, and any alpha byte is ignored and dropped from the result. An
        /// undefined colorModeID returns the colour unchanged with the mode set to Color.
        /// </summary>
        public static Tuple<int, eColorMode> TransformColorToColorMode(int color, int colorModeID, bool isBlueprint, bool blueprintOnColor)
        {
            if (!Enum.IsDefined(typeof(eColorMode), colorModeID))
            {
                ServiceLocator.GetService<ILogger>().WriteError("Wrong value for color mode.");
                return new Tuple<int, eColorMode>(color, eColorMode.Color);
            }

            var red = (byte)((color >> 16) & 255);
            var green = (byte)((color >> 8) & 255);
            var blue = (byte)((color) & 255);

            int newColor = color;
            if (isBlueprint)
            {
                // The fifth component is the constant 1 that picks up the offset row of the
                // matrix. This mirrors what ColorMatrix does for whole bitmaps.
                var rgba = new[] { red / 255.0f, green / 255.0f, blue / 255.0f, 1.0f, 1.0f };

                var conversionMatrix = blueprintOnColor ? s_bluePrintNoGrayscaleConversionMatrix : s_bluePrintConversionMatrix;

                var newR = rgba[0] * conversionMatrix[0][0] + rgba[1] * conversionMatrix[1][0] + rgba[2] * conversionMatrix[2][0] + rgba[3] * conversionMatrix[3][0] + rgba[4] * conversionMatrix[4][0];
                var newG = rgba[0] * conversionMatrix[0][1] + rgba[1] * conversionMatrix[1][1] + rgba[2] * conversionMatrix[2][1] + rgba[3] * conversionMatrix[3][1] + rgba[4] * conversionMatrix[4][1];
                var newB = rgba[0] * conversionMatrix[0][2] + rgba[1] * conversionMatrix[1][2] + rgba[2] * conversionMatrix[2][2] + rgba[3] * conversionMatrix[3][2] + rgba[4] * conversionMatrix[4][2];

                // Each channel is cast to byte without clamping. A value below 0 or above 1, which
                // the negative coefficients of the no-grayscale matrix can produce, wraps around
                // instead of saturating.
                newColor = (((byte)Math.Round(newR * 255) << 16) & 0xFF0000) | (((byte)Math.Round(newG * 255) << 8) & 0x00FF00) | ((byte)Math.Round(newB * 255) & 0x0000FF);
            }
            else
            {
                switch ((eColorMode)colorModeID)
                {
                    case eColorMode.Color:
                        break;
                    case eColorMode.GrayAndBlack:
                    case eColorMode.FullSetInk:
                        // Each term is rounded separately, so pure white gives 54 + 182 + 18 =
                        // 254, not 255.
                        var gray = (byte)((int)Math.Round(0.2126f * red) + (int)Math.Round(0.7152f * green) + (int)Math.Round(0.0722f * blue));
                        newColor = (gray << 16) & 0xFF0000 | (gray << 8) & 0x00FF00 | gray & 0x0000FF;
                        break;
                    case eColorMode.BlackAndWhite:
                        // Only exact white stays white and every other colour becomes black. This
                        // is stricter than the 0.9 threshold used for bitmaps.
                        newColor = ((color & 0xFFFFFF) == 0xFFFFFF) ? 0xFFFFFF : 0x000000;
                        break;
                    default:
                        break;
                }
            }
            return new Tuple<int, eColorMode>(newColor, (eColorMode)colorModeID);
        }
    }
}
