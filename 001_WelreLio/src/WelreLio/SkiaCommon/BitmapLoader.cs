/*
 * Decodes an image stream into an SKBitmap and, for three recorded orientations, redraws it
 * upright. Any decoding failure goes to the catch block, which hands the stream to the
 * caller-supplied FallbackImageLoader if one is set; otherwise it logs the error and returns null.
 * The finally block disposes the codec and the stream on every path, so the stream is only usable
 * until LoadBitmap returns. CreateBubblePath separately builds a rounded speech-bubble outline
 * with an arrow on one side.
 */
using SkiaSharp;
using System;
using System.IO;
using WelreLio.Sys.Logging;

namespace WelreLio.SkiaCommon
{
    public static class BitmapLoader
    {
        /// <summary>
        /// Takes ownership of the stream. The fallback delegate still reads it before the finally
        /// block disposes it. Returns null when both decoding and the fallback fail.
        /// </summary>
        public static SKBitmap LoadBitmap(Stream stream)
        {
            SKCodec skcodec = null;
            // -1 marks a non-seekable stream, so the catch block knows it cannot rewind before
            // calling the fallback.
            long startPosition = -1;
            try
            {
                if (stream.CanSeek)
                    startPosition = stream.Position;
                // SKCodec.Create returns null for unrecognized data, and the explicit throw sends
                // that case into the catch and fallback path.
                skcodec = (SKCodec.Create(stream));
                if (skcodec == null)
                    throw new Exception(DecodeString(".;?\u0007\nP\u001E\r¥âæöÍ",
                        "ÅaËZOB±\u001E\u0087\u000CW"));
                SKBitmap skbitmap = (SKBitmap.Decode(skcodec));
                if (skbitmap == null)
                    throw new Exception(DecodeString("8+:8.*&1 +?u7)97743",
                        "±8G6\u008F$"));

                // EncodedOrigin is the orientation stored in the image metadata. Only these three
                // rotations are corrected, and every other origin returns the bitmap as decoded.
                switch (skcodec.EncodedOrigin)
                {
                    case SKEncodedOrigin.BottomRight:  //180°
                        // The canvas draws onto the bitmap it was decoded into, so a copy is taken
                        // first. That way the unrotated source pixels are read while the canvas
                        // overwrites them, rotated 180° around the center.
                        using (SKCanvas canvas = new SKCanvas(skbitmap))
                        {
                            canvas.RotateDegrees(180, skbitmap.Width / 2, skbitmap.Height / 2);
                            using (SKBitmap copy = skbitmap.Copy())
                                canvas.DrawBitmap(copy, 0, 0);
                        }
                        return skbitmap;
                    case SKEncodedOrigin.RightTop:  //90°
                        // A quarter turn swaps the dimensions: a 400x300 decode needs a 300x400
                        // target.
                        var rotated90 = new SKBitmap(skbitmap.Height, skbitmap.Width);

                        using (SKCanvas surface = new SKCanvas(rotated90))
                        {
                            // Translating by the new width and then rotating 90° maps a source
                            // point (x, y) to (Width - y, x). With Width equal to the source
                            // height, the image exactly fills the swapped bounds.
                            surface.Translate(rotated90.Width, 0);
                            surface.RotateDegrees(90);
                            surface.DrawBitmap(skbitmap, 0, 0);
                        }
                        // The decoded bitmap is replaced by the rotated one, so it is disposed
                        // here. The codec and stream are released in finally.
                        skbitmap.Dispose();
                        return rotated90;
                    case SKEncodedOrigin.LeftBottom:  //270°
                        var rotated270 = new SKBitmap(skbitmap.Height, skbitmap.Width);

                        using (SKCanvas surface = new SKCanvas(rotated270))
                        {
                            // Translating by the new height and then rotating 270° maps a source
                            // point (x, y) to (y, Height - x), with Height equal to the source
                            // width.
                            surface.Translate(0, rotated270.Height);
                            surface.RotateDegrees(270);
                            surface.DrawBitmap(skbitmap, 0, 0);
                        }
                        skbitmap.Dispose();
                        return rotated270;
                    default:
                        break;
                }

                return skbitmap;
            }
            catch (Exception ex)
            {
                if (FallbackImageLoader != null)
                {
                    try
                    {
                        Logger.Warn(LogMessage.Create(DecodeString("8ôóëøì×Ãßß\u009F²¢ô®\u0091\u008CÐ±\u009FjavzAByZ_\")\u001F5\0\u000C\n\u0004]àþ÷¹ÔÈ\u008EÐÄ\u00A0¯¡¬¶\u0089\u0083Ô\u009Fvxxvx\u0006~_R#i<8?\u0001VS",
                            "\u001FsýèT¤¦") + ex.Message, Array.Empty<object>()), 66);
                        // Rewinds to where decoding started so the fallback sees the whole image.
                        // A non-seekable stream is passed on already partly consumed.
                        if (startPosition >= 0 && stream.CanSeek)
                            stream.Position = startPosition;
                        return FallbackImageLoader.Invoke(stream);
                    }
                    catch (Exception ex2)
                    {
                        // A failing fallback is logged with its full exception text and turned
                        // into a null result, not rethrown.
                        Logger.Error(LogMessage.Create(string.Concat(DecodeString("ØÄÀßØ\u00A0«¤\u009F°\u0085\u008C\u0097µnikso\u0004_ZK%0n0$\0\u000F\u0001\u000C\u0016éã´",
                            "\u0002w§}n*b\u0080õòU&2X\r"), $"{ex2}"), Array.Empty<object>()), 69);
                        return null;
                    }
                }
                Logger.Error(LogMessage.Create(DecodeString("FwJK\u0011TP')t4\u0004I\u0019\u001A\u001Fâé³üÀÁÃÓÙêë\u0094¸\u008C\u008B\u008C\u0094\u009FoB\u007FxGBbZ]'/#x7\u0007\u001ET\u0015íý°õûÀÂ\u0093É¤¼º¦óÄ®\u008A\u009Adx{\u007FrJ\u000B",
                    "PÀÈ;\u0003") + ex.Message, Array.Empty<object>()), 73);
                return null;
            }
            finally
            {
                skcodec?.Dispose();
                stream.Dispose();
            }
        }

        /// <summary>
        /// Traces a clockwise outline from the top-left, inserting a triangular arrow on the chosen
        /// side. First the arrow is clamped to fit between the corner arcs. For example, with a
        /// width of 100 from left 0, radius 10 and half-width 60, the half-width becomes min(60,
        /// 40) = 40. A requested center of 5 becomes max(5, 50) = 50, then min(50, 100 - 10 - 40 =
        /// 50) = 50.
        /// </summary>
        public static SKPath CreateBubblePath(SKRect rect,
            float cornerRadius, float arrowHeight, float arrowHalfWidth, float arrowCenter,
            ArrowPosition position)
        {
            SKPath skpath = new SKPath();
            if (position == ArrowPosition.Top ||
                position == ArrowPosition.Bottom)
            {
                arrowHalfWidth = Math.Min(arrowHalfWidth, (rect.Width - cornerRadius * 2) / 2);
                arrowCenter = Math.Max(arrowCenter, rect.Left + cornerRadius + arrowHalfWidth);
                arrowCenter = Math.Min(arrowCenter, rect.Right - cornerRadius - arrowHalfWidth);
            }
            else
            {
                arrowHalfWidth = Math.Min(arrowHalfWidth, (rect.Height - cornerRadius * 2) / 2);
                arrowCenter = Math.Max(arrowCenter, rect.Top + cornerRadius + arrowHalfWidth);
                arrowCenter = Math.Min(arrowCenter, rect.Bottom - cornerRadius - arrowHalfWidth);
            }
            skpath.MoveTo(rect.Left + cornerRadius, rect.Top);
            if (position == ArrowPosition.Top)
            {
                skpath.LineTo(arrowCenter - arrowHalfWidth, rect.Top);
                // The tip sits arrowHeight outside the rectangle edge, and the Right, Bottom and
                // Left branches below follow the same rule.
                skpath.LineTo(arrowCenter, rect.Top - arrowHeight);
                skpath.LineTo(arrowCenter + arrowHalfWidth, rect.Top);
            }
            skpath.LineTo(rect.Right - cornerRadius, rect.Top);
            // This ArcTo overload rounds the corner at (x1, y1) with the given radius, tangent to
            // the line toward (x2, y2).
            skpath.ArcTo(rect.Right, rect.Top, rect.Right, rect.Top + cornerRadius, cornerRadius);
            if (position == ArrowPosition.Right)
            {
                skpath.LineTo(rect.Right, arrowCenter - arrowHalfWidth);
                skpath.LineTo(rect.Right + arrowHeight, arrowCenter);
                skpath.LineTo(rect.Right, arrowCenter + arrowHalfWidth);
            }
            skpath.LineTo(rect.Right, rect.Bottom - cornerRadius);
            skpath.ArcTo(rect.Right, rect.Bottom, rect.Right - cornerRadius, rect.Bottom, cornerRadius);
            if (position == ArrowPosition.Bottom)
            {
                skpath.LineTo(arrowCenter + arrowHalfWidth, rect.Bottom);
                skpath.LineTo(arrowCenter, rect.Bottom + arrowHeight);
                skpath.LineTo(arrowCenter - arrowHalfWidth, rect.Bottom);
            }
            skpath.LineTo(rect.Left + cornerRadius, rect.Bottom);
            skpath.ArcTo(rect.Left, rect.Bottom,
                rect.Left, rect.Bottom - cornerRadius, cornerRadius);
            if (position == ArrowPosition.Left)
            {
                skpath.LineTo(rect.Left, arrowCenter + arrowHalfWidth);
                skpath.LineTo(rect.Left - arrowHeight, arrowCenter);
                skpath.LineTo(rect.Left, arrowCenter - arrowHalfWidth);
            }
            skpath.LineTo(rect.Left, rect.Top + cornerRadius);
            skpath.ArcTo(rect.Left, rect.Top,
                rect.Right + cornerRadius, rect.Top, cornerRadius);

            // Close adds the closing segment back to the MoveTo start point.
            skpath.Close();
            return skpath;
        }

        /// <summary>
        /// XORs each character with the sum of the key's first four characters plus 7 per index,
        /// taken mod 255. The key therefore needs at least four characters, and applying the same
        /// key twice restores the input.
        /// </summary>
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
            LoggerFactory.GetLogger(DecodeString("§\u0092gKbvwK\u0002`Q()\u000C90\t\u0004\u001CWÓìçôÉ×ÃÝÑË¯¨§",
            "âúÞ7\u001D\u008Eùê"));

        /// <summary>
        /// This is public and mutable. Null means failures are only logged and LoadBitmap returns
        /// null.
        /// </summary>
        public static FallbackImageLoaderDelegate FallbackImageLoader = null;

        public delegate SKBitmap FallbackImageLoaderDelegate(Stream stream);

        public enum ArrowPosition
        {
            Top = 0,
            Bottom = 1,
            Left = 2,
            Right = 3,
        }
    }
}
