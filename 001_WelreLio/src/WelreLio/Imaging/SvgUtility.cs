using SkiaSharp;
using SkiaSharp.Extended.Svg;

using System;
using System.IO;
using WelreLio.Sys.Logging;

namespace WelreLio.Imaging
{
    /// <summary>
    /// Provides a set of helper methods for managing and converting SVG images.
    /// </summary>
    public static class SvgUtility
    {
        /// <summary>
        /// Converts an SVG from a given stream into a <see cref="SKBitmap"/>.
        /// </summary>
        /// <param name="stream">The stream containing the SVG to be converted.</param>
        /// <param name="requestedWidth">The desired width of the bitmap (-1 for default).</param>
        /// <param name="requestedHeight">The maximum height of the bitmap (-1 for default).</param>
        /// <param name="error">Outputs an exception if something goes wrong during the process.</param>
        /// <returns>A <see cref="SKBitmap"/> of the converted SVG, or <c>null</c> if conversion fails.</returns>
        public static SKBitmap SvgToBitmap(Stream stream, int requestedWidth, int requestedHeight, out Exception error)
        {
            // Create an SVG object and load the content from the given stream.
            SKSvg svg = new SKSvg();
            try
            {
                svg.Load(stream);
            }
            catch (Exception ex)
            {
                error = ex;
                return null;
            }

            // Determine the height based on the width and provided dimensions.
            int bitmapHeight = (int)svg.CanvasSize.Height;

            if (requestedWidth != -1 && requestedHeight != -1)
            {
                bitmapHeight = GetScaledHeight(requestedWidth, requestedHeight, svg.CanvasSize.Width, svg.CanvasSize.Height);
            }

            // Determine the width of the bitmap maintaining aspect ratio.
            int bitmapWidth = (int)Math.Round(bitmapHeight * GetAspectRatio(svg.CanvasSize.Width, svg.CanvasSize.Height));

            // Initialize the bitmap.
            SKBitmap bitmap = new SKBitmap(bitmapWidth, bitmapHeight, false);

            // Use a canvas to draw and scale the SVG into the bitmap.
            using (SKCanvas canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(); // Cleaning the canvas before drawing.
                float scale = ((float)bitmapWidth) / svg.CanvasSize.Width;
                SKMatrix matrix = SKMatrix.CreateScale(scale, scale);
                canvas.DrawPicture(svg.Picture, ref matrix, paint: null);
            }

            error = null;
            return bitmap;
        }

        /// <summary>
        /// Converts an SVG from a file path into a <see cref="SKBitmap"/>.
        /// </summary>
        /// <param name="path">The path to the SVG file.</param>
        /// <param name="requestedWidth">The desired width of the bitmap (-1 for default).</param>
        /// <param name="requestedHeight">The maximum height of the bitmap (-1 for default).</param>
        /// <returns>A <see cref="SKBitmap"/> of the converted SVG, or <c>null</c> if conversion fails.</returns>
        public static SKBitmap SvgToBitmap(string path, int requestedWidth, int requestedHeight)
        {
            using (Stream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                SKBitmap bitmap;
                Exception error;
                bitmap = SvgToBitmap(stream, requestedWidth, requestedHeight, out error);

                if (bitmap is null)
                {
                    _logger.Error(LogMessage.Create(Unscramble("Cv@nA[(&a\u00056\r\n1\u0016íêáû²ðÜÖôÐ§©±©", "sIå9Ú\u0089A4") + path + Unscramble("1\u0018", "") + error));
                    return null;
                }

                return bitmap;
            }
        }

        /// <summary>
        /// Calculates the scale factor between width and height.
        /// </summary>
        private static float GetAspectRatio(float width, float height)
        {
            if (width == 0 || height == 0)
            {
                return 1f;
            }

            return width / height;
        }

        /// <summary>
        /// Calculates the height for the given width, keeping the aspect ratio and not exceeding the maximum height.
        /// </summary>
        private static int GetScaledHeight(float width, float maxHeight, float svgWidth, float svgHeight)
        {
            float aspectRatio = GetAspectRatio(svgWidth, svgHeight);
            int height = (int)Math.Round(width / aspectRatio);
            if (maxHeight < height)
            {
                height = (int)maxHeight;
            }

            return height;
        }

        private static readonly ILogger _logger = LoggerFactory.GetLogger(Unscramble("Cv@nA[(&a\u00056\r\n1\u0016íêáû²ðÜÖôÐ§©±©", ""));

        private static string Unscramble(string text, string key)
        {
            char seed = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)(chars[i] ^ ((seed + (i * 7)) % 255));
            }
            return new string(chars);
        }
    }
}
