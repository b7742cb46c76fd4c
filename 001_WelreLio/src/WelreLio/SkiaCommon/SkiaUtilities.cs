/*
 * Decodes an image stream into a bitmap with SkiaSharp and turns it upright for three encoded
 * orientations. When the Skia decode throws or yields null, the stream is handed to a replaceable
 * fallback loader instead. Failures on either path are logged and end in null, and the stream is
 * disposed on every path, including after the fallback has returned.
 */
using System;
using System.IO;
using SkiaSharp;
using WelreLio.Sys.Logging;

namespace WelreLio.SkiaCommon
{
    public static class SkiaUtilities
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(typeof(SkiaUtilities).FullName);

        /// <summary>
        /// The caller gives up ownership of the stream: it is disposed in the finally block, so
        /// FallbackImageLoader must finish reading it before it returns. Any origin other than the
        /// three handled is returned as decoded.
        /// </summary>
        public static SKBitmap LoadImageFromStream(Stream stream)
        {
            SKCodec codec = null;
            // -1 marks a stream that cannot seek, so no rewind is attempted before the fallback.
            long startPosition = -1;

            try
            {
                if (stream.CanSeek)
                    startPosition = stream.Position;
                codec = SKCodec.Create(stream);
                if (codec == null)
                    throw new Exception("codec is null");

                var bitmap = SKBitmap.Decode(codec);
                if (bitmap == null)
                    throw new Exception("bitmap is null");

                switch (codec.EncodedOrigin)
                {
                    case SKEncodedOrigin.BottomRight: //rotate 180
                        {
                            // The bitmap is rotated in place about its centre. Drawing a copy
                            // rather than the bitmap itself leaves the source pixels unchanged
                            // while the target pixels are overwritten.
                            using (var surface = new SKCanvas(bitmap))
                            {
                                surface.RotateDegrees(180, bitmap.Width / 2, bitmap.Height / 2);
                                using (var copy = bitmap.Copy())
                                    surface.DrawBitmap(copy, 0, 0);
                            }
                            return bitmap;
                        }
                    case SKEncodedOrigin.RightTop: //rotate 90
                        {
                            // Width and height swap, so a 400x300 bitmap becomes 300x400.
                            // Translating by the new width before the 90 degree turn brings the
                            // image back into view.
                            var rotated = new SKBitmap(bitmap.Height, bitmap.Width);
                            using (var surface = new SKCanvas(rotated))
                            {
                                surface.Translate(rotated.Width, 0);
                                surface.RotateDegrees(90);
                                surface.DrawBitmap(bitmap, 0, 0);
                            }
                            // The decoded bitmap is freed once it has been drawn, because only the
                            // rotated one is returned.
                            bitmap.Dispose();
                            return rotated;
                        }
                    case SKEncodedOrigin.LeftBottom: //rotate -90
                        {
                            var rotated = new SKBitmap(bitmap.Height, bitmap.Width);
                            using (var surface = new SKCanvas(rotated))
                            {
                                // Translating by the new height before the 270 degree turn keeps
                                // the image in view when turning the other way.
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
            catch (Exception ex)
            {
                // Any exception from the Skia path arrives here, including the two thrown above
                // for null results.
                if (FallbackImageLoader != null)
                {
                    try
                    {
                        logger.Info(LogMessage.Create("Attempting to use FallbackImageLoader due to exception during Skia load: " + ex.Message));
                        // The stream may already be partly read by the failed Skia attempt; a
                        // seekable stream that Skia left open is rewound to where it started.
                        if (startPosition >= 0 && stream.CanSeek)
                            stream.Position = startPosition;
                        return FallbackImageLoader(stream);
                    }
                    catch (Exception ex2)
                    {
                        logger.Error(LogMessage.Create($"FallbackImageLoader threw exception {ex2}"));
                        return null;
                    }
                }
                else
                {
                    logger.Error(LogMessage.Create("Skia load of image failed. FallbackImageLoader has not been setup. Exception " + ex.Message));
                    return null;
                }
            }
            finally
            {
                codec?.Dispose();
                stream.Dispose();
            }
        }

        public delegate SKBitmap FallbackImageLoaderDelegate(Stream stream);

        /// <summary>
        /// A process-wide hook that stays null until it is assigned; while it is null, failed loads
        /// only log and return null.
        /// </summary>
        public static FallbackImageLoaderDelegate FallbackImageLoader = null;
    }
}
