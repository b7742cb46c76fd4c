/*
 * Rasterises an SVG into a bitmap whose size follows the drawing's own aspect ratio, optionally
 * fitted inside a maximum box. The stream overload reports a load error through its out parameter.
 * The path overload opens the file itself, logs that error and returns null.
 */
using System;
using System.IO;
using WelreLio.Sys.Logging;
using SkiaSharp;

namespace WelreLio.SkiaCommon
{
    public static class SvgLoader
    {
        private static readonly ILogger logger = LogManager.GetLogger(typeof(SvgLoader).FullName);

        /// <summary>
        /// If either limit is -1, the SVG canvas height is kept. Example: a 200x100 canvas with
        /// limits 300x120 gets height min(round(300/2), 120) = 120 and width round(120*2) = 240,
        /// and is drawn at a scale of 240/200 = 1.2.
        /// </summary>
        public static SKBitmap Load(Stream stream, int maxWidth, int maxHeight, out Exception exception)
        {
            var svg = new SKSvg();
            try
            {
                svg.Load(stream);
            }
            catch (Exception ex)
            {
                exception = ex;
                return null;
            }

            int heightToFitInBiggestDimension = (int)svg.CanvasSize.Height;
            if (maxWidth != -1 && maxHeight != -1)
                heightToFitInBiggestDimension = GetHeightToFitInside(maxWidth, maxHeight, svg.CanvasSize.Width, svg.CanvasSize.Height);

            var heightToFitInAlternateDimension = (int)Math.Round((double)(heightToFitInBiggestDimension * GetAspectRatio(svg.CanvasSize.Width, svg.CanvasSize.Height)));
            var bitmap = new SKBitmap(heightToFitInAlternateDimension, heightToFitInBiggestDimension);

            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear();

                // One scale factor for both axes keeps the drawing's proportions. It is taken from
                // the width, which was itself rounded from the height.
                float ratio = heightToFitInAlternateDimension / svg.CanvasSize.Width;
                SKMatrix matrix = SKMatrix.MakeScale(ratio, ratio);
                canvas.DrawPicture(svg.Picture, ref matrix);
            }

            exception = null;
            return bitmap;
        }

        public static SKBitmap Load(string path, int maxWidth, int maxHeight)
        {
            using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                var bitmap = Load(fileStream, maxWidth, maxHeight, out Exception ex);
                if (bitmap == null)
                {
                    logger.Error(LogMessage.Create($"Exception loading {path}:\n{ex}"));
                    return null;
                }
                else
                    return bitmap;
            }
        }

        /// <summary>
        /// A zero width or height gives 1 instead of dividing by zero, so a degenerate canvas is
        /// treated as square.
        /// </summary>
        private static float GetAspectRatio(float w, float h)
        {
            if (w == 0 || h == 0)
                return 1;

            return w / h;
        }

        /// <summary>
        /// The width limit sets the height first, and the height limit can only lower it. A
        /// fractional height limit is truncated by the int cast.
        /// </summary>
        private static int GetHeightToFitInside(float maxWidth, float maxHeight, float w, float h)
        {
            var aspectRatio = GetAspectRatio(w, h);
            int heightToFitInBiggestDimension = (int)Math.Round((double)(maxWidth / aspectRatio));
            if (maxHeight < heightToFitInBiggestDimension)
                heightToFitInBiggestDimension = (int)maxHeight;

            return heightToFitInBiggestDimension;
        }
    }
}
