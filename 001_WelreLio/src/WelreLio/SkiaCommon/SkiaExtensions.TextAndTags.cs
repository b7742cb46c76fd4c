using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;

using SkiaSharp.HarfBuzz;

using System.Text;
namespace WelreLio.SkiaCommon
{
    public static partial class SkiaExtensions
    {
        public static void SetTag(this SKCanvas canvas, string key, object value)
        {
            _canvasTags.GetOrCreateValue(canvas)[key] = value;
        }

        public static object GetTag(this SKCanvas canvas, string key)
        {
            if (!_canvasTags.TryGetValue(canvas, out Dictionary<string, object> tags))
            {
                return null;
            }

            if (!tags.ContainsKey(key))
            {
                return null;
            }

            return tags[key];
        }

        public static void DrawTextSupersampled(this SKCanvas canvas, string text, float x, float y, SKPaint paint, bool shaped)
        {
            SKRect bounds = new SKRect();
            paint.MeasureText(text, ref bounds);

            paint.TextSize *= 3f;

            SKRect scaledBounds = new SKRect();
            paint.MeasureText(text, ref scaledBounds);

            // Create a temporary bitmap the same size as the text
            SKBitmap bitmap = new SKBitmap((int)scaledBounds.Width, (int)scaledBounds.Height);
            using (SKCanvas bitmapCanvas = new SKCanvas(bitmap))
            {
                // Clear the canvas to transparent
                bitmapCanvas.Clear();
                if (shaped)
                {
                    // Draw the shaped text
                    DrawShapedText(bitmapCanvas, text, -scaledBounds.Left, -scaledBounds.Top, paint);
                }
                else
                {
                    // Draw the text
                    bitmapCanvas.DrawText(text, -scaledBounds.Left, -scaledBounds.Top, paint);
                }
            }

            // The actual bounds of the text we'll draw
            SKRect finalBounds = new SKRect(
                x + bounds.Left,
                y + bounds.Top,
                x + bounds.Right,
                y + bounds.Bottom
            );
            SKRect sourceRect = new SKRect(0, 0,
                scaledBounds.Width, scaledBounds.Height);

            // Scale & composite image
            canvas.DrawBitmap(bitmap, sourceRect, finalBounds);
            bitmap.Dispose();
            paint.TextSize /= 3f;
        }

#if false
        [UmbraPreserve]
        public static SKRect Scale(this SKRect rect, float scale)
        {
            return new SKRect(rect.Left * scale, rect.Top * scale, rect.Right * scale, rect.Bottom * scale);
        }
#endif

        static ConditionalWeakTable<SKCanvas, Dictionary<string, object>> _canvasTags = new ConditionalWeakTable<SKCanvas, Dictionary<string, object>>();

        public static float MeasureMarginalSpace(this SKPaint paint,
            string text)
        {
            if (string.IsNullOrEmpty(text))
                return 0;

                // Get a cached SKShaper for the paint's typeface
                var shaper = GetShaper(paint.Typeface);

                string marginChar;
                if (WordBreaker.IsRTL(text[0]))
                {
                    marginChar = Decode("\u009A", "èZ\u0006q\u0099¥'") + text;
                }
                else
                {
                    marginChar = text + Decode("y", "Ã”YU-");
                }

                SKShaper.Result result = shaper.Shape(marginChar, paint);
                SKPoint lastPoint = result.Points[result.Points.Length - 1];

                // Return the x-position of the last shaped glyph
                return lastPoint.X;
             
        }

        public static string ToRgbaHex(this SKColor color)
        {
            StringBuilder builder = new StringBuilder();
            string hexaValue = color.ToString(); //"#AARRGGBB"
            builder.Append(Decode(".", "µ\u001B³\u0088c"));
            builder.Append(hexaValue.Substring(3));
            builder.Append(hexaValue.Substring(1, 2));
            return builder.ToString();
        }

        /// <summary>
        /// Draws text shaped with the HarfBuzz library.
        /// </summary>
        /// <param name="canvas">This canvas.</param>
        /// <param name="text">The text to draw.</param>
        /// <param name="x">The x-coordinate of the origin of the text.</param>
        /// <param name="y">The y-coordinate of the origin of the text.</param>
        /// <param name="paint">The SKPaint object.</param>
        public static void DrawShapedText(this SKCanvas canvas, string text, float x, float y, SKPaint paint)
        {
            if (string.IsNullOrEmpty(text))
                return;

            var shaper = GetShaper(paint.Typeface);

            using (var font = paint.ToFont())
            {
                font.Typeface = shaper.Typeface;
                var result = shaper.Shape(text, x, y, paint);
                using (var builder = new SKTextBlobBuilder())
                {
                    var glyphs = new ushort[result.Codepoints.Length];
                    var positions = new SKPoint[result.Codepoints.Length];

                    for (int i = 0; i < result.Codepoints.Length; i++)
                    {
                        glyphs[i] = (ushort)result.Codepoints[i];
                        positions[i] = result.Points[i];
                    }

                    builder.AddPositionedRun(glyphs, font, positions);

                    using (var textBlob = builder.Build())
                    {
                        canvas.DrawText(textBlob, 0, 0, paint);
                    }
                }
            }
        }

        static string Decode(string data, string key)
        {
            char xorKey = (char)(key[0] + key[1] + key[2] + key[3]);

            // XOR each character with the key
            char[] chars = data.ToCharArray();
            for (int j = 0; j < chars.Length; j++)
            {
                chars[j] = (char)(chars[j] ^ (xorKey + j * 7) % 255);
            }
            return new string(chars);
        }
        private static SKShaper GetShaper(SKTypeface typeface)
        {

            if (!_shaperCache.TryGetValue<SKShaper>(typeface, out var shaper))
            {
                shaper = new SKShaper(typeface);

                var cacheEntryOptions =
                    new MemoryCacheEntryOptions()
                        .SetSize(1)
                        .SetSlidingExpiration(TimeSpan.FromSeconds(60));

                _shaperCache.Set(typeface, shaper, cacheEntryOptions);
            }
            return shaper;
        }
        private static MemoryCache _shaperCache =
            new MemoryCache(new MemoryCacheOptions
            {
                SizeLimit = 256,
            });
    }
}
