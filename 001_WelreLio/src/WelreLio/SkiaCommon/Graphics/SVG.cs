using System;
using System.IO;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using WelreLio.Sys.Logging;

namespace WelreLio.SkiaCommon.Graphics
{
    public static class SVG
    {
        #region Loading

        private static readonly ILogger Logger =
            LoggerFactory.GetLogger(Decrypt("\u0086±\u0085¥\u009C\u0094\u0095j%ArIFmZQ.%?v\u000C\u0010\n8\u0014ãíõå", "|\u001B»\u007FÜz\u0013Vß¡ã"));

        /// <summary>
        ///     Loads a SVG bitmap based on the <paramref name="stream" />.
        ///     On the <paramref name="preferredWidth" />, <paramref name="preferredHeight" />, you can set a preferred size for the SVG bitmap.
        ///     If the size is different from that of SVG, then the SVG bitmap will be scaled accordingly.
        /// </summary>
        public static SKBitmap LoadBitmap(Stream stream, int preferredWidth, int preferredHeight, out Exception error)
        {
            var svg = new SKSvg();

            try
            {
                svg.Load(stream);
            }
            catch (Exception e)
            {
                error = e;
                return null;
            }

            var bitmapHeight = (int) svg.CanvasSize.Height;
            if (preferredWidth != -1 && preferredHeight != -1)
                bitmapHeight = CalculateHeight(preferredWidth, preferredHeight, svg.CanvasSize.Width, svg.CanvasSize.Height);

            var bitmapWidth = (int) Math.Round(bitmapHeight * GetAspectRatio(svg.CanvasSize.Width, svg.CanvasSize.Height));

            var bitmap = new SKBitmap(
                bitmapWidth,
                bitmapHeight
            );

            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear();
                var scale = bitmapWidth / svg.CanvasSize.Width;

                var matrix = SKMatrix.CreateScale(scale, scale);
                canvas.DrawPicture(svg.Picture, ref matrix);
            }

            error = null;
            return bitmap;
        }

        /// <summary>
        ///     Loads a SVG bitmap based on the <paramref name="path" />.
        ///     On the <paramref name="preferredWidth" />, <paramref name="preferredHeight" />, you can set a preferred size for the SVG bitmap.
        ///     If the size is different from that of SVG, then the SVG bitmap will be scaled accordingly.
        /// </summary>
        public static SKBitmap LoadBitmap(string path, int preferredWidth, int preferredHeight)
        {
            using (Stream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                var bitmap = LoadBitmap(stream, preferredWidth, preferredHeight, out var error);
                if (bitmap == null)
                {
                    Logger.Error(LogMessage.Create(Decrypt("qC!, #7\n\u0002S\u0016îéëÿóÃ\u008B", "\u00169?¥¬\u0013") + path + Decrypt("|G", "\u0096~_Ñw") + $"{error}"));
                    return null;
                }

                return bitmap;
            }
        }

        private static float GetAspectRatio(float width, float height)
        {
            if (width == 0 || height == 0)
                return 1;
            return width / height;
        }

        private static int CalculateHeight(float preferredWidth, float preferredHeight, float svgWidth, float svgHeight)
        {
            var aspectRatio = GetAspectRatio(svgWidth, svgHeight);
            var height = (int) Math.Round(preferredWidth / aspectRatio);
            if (preferredHeight < height)
                height = (int) preferredHeight;

            return height;
        }

        private static string Decrypt(string text, string key)
        {
            var seed = (char) (key[0] + key[1] + key[2] + key[3]);

            var chars = text.ToCharArray();

            for (var x = 0; x < chars.Length; x++)
                chars[x] = (char) (chars[x] ^ (seed + x * 7) % 255);

            return new string(chars);
        }
        #endregion
    }
}
