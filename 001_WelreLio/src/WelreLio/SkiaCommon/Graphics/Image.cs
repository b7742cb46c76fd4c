/*
 * Loads raster images into SkiaSharp bitmaps and builds speech-bubble outline paths. LoadBitmap
 * decodes a stream through an SKCodec and turns the result upright according to the encoded
 * origin. If decoding fails, it rewinds the stream and hands it to the shared FallbackImageLoader
 * when one is set. CreateArrowBubblePath traces a rounded rectangle clockwise and inserts a
 * triangular arrow on the edge that ArrowSide selects. Log and error texts pass through Decrypt,
 * which XORs each character with a key-derived sequence.
 */
using System;
using System.IO;
using SkiaSharp;
using WelreLio.Sys.Logging;

namespace WelreLio.SkiaCommon.Graphics
{
    /// <summary>
    ///     Provides image loading and path building methods.
    /// </summary>
    public static class Image
    {
        #region Loading

        /// <summary>
        /// Created once for the class, with its name produced by Decrypt at type initialisation.
        /// </summary>
        private static readonly ILogger Logger =
            LoggerFactory.GetLogger(Decrypt("ÅðúäßÕÒ¬ç\u0083¼·\u0084¯\u009C\u0097of~9MNERo5!#?)\r\u000E\u0001", "\u0087ßàIr"));

        public delegate SKBitmap FallbackImageLoaderDelegate(Stream stream);

        /// <summary>
        /// Static and shared by every LoadBitmap call; null means a failed decode just logs and
        /// returns null.
        /// </summary>
        public static FallbackImageLoaderDelegate FallbackImageLoader = null;

        /// <summary>
        ///     Loads a bitmap from a stream, while fixing orientation images.
        ///     This automatically also disposes of the <paramref name="stream" />.
        /// </summary>
        public static SKBitmap LoadBitmap(Stream stream)
        {
            SKCodec codec = null;
            // -1 marks that no rewind position is known, so the fallback gets the stream from
            // wherever the codec left it.
            long startPosition = -1;

            try
            {
                // Recorded before SKCodec.Create reads from the stream, so the fallback can start
                // at the same offset.
                if (stream.CanSeek)
                    startPosition = stream.Position;
                codec = SKCodec.Create(stream);
                if (codec == null) //It's seemingly not a proper image.
                    throw new Exception(Decrypt("MZX&)q1,F\u0003\u0001\u0017î", "¦@\u000C;ëè\u009EPB"));

                var bitmap = SKBitmap.Decode(codec);
                if (bitmap == null) //Hopefully this doesn't happen, but if it does, then decoding has failed.
                    throw new Exception(Decrypt("âîúøýÓ\u008AØË\u009F¨¸¸·", ""));

                // Only three origins get extra work; any other origin returns the bitmap as
                // decoded.
                switch (codec.EncodedOrigin) //Not sure if we actually need anything other than rotating 180
                {
                    case SKEncodedOrigin.BottomRight:
                    {
                        using (var canvas = new SKCanvas(bitmap))
                        {
                            // Rotating about the centre keeps the drawing inside the same width
                            // and height, so the bitmap is turned upside down in place.
                            canvas.RotateDegrees(180, bitmap.Width / 2, bitmap.Height / 2);
                            // A copy is drawn because the canvas is writing into the very bitmap
                            // being read.
                            using (var copy = bitmap.Copy())
                                canvas.DrawBitmap(copy, 0, 0);
                        }

                        return bitmap;
                    }
                    case SKEncodedOrigin.RightTop:
                    {
                        // Width and height are swapped for a quarter turn; a 4x2 source gives a
                        // 2x4 target.
                        var rotated = new SKBitmap(bitmap.Height, bitmap.Width);
                        using (var surface = new SKCanvas(rotated))
                        {
                            // Translate then rotate 90 maps source (x, y) to (2 - y, x) in the 2x4
                            // example, so (0,0) lands at the top-right and (4,2) at the
                            // bottom-left.
                            surface.Translate(rotated.Width, 0);
                            surface.RotateDegrees(90);
                            surface.DrawBitmap(bitmap, 0, 0);
                        }

                        // The original is freed because the caller receives only the rotated copy.
                        bitmap.Dispose();
                        return rotated;
                    }
                    case SKEncodedOrigin.LeftBottom:
                    {
                        var rotated = new SKBitmap(bitmap.Height, bitmap.Width);
                        using (var surface = new SKCanvas(rotated))
                        {
                            // Rotating 270 after moving down by the target height maps (x, y) to
                            // (y, 4 - x) in the 2x4 example.
                            surface.Translate(0, rotated.Height);
                            surface.RotateDegrees(270);
                            surface.DrawBitmap(bitmap, 0, 0);
                        }

                        bitmap.Dispose();
                        return rotated;
                    }
                    default:
                        return bitmap;
                }
            }
            catch (Exception e)
            {
                if (FallbackImageLoader != null)
                    try
                    {
                        Logger.Warn(LogMessage.Create(Decrypt("¨\u0084\u0083\u009Bk}`rLN\u0010CQe9 ?A.\u000E\u001A\u0011æêñòéÊÏÒÙ\u008F¥°¼º\u0094Í\u0090\u008Ef*ew?CUW^2=980E\u0008\u0006\u0008èæè¶ÎÏÂÓ\u0099¬¨¯±æÃ", "çSÛÒø\u009Aä?") + e.Message));
                        // The stream is rewound only when a start position was captured and
                        // seeking still works.
                        if (startPosition >= 0 && stream.CanSeek)
                            stream.Position = startPosition;
                        // The fallback must read everything it needs before it returns, because
                        // the finally block disposes the stream right afterwards.
                        return FallbackImageLoader(stream);
                    }
                    catch (Exception e2)
                    {
                        Logger.Error(LogMessage.Create(Decrypt("\"\n\u001E\u0015âæíþÕÎËÖÝó©¬°¾\u0090É\u0084\u009F\u008Ccz4~ZJUGJ,#=z", "_ä|£\u00A0ú¥ô") + $"{e2}"));
                        return null;
                    }

                Logger.Error(LogMessage.Create(Decrypt("", "\u0014\u0081äXø") + e.Message));
                return null;
            }
            finally
            {
                // Runs on every path, fallback included, so the caller never owns the stream after
                // this call.
                codec?.Dispose();
                stream.Dispose();
            }
        }

        /// <summary>
        ///     Encrypt/decrypt the string.
        /// </summary>
        private static string Decrypt(string text, string key)
        {
            // The key needs at least four characters; their sum is cast to char, which keeps only
            // its low 16 bits.
            var seed = (char) (key[0] + key[1] + key[2] + key[3]);

            var chars = text.ToCharArray();

            for (var x = 0; x < chars.Length; x++)
                chars[x] = (char) (chars[x] ^ (seed + x * 7) % 255);

            return new string(chars);
        }

        #endregion

        #region Paths

        /// <summary>
        /// Chooses the edge that carries the arrow, and which axis arrowPosition is measured along.
        /// </summary>
        public enum ArrowSide
        {
            Top = 0,

            Bottom = 1,

            Left = 2,

            Right = 3
        }

        #endregion

        /// <summary>
        ///     Returns a rectangle based on <paramref name="rect" /> with corners rounded by <paramref name="cornerRadius" />.
        ///     <paramref name="arrowSide" /> defines on which side of the rectangle the arrow will be located.
        ///     <paramref name="arrowWidth" /> defines the width in which the arrow will be drawn.
        ///     <paramref name="arrowLength" /> defines the length of the arrow.
        ///     <paramref name="arrowPosition" /> defines the coordinate along that side at which the arrow is centred.
        /// </summary>
        public static SKPath CreateArrowBubblePath(SKRect rect, float cornerRadius, float arrowLength, float arrowWidth, float arrowPosition,
            ArrowSide arrowSide)
        {
            var path = new SKPath();

            if (arrowSide == ArrowSide.Top ||
                arrowSide == ArrowSide.Bottom)
            {
                // arrowWidth is half the arrow's base, clamped so the base fits between the
                // corners. For a width of 100 and cornerRadius 10, a requested 50 becomes 40.
                arrowWidth = Math.Min(arrowWidth, (rect.Width - cornerRadius * 2) / 2);
                // arrowPosition is then clamped to [left + 50, right - 50], which forces 50 in
                // that example, so the base never overlaps a rounded corner.
                arrowPosition = Math.Max(arrowPosition, rect.Left + cornerRadius + arrowWidth);
                arrowPosition = Math.Min(arrowPosition, rect.Right - cornerRadius - arrowWidth);
            }
            else
            {
                arrowWidth = Math.Min(arrowWidth, (rect.Height - cornerRadius * 2) / 2);
                arrowPosition = Math.Max(arrowPosition, rect.Top + cornerRadius + arrowWidth);
                arrowPosition = Math.Min(arrowPosition, rect.Bottom - cornerRadius - arrowWidth);
            }

            // The outline starts just after the top-left corner and runs clockwise: top, right,
            // bottom, then left edge.
            path.MoveTo(rect.Left + cornerRadius, rect.Top);

            if (arrowSide == ArrowSide.Top)
            {
                // Arrow points are inserted in travel order, so on the bottom and left edges they
                // run from the + side to the - side.
                path.LineTo(arrowPosition - arrowWidth, rect.Top);
                path.LineTo(arrowPosition, rect.Top - arrowLength);
                path.LineTo(arrowPosition + arrowWidth, rect.Top);
            }

            path.LineTo(rect.Right - cornerRadius, rect.Top);
            // Each ArcTo rounds the corner using the corner point as the tangent vertex and ends
            // on the next edge.
            path.ArcTo(rect.Right, rect.Top, rect.Right, rect.Top + cornerRadius, cornerRadius);

            if (arrowSide == ArrowSide.Right)
            {
                path.LineTo(rect.Right, arrowPosition - arrowWidth);
                path.LineTo(rect.Right + arrowLength, arrowPosition);
                path.LineTo(rect.Right, arrowPosition + arrowWidth);
            }

            path.LineTo(rect.Right, rect.Bottom - cornerRadius);
            path.ArcTo(rect.Right, rect.Bottom, rect.Right - cornerRadius, rect.Bottom, cornerRadius);

            if (arrowSide == ArrowSide.Bottom)
            {
                path.LineTo(arrowPosition + arrowWidth, rect.Bottom);
                path.LineTo(arrowPosition, rect.Bottom + arrowLength);
                path.LineTo(arrowPosition - arrowWidth, rect.Bottom);
            }

            path.LineTo(rect.Left + cornerRadius, rect.Bottom);
            path.ArcTo(rect.Left, rect.Bottom, rect.Left, rect.Bottom - cornerRadius, cornerRadius);

            if (arrowSide == ArrowSide.Left)
            {
                path.LineTo(rect.Left, arrowPosition + arrowWidth);
                path.LineTo(rect.Left - arrowLength, arrowPosition);
                path.LineTo(rect.Left, arrowPosition - arrowWidth);
            }

            path.LineTo(rect.Left, rect.Top + cornerRadius);
            path.ArcTo(rect.Left, rect.Top, rect.Right + cornerRadius, rect.Top, cornerRadius);

            // Closing joins the end of the last arc back to the starting point on the top edge.
            path.Close();

            return path;
        }
    }
}
