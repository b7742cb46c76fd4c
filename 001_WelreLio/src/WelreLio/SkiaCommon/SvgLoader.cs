/*
 * Rasterizes an SVG into an SKBitmap, either at its own size or fitted within maximum bounds while
 * keeping its aspect ratio. The stream overload reports parse failures through an out parameter.
 * The file overload opens the file, logs those failures and returns null.
 */
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using System;
using System.IO;
using WelreLio.Sys.Logging;

namespace WelreLio.SkiaCommon
{
    public static class SvgLoader
    {
        /// <summary>
        /// Passing -1 for either maximum disables fitting, and the SVG canvas height is used. The
        /// stream is not disposed here.
        /// </summary>
        public static SKBitmap LoadSvg(Stream stream,
            int maxWidth, int maxHeight,
            out Exception ex)
        {
            var svg = new SKSvg();

            try
            {
                svg.Load(stream);
            }
            catch (Exception exx)
            {
                ex = exx;
                return null;
            }

            var height = (int)svg.CanvasSize.Height;
            if (maxWidth != -1 && maxHeight != -1)
                height = FitHeight(maxWidth,
                    maxHeight, svg.CanvasSize.Width, svg.CanvasSize.Height);

            // Width follows from the height and the aspect ratio. For a 200x100 canvas fitted into
            // 300x120, FitHeight gives round(300 / 2) = 150, capped to 120, so the width is 240.
            var width = (int)Math.Round(height * GetAspectRatio(svg.CanvasSize.Width, svg.CanvasSize.Height));
            var bmp = new SKBitmap(width, height);
            using (var canvas = new SKCanvas(bmp))
            {
                canvas.Clear();
                // One scale taken from the width is used for both axes, so the drawing stays
                // undistorted.
                var scale = (width / svg.CanvasSize.Width);
                var matrix = SKMatrix.CreateScale(scale, scale);

                canvas.DrawPicture(svg.Picture, ref matrix);
            }
            ex = null;
            return bmp;
        }

        public static SKBitmap LoadSvg(string filename,
            int maxWidth, int maxHeight)
        {
            // A missing or unreadable file throws from the FileStream constructor. That exception
            // propagates, because only parse failures are turned into null.
            using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                var bmp = LoadSvg(stream, maxWidth, maxHeight, out Exception ex);
                if (bmp == null)
                {
                    Logger.Error(LogMessage.Create(string.Concat(DecodeString("ÚÞÎÑË¶\u00A0¿¹þ\u0089\u0083\u0092\u009Ekgw7",
                        "_-ef./-b.bc|"), filename, DecodeString("ëÒ", "0\u0006§óÏÂ{ÈÝÆ"), $"{ex}"), Array.Empty<object>()), 39);
                    return null;
                }
                return bmp;
            }
        }

        private static float GetAspectRatio(float width, float height)
        {
            // A zero dimension yields 1 instead of dividing by zero.
            if (width == 0 || height == 0)
                return 1;
            return width / height;
        }

        /// <summary>
        /// Returns the height that fits the maximum width at the source aspect ratio, capped at the
        /// maximum height.
        /// </summary>
        private static int FitHeight(float maxWidth,
            float maxHeight, float width, float height)
        {
            var scale = GetAspectRatio(width, height);
            var newWidth = (int)Math.Round(maxWidth / scale);
            if (maxHeight < newWidth)
                newWidth = (int)maxHeight;
            return newWidth;
        }

        private static string DecodeString(string text, string key)
        {
            char c = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] array = text.ToCharArray();
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = (char)(array[i] ^ (c + i * 7) % 255);
            }
            return new string(array);
        }

        private static readonly ILogger Logger =
            LoggerFactory.GetLogger(DecodeString("¼\u0087\u0093¿wmzt\u000F{D_\\\u0007$?4\u000F\t@&\näÆþùûÃß", "\u0095\u009B«\u000CõZÞQé "));
    }
}
