using SkiaSharp;
using System;
using System.IO;
using WelreLio.Sys;
using WelreLio.Sys.Logging;

namespace WelreLio.Imaging
{
    /// <summary>
    /// Provides a utility class for handling Image Types
    /// </summary>
    public static class ImageUtility
    {
        /// <summary>
        /// Delegate to a method that is responsible for loading an image using a different method when the default image loader fails
        /// </summary>
        /// <param name="stream">The stream to load from.</param>
        public delegate SKBitmap FallbackImageLoaderDelegate(Stream stream);

        /// <summary>
        /// Reference to the image Logger
        /// </summary>
        private static readonly ILogger _logger =
           LoggerFactory.GetLogger(Unscramble("ØûÿãÚÎßÓê\u0098¹°\u0081¤\u0081\u0098\u0091ke<JKNO`H*&8,6\u0003\u001E", "]s?|\\ý\u0095Cá\u001AÚÀ<ì9"));

        /// <summary>
        /// When populated, if a call to LoadFromStream fails, we fallback to this method
        /// </summary>
        [UmbraPreserve]
        public static FallbackImageLoaderDelegate FallbackImageLoader = null;

        /// <summary>
        /// Loads a <see cref="SKBitmap"/> from a stream and switches between the different
        /// orientations that are found in the Skia Encoded Origin enum to rotate the
        /// image if necessary
        /// </summary>
        /// <param name="stream">The stream to load from.</param>
        public static SKBitmap LoadFromStream(Stream stream)
        {
            SKCodec codec = null;
            long startPosition = -1;
            try
            {
                if (stream.CanSeek)
                    startPosition = stream.Position;
                codec = SKCodec.Create(stream);

                if (codec is null)
                {
                    throw new Exception(Unscramble("µ²\u0080\u008E\u0091Ùh{/xhHG", "ée«ÛbäçÕ,·"));
                }

                SKBitmap bitmap = SKBitmap.Decode(codec);

                if (bitmap is null)
                {
                    throw new Exception(Unscramble(string.Empty, "\u00058¿ëNüHÛ³¼"));
                }

                switch (codec.EncodedOrigin)
                {
                    case SKEncodedOrigin.BottomRight:
                        using (SKCanvas canvas = new SKCanvas(bitmap))
                        {
                            canvas.RotateDegrees(180f, bitmap.Width / 2, bitmap.Height / 2);
                            using (SKBitmap copy = bitmap.Copy())
                                canvas.DrawBitmap(copy, 0, 0);
                        }

                        return bitmap;

                    case SKEncodedOrigin.RightTop:
                        SKBitmap rotated = new SKBitmap(bitmap.Height, bitmap.Width, false);
                        using (SKCanvas canvas = new SKCanvas(rotated))
                        {
                            canvas.Translate(rotated.Width, 0);
                            canvas.RotateDegrees(90);
                            canvas.DrawBitmap(bitmap, 0, 0);
                        }

                        bitmap.Dispose();
                        return rotated;

                    case SKEncodedOrigin.LeftBottom:
                        rotated = new SKBitmap(bitmap.Height, bitmap.Width, false);
                        using (SKCanvas canvas = new SKCanvas(rotated))
                        {
                            canvas.Translate(0, rotated.Height);
                            canvas.RotateDegrees(270);
                            canvas.DrawBitmap(bitmap, 0, 0);
                        }

                        bitmap.Dispose();
                        return rotated;

                    default:
                        return bitmap;
                }
            }
            catch (Exception ex)
            {
                if (FallbackImageLoader != null)
                {
                    try
                    {
                        _logger.Warn(LogMessage.Create(Unscramble("ÜÐß×Ô°³§»»Ã\u009E\u009EØutk5ZBF]Z^%&\u001D6\u0003\u000E\u0015;\u0011äèöè\u0081ÌÚÓ\u009D°¤ò¼\u0098\u0084\u008B\u0085\u0088md|9DR\\\\R$j\u000236\u0007M\u0018\u0014ãíª·", "") + ex.Message));
                        if (startPosition >= 0 && stream.CanSeek)
                            stream.Position = startPosition;
                        return FallbackImageLoader(stream);
                    }
                    catch (Exception er)
                    {
                        _logger.Error(LogMessage.Create(Unscramble("@lxw@HS\\w(-4?-\u0007\u000E\u0012\u0018ö«æñÒÂÙ\u0095Ù»©´¨«\u008F\u0082\u009AÛ", ")~\u0094ÉðËðr") + $"{er}"));
                        return null;
                    }
                }
                else
                {
                    _logger.Error(LogMessage.Create(Unscramble("rCFW\u001D($3=@\u0008\u0008U\u0015îëöý¿ÀÌÝ×§\u00ADþ÷\u0098\u0084\u0080\u009F\u0098cj{^sDKVv.)+3/D\u0003\u0013\n\u00A0éáá¼ÁÏÔÖ\u009Fµ¨\u00A0®\u0092ÇÐ²\u0086ehdoKF^\u0017", "Ó\u0004Sõòª\u001E") + ex.Message));
                    return null;
                }
            }
            finally
            {
                codec?.Dispose();
                stream.Dispose();
            }
        }

        /// <summary>
        /// Get a path for displaying the image as a speech bubble
        /// </summary>
        /// <param name="rect">The area containing the bubble</param>
        /// <param name="cornerRadius">The corner radius</param>
        /// <param name="bubbleSize">The size of the speach bubble "pointer" e.g. the talking bit</param>
        /// <param name="bubbleHalfWidth">Half the width of the bubble "pointer" where it meets the edge</param>
        /// <param name="bubblePosition">The center point of the bubble "pointer", an x coordinate for bottom and top bubbles, and a y coordinate for left and right</param>
        /// <param name="bubbleDirection">The bubble direction</param>
        /// <returns>A path for use with a skia canvas</returns>
        public static SKPath GetSpeechBubblePath(SKRect rect, float cornerRadius, float bubbleSize, float bubbleHalfWidth, float bubblePosition, BubbleDirection bubbleDirection)
        {
            SKPath path = new SKPath();
            if (bubbleDirection == BubbleDirection.Top || bubbleDirection == BubbleDirection.Bottom)
            {
                bubbleHalfWidth = Math.Min(bubbleHalfWidth, (rect.Width - (cornerRadius * 2)) / 2);
                bubblePosition = Math.Max(bubblePosition, rect.Left + cornerRadius + bubbleHalfWidth);
                bubblePosition = Math.Min(bubblePosition, rect.Right - cornerRadius - bubbleHalfWidth);
            }
            else
            {
                bubbleHalfWidth = Math.Min(bubbleHalfWidth, (rect.Height - (cornerRadius * 2)) / 2);
                bubblePosition = Math.Max(bubblePosition, rect.Top + cornerRadius + bubbleHalfWidth);
                bubblePosition = Math.Min(bubblePosition, rect.Bottom - cornerRadius - bubbleHalfWidth);
            }

            path.MoveTo(rect.Left + cornerRadius, rect.Top);

            if (bubbleDirection == BubbleDirection.Top)
            {
                path.LineTo(bubblePosition - bubbleHalfWidth, rect.Top);
                path.LineTo(bubblePosition, rect.Top - bubbleSize);
                path.LineTo(bubblePosition + bubbleHalfWidth, rect.Top);
            }

            path.LineTo(rect.Right - cornerRadius, rect.Top);
            path.ArcTo(rect.Right, rect.Top, rect.Right, rect.Top + cornerRadius, cornerRadius);

            if (bubbleDirection == BubbleDirection.Right)
            {
                path.LineTo(rect.Right, bubblePosition - bubbleHalfWidth);
                path.LineTo(rect.Right + bubbleSize, bubblePosition);
                path.LineTo(rect.Right, bubblePosition + bubbleHalfWidth);
            }

            path.LineTo(rect.Right, rect.Bottom - cornerRadius);
            path.ArcTo(rect.Right, rect.Bottom, rect.Right - cornerRadius, rect.Bottom, cornerRadius);

            if (bubbleDirection == BubbleDirection.Bottom)
            {
                path.LineTo(bubblePosition + bubbleHalfWidth, rect.Bottom);
                path.LineTo(bubblePosition, rect.Bottom + bubbleSize);
                path.LineTo(bubblePosition - bubbleHalfWidth, rect.Bottom);
            }

            path.LineTo(rect.Left + cornerRadius, rect.Bottom);
            path.ArcTo(rect.Left, rect.Bottom, rect.Left, rect.Bottom - cornerRadius, cornerRadius);

            if (bubbleDirection == BubbleDirection.Left)
            {
                path.LineTo(rect.Left, bubblePosition + bubbleHalfWidth);
                path.LineTo(rect.Left - bubbleSize, bubblePosition);
                path.LineTo(rect.Left, bubblePosition - bubbleHalfWidth);
            }

            path.LineTo(rect.Left, rect.Top + cornerRadius);
            path.ArcTo(rect.Left, rect.Top, rect.Right + cornerRadius, rect.Top, cornerRadius);
            path.Close();

            return path;
        }

        /// <summary>
        /// Specifies the direction that a bubble points in
        /// </summary>
        public enum BubbleDirection
        {
            Top = 0,
            Bottom = 1,
            Left = 2,
            Right = 3
        }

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
