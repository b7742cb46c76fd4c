using SkiaSharp;
using SkiaSharp.Extended.Svg;
using System;
using System.IO;
using WelreLio.Sys.Logging;

namespace WelreLio.SkiaCommon;

/// <summary>
/// This class contains image processing extensions.
/// </summary>
public static class SvgExtensions
{
    /// The logger.
    private static readonly ILogger Logger = LoggerFactory.GetLogger(DecodeString("\x0013\0E\0\u009b簿鿬麛܌骽یۧൖ覯ᡫ俒改顽攣缗ׄᥣ鉢戂麽櫴馦롒ฎ뺄ᕅസ䢱\u2afeᨿ꾖雗긇叀跢祵", "¼\u0094¨M\">Ë"));

    /// <summary>
    /// Draws an SVG to a <see cref="SKBitmap" />.
    /// </summary>
    /// <param name="stream">The SVG stream.</param>
    /// <param name="scaleWidthToPixels">
    /// The width in pixels to scale the image to. If this is <code>-1</code>, the native width
    /// is used.
    /// </param>
    /// <param name="scaleHeightToPixels">
    /// The height in pixels to scale the image to. If this is <code>-1</code>, the native
    /// height is used.
    /// </param>
    /// <param name="exception">An <see cref="Exception" /> if there is an error loading the image data.</param>
    /// <returns>The <see cref="SKBitmap" /> of the image at the given size, or <code>null</code> if an error occurred.</returns>
    public static SKBitmap SvgToBitmap(Stream stream, int scaleWidthToPixels, int scaleHeightToPixels, out Exception exception)
    {
        SKSvg svg = new SKSvg();

        try
        {
            svg.Load(stream);
        }
        catch (Exception ex) // Native error loading the image data
        {
            exception = ex;
            return null;
        }

        int height = (int)svg.CanvasSize.Height;

        if (scaleWidthToPixels != -1 && scaleHeightToPixels != -1)
        {
            height = GetFittingHeight(scaleWidthToPixels, scaleHeightToPixels, svg.CanvasSize.Width, svg.CanvasSize.Height);
        }

        int width = (int)Math.Round(height * GetRatio(svg.CanvasSize.Width, svg.CanvasSize.Height));
        SKBitmap bitmap = new SKBitmap(width, height, false);

        using (SKCanvas canvas = new SKCanvas(bitmap))
        {
            canvas.Clear();

            float scale = width / svg.CanvasSize.Width;
            SKMatrix matrix = SKMatrix.CreateScale(scale, scale);

            canvas.DrawPicture(svg.Picture, ref matrix);
        }

        exception = null;

        return bitmap;
    }

    /// <summary>
    /// Draws an SVG to a <see cref="SKBitmap" />.
    /// </summary>
    /// <param name="filename">The SVG filename.</param>
    /// <param name="scaleWidthToPixels">
    /// The width in pixels to scale the image to. If this is <code>-1</code>, the native width
    /// is used.
    /// </param>
    /// <param name="scaleHeightToPixels">
    /// The height in pixels to scale the image to. If this is <code>-1</code>, the native
    /// height is used.
    /// </param>
    /// <returns>The <see cref="SKBitmap" /> of the image at the given size, or <code>null</code> if an error occurred.</returns>
    public static SKBitmap SvgToBitmap(string filename, int scaleWidthToPixels, int scaleHeightToPixels)
    {
        using (var fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
        {
            SKBitmap bitmap = SvgToBitmap(fileStream, scaleWidthToPixels, scaleHeightToPixels, out var exception);

            if (bitmap == null)
            {
                Logger.Error(LogMessage.Create(string.Concat(DecodeString("", "ÀÀÂÇ¾ÅÊÁÆÆÌ½Â¿½¾Ë"), filename, DecodeString("úÍ", ";9¥¦ß\u000C"), $"{exception}")), 39);
                return null;
            }

            return bitmap;
        }
    }

    /// <summary>
    /// Gets the ratio between width and height
    /// </summary>
    /// <param name="x">Number 1</param>
    /// <param name="y">Number 2</param>
    /// <returns>The ratio</returns>
    private static float GetRatio(float x, float y)
    {
        if (x == 0 || y == 0)
        {
            return 1;
        }

        return x / y;
    }

    /// <summary>
    /// Gets the height of an image with a given ratio at a given width, capped at a maximum height
    /// </summary>
    /// <param name="x">Width</param>
    /// <param name="y">Maximum height</param>
    /// <param name="w">Ratio width</param>
    /// <param name="h">Ratio height</param>
    /// <returns>The height for an image with that ratio at the given width, no larger than the maximum height</returns>
    private static int GetFittingHeight(float x, float y, float w, float h)
    {
        var ratio = GetRatio(w, h);
        var height = (int)Math.Round(x / ratio);

        if (y < height)
        {
            height = (int)y;
        }

        return height;
    }

    private static string DecodeString(string text, string key)
    {
        char seed = (char)(key[0] + key[1] + key[2] + key[3]);
        char[] chars = text.ToCharArray();

        for (int i = 0; i < chars.Length; i++)
        {
            chars[i] = (char)(chars[i] ^ (((seed + (i * 7)) % 255)));
        }

        return new string(chars);
    }
}
