using SkiaSharp;
using System;
using System.IO;
using WelreLio.Sys;
using WelreLio.Sys.Logging;

namespace WelreLio.SkiaCommon;

/// <summary>
/// This class contains image processing extensions.
/// </summary>
public static class ImageExtensions
{
    ///  The logger.
    private static readonly ILogger Logger = LoggerFactory.GetLogger(DecodeString("ØûÿãÚÎßÓê\u0098¹°\u0081¤\u0081\u0098\u0091ke<JKNO`H*&8,6\u0003\u001E", "±Rã¤h¯\u008E\u0081Î"));

    /// <summary>
    /// A fallback image decoder for platforms that require it (e.g. iOS)
    /// This will be called every time DecodeFromStreamToSkBitmap fails, and can be set up in the runtime app to use other decoders
    /// The compiled app is supposed to be showing whether this is set up correctly at startup, and should tell users of platform-limited functions about the missing feature
    /// </summary>
    [UmbraPreserve]
    public static FallbackImageLoaderDelegate FallbackImageLoader;

    /// <summary>
    /// A delegate that defines a fallback image loader method for platforms that require it (e.g. iOS).
    /// </summary>
    /// <param name="stream">A stream of image data</param>
    /// <returns>A decoded image</returns>
    public delegate SKBitmap FallbackImageLoaderDelegate(Stream stream);

    /// <summary>
    /// The side of the rectangle on which the arrow of a callout path is drawn.
    /// </summary>
    public enum ArrowSide
    {
        Top = 0,
        Bottom = 1,
        Left = 2,
        Right = 3,
    }

    /// <summary>
    /// Decodes <paramref name="stream" /> into a <see cref="SKBitmap" />.
    /// Applies orientation fixing if <see cref="SKCodec.EncodedOrigin" /> suggests it.
    /// </summary>
    /// <param name="stream">A stream of image data</param>
    /// <returns>A decoded image</returns>
    public static SKBitmap DecodeFromStreamToSkBitmap(Stream stream)
    {
        SKCodec codec = null;
        long startPosition = -1;
        try
        {
            if (stream.CanSeek)
                startPosition = stream.Position;
            codec = SKCodec.Create(stream);
            if (codec == null)
            {
                throw new Exception(DecodeString("´±\u0081\u0089\u0090Úkz0ykI@", "1\u0088WÆP"));
            }

            SKBitmap bitmap = SKBitmap.Decode(codec);
            if (bitmap == null)
            {
                throw new Exception(DecodeString("~J^\\YOf$'{\u000C\u001C\u001C\u001B", "Qx\u0089È\u0010n"));
            }

            SKEncodedOrigin origin = codec.EncodedOrigin;
            switch (origin)
            {
                case SKEncodedOrigin.BottomRight:
                    {
                        // image is rotated 180 degrees, rotate it back in place
                        using (SKCanvas canvas = new SKCanvas(bitmap))
                        {
                            canvas.RotateDegrees(180, bitmap.Width / 2f, bitmap.Height / 2f);
                            using (SKBitmap copy = bitmap.Copy())
                                canvas.DrawBitmap(copy, 0, 0);
                        }
                        return bitmap;
                    }
                case SKEncodedOrigin.RightTop:
                    {
                        // image is rotated 270 degrees
                        SKBitmap rotated = new SKBitmap(bitmap.Height, bitmap.Width, false);
                        using (SKCanvas canvas = new SKCanvas(rotated))
                        {
                            canvas.Translate(rotated.Width, 0);
                            canvas.RotateDegrees(90);
                            canvas.DrawBitmap(bitmap, 0, 0);
                        }
                        bitmap.Dispose();
                        return rotated;
                    }
                case SKEncodedOrigin.LeftBottom:
                    {
                        // image is rotated 90 degrees
                        SKBitmap rotated = new SKBitmap(bitmap.Height, bitmap.Width, false);
                        using (SKCanvas canvas = new SKCanvas(rotated))
                        {
                            canvas.Translate(0, rotated.Height);
                            canvas.RotateDegrees(270);
                            canvas.DrawBitmap(bitmap, 0, 0);
                        }
                        bitmap.Dispose();
                        return rotated;
                    }
                default:
                    return bitmap; // Orientation is normal
            }
        }
        catch (Exception ex) // SkiaSharp failed to decode the stream. Try fallback
        {
            if (FallbackImageLoader != null)
            {
                try
                {
                    Logger.Warn(LogMessage.Create(DecodeString("\"\u001E\u0005\u001D\u0012öùýõÅ\u0089ÄØ\u009E°¿¶ú§\u0089\u0083\u009A\u009FdoxSLIHSq+*6<\u0012G\n\0\u0019£þþ¸úÞÎÑË¶\u00A0¿¹þ\u0081\u0099\u0081\u0093ln0DuLM\u0013V.)+l}", "Ҵ瓺ن\uf0c1") + ex.Message), 70);
                    if (startPosition >= 0 && stream.CanSeek)
                        stream.Position = startPosition;
                    return FallbackImageLoader(stream);
                }
                catch (Exception fallbackException) // Fallback failed
                {
                    Logger.Error(LogMessage.Create(string.Concat(DecodeString("s]/&39<\r$\u0019\u001AåìÜøÿÁÉÁ\u009Aµ\u00A0½³ªÄ\u008E\u008A\u009Adx{\u007FrJ\u000B", ")Ä&!îvtê~\u0017"), $"{fallbackException}")), 73);
                    return null;
                }
            }

            Logger.Error(LogMessage.Create(DecodeString("ËôÏÌ\u0094×\u00AD¨´÷±\u0083Ì\u009A\u0097cnu7xDE__%fo\u0010<\u0008\u0007\u0010\u0018ãìÇøýÄÏý×Þ¢¨¦û\u008A\u0088\u0083×\u0090iy4yGL^\u0017M 8&*OH*\u000E\u001EáûæðÏÉ\u008E", "혼\ue1c9아錾") + ex.Message), 77);
            return null;
        }
        finally
        {
            codec?.Dispose();
            stream.Dispose();
        }
    }

    private static string DecodeString(string text, string key)
    {
        char seed = (char)(key[0] + key[1] + key[2] + key[3]);
        char[] chars = text.ToCharArray();

        for (int i = 0; i < chars.Length; i++)
        {
            chars[i] = (char)(chars[i] ^ (seed + (i * 7)) % 255);
        }

        return new string(chars);
    }

    public static SKPath CreateCalloutPath(SKRect rect, float cornerRadius, float arrowLength, float arrowHalfWidth, float arrowCenter, ArrowSide arrowSide)
    {
        SKPath path = new SKPath();

        if (arrowSide == ArrowSide.Top || arrowSide == ArrowSide.Bottom)
        {
            arrowHalfWidth = Math.Min(arrowHalfWidth, (rect.Width - (cornerRadius * 2)) / 2);
            arrowCenter = Math.Max(arrowCenter, rect.Left + cornerRadius + arrowHalfWidth);
            arrowCenter = Math.Min(arrowCenter, rect.Right - cornerRadius - arrowHalfWidth);
        }
        else
        {
            arrowHalfWidth = Math.Min(arrowHalfWidth, (rect.Height - (cornerRadius * 2)) / 2);
            arrowCenter = Math.Max(arrowCenter, rect.Top + cornerRadius + arrowHalfWidth);
            arrowCenter = Math.Min(arrowCenter, rect.Bottom - cornerRadius - arrowHalfWidth);
        }

        path.MoveTo(rect.Left + cornerRadius, rect.Top);

        if (arrowSide == ArrowSide.Top)
        {
            path.LineTo(arrowCenter - arrowHalfWidth, rect.Top);
            path.LineTo(arrowCenter, rect.Top - arrowLength);
            path.LineTo(arrowCenter + arrowHalfWidth, rect.Top);
        }

        path.LineTo(rect.Right - cornerRadius, rect.Top);
        path.ArcTo(rect.Right, rect.Top, rect.Right, rect.Top + cornerRadius, cornerRadius);

        if (arrowSide == ArrowSide.Right)
        {
            path.LineTo(rect.Right, arrowCenter - arrowHalfWidth);
            path.LineTo(rect.Right + arrowLength, arrowCenter);
            path.LineTo(rect.Right, arrowCenter + arrowHalfWidth);
        }

        path.LineTo(rect.Right, rect.Bottom - cornerRadius);
        path.ArcTo(rect.Right, rect.Bottom, rect.Right - cornerRadius, rect.Bottom, cornerRadius);

        if (arrowSide == ArrowSide.Bottom)
        {
            path.LineTo(arrowCenter + arrowHalfWidth, rect.Bottom);
            path.LineTo(arrowCenter, rect.Bottom + arrowLength);
            path.LineTo(arrowCenter - arrowHalfWidth, rect.Bottom);
        }

        path.LineTo(rect.Left + cornerRadius, rect.Bottom);
        path.ArcTo(rect.Left, rect.Bottom, rect.Left, rect.Bottom - cornerRadius, cornerRadius);

        if (arrowSide == ArrowSide.Left)
        {
            path.LineTo(rect.Left, arrowCenter + arrowHalfWidth);
            path.LineTo(rect.Left - arrowLength, arrowCenter);
            path.LineTo(rect.Left, arrowCenter - arrowHalfWidth);
        }

        path.LineTo(rect.Left, rect.Top + cornerRadius);
        path.ArcTo(rect.Left, rect.Top, rect.Right + cornerRadius, rect.Top, cornerRadius);
        path.Close();

        return path;
    }
}
