using System;
using SkiaSharp;
using SkiaSharp.HarfBuzz;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Topten.RichTextKit;

namespace WelreLio.SkiaCommon
{
    /// <summary>
    /// Most of the functions here are just extensions
    /// </summary>
    public static partial class SkiaExtensions
    {
        /// <summary>
        /// Allow to set metadata on canvas
        /// Useful to inform the drawing functions if we are drawing
        /// on a canvas that is larger than the actual view
        /// (ex: 3 times larger for a paged canvas)
        /// </summary>
        static ConditionalWeakTable<SKCanvas, Dictionary<string, object>> canvasMetadata = new ConditionalWeakTable<SKCanvas, Dictionary<string, object>>();
        /// <summary>
        /// Entries are kept per canvas object and go with it when it is collected.
        /// </summary>
        public static void SetMetadata(this SKCanvas canvas, string key, object value)
        {
            canvasMetadata.GetOrCreateValue(canvas)[key] = value;
        }

        /// <summary>
        /// Returns null both when the canvas has no metadata and when the key is missing.
        /// </summary>
        public static object GetMetadata(this SKCanvas canvas, string key)
        {
            if (!canvasMetadata.TryGetValue(canvas, out var metadata)) return null;
            if (!metadata.ContainsKey(key)) return null;
            return metadata[key];
        }

        /// <summary>
        /// This function allow to draw text as image
        /// Pro: it permit text shaping for chinese languages by example
        /// Currently DrawPositionedText is implemented but text shaping is not, it seems:
        /// 
        /// https://docs.microsoft.com/en-us/dotnet/api/skiasharp.sktextblobbuilder?view=skiasharp-1.68.1#SkiaSharp_SKTextBlobBuilder_AddPositionedRun_SkiaSharp_SKPaint_System_UInt16___SkiaSharp_SKPoint___
        /// </summary>
        public static void DrawTextAsImage(this SKCanvas canvas, string text, float x, float y, SKPaint paint, bool useTextShaping)
        {
            var bounds = new SKRect();
            // Bounds at the caller's size set the destination rectangle. Top is usually negative
            // because it is measured from the baseline.
            paint.MeasureText(text, ref bounds);
            // we want the best resolution rendering possible
            var bounds2 = new SKRect();
            // Rendering at three times the size and scaling down sharpens the result. For example,
            // size 12 is drawn at 36 into a bitmap about three times wider and taller.
            paint.TextSize *= 3.0f;
            paint.MeasureText(text, ref bounds2);
            var bitmap = new SKBitmap((int)bounds2.Width, (int)bounds2.Height);
            using (var c = new SKCanvas(bitmap))
            {
                c.Clear();
                // Offsetting by the negated bounds moves the top-left of the glyph box to the
                // bitmap origin.
                if (useTextShaping) c.DrawShapedTextFix(text, -bounds2.Left, -bounds2.Top, paint);
                else c.DrawText(text, -bounds2.Left, -bounds2.Top, paint);
            }
            var destRect = new SKRect(x + bounds.Left, y + bounds.Top, x + bounds.Right, y + bounds.Bottom);
            var sourceRect = new SKRect(0, 0, bounds2.Width, bounds2.Height);
            canvas.DrawBitmap(bitmap, sourceRect, destRect);
            bitmap.Dispose();
            // Division restores the caller's paint size, which stays tripled while the bitmap is
            // drawn.
            paint.TextSize /= 3.0f;
        }

        public static SKRect Scale(this SKRect rect, float scale)
        {
            // Scales about the origin rather than the centre. For example, (10,10,20,20) scaled by
            // 2 gives (20,20,40,40).
            return new SKRect(rect.Left * scale, rect.Top * scale, rect.Right * scale, rect.Bottom * scale);
        }

        /// <summary>
        /// Each entry has size 1, so at most 256 shapers are cached.
        /// </summary>
        private static MemoryCache textShaperCache = new MemoryCache(new MemoryCacheOptions
        {
            SizeLimit = 256
        });
        private static SKShaper GetTextShaper(SKTypeface typeface)
        {
            // Shapers are cached per typeface instance.
            if (textShaperCache.TryGetValue(typeface, out SKShaper existing)) return existing;

            var result = new SKShaper(typeface);

            // will be garbage collected in sixty seconds if not used
            var cacheEntryOptions = new MemoryCacheEntryOptions().SetSize(1).SetSlidingExpiration(TimeSpan.FromSeconds(60));
            textShaperCache.Set(typeface, result, cacheEntryOptions);
            
            return result;
        }


        /// <summary>
        /// This function calculate the width of a string
        /// while considering Arabic for example
        /// </summary>
        public static float MeasureShapedText(this SKPaint paint, string text)
        {
            if (string.IsNullOrEmpty(text)) return 0.0f;
            var shaper = GetTextShaper(paint.Typeface);
            // because HarfBuzz ignore ending and beggining spaces, add a space before (right to left) or after the text
            var result = shaper.Shape(WordBreaker.IsRTL(text[0]) ? " " + text : text + " ", paint);
            var lastPoint = result.Points[result.Points.Length - 1];
            // With the padding space, the last glyph position marks where the text ends.
            return lastPoint.X;
        }

        /// <summary>
        /// This function draw text with text shaping :
        /// text will look occidental, consider arabic writing
        /// For this function to work it needs to convert text properly
        /// Either use the version of SKAppExtensions that measure text shaped
        /// Either draw the text using DrawTextAsImage
        /// </summary>
        public static void DrawShapedTextFix(this SKCanvas canvas, string text, float x, float y, SKPaint paint)
        {
            if (string.IsNullOrEmpty(text)) return;
            var shaper = GetTextShaper(paint.Typeface);
            using (var font = paint.ToFont())
            {
                font.Typeface = shaper.Typeface;

                // On first execution, this line result in an exception
                // asking me to deploy libHarfbuzzSharp.dll x86 and x64
                // on the output folder
                // I fix this by adding those libraries nuget reference properties
                // https://docs.microsoft.com/en-us/nuget/create-packages/native-files-in-net-packages
                // https://stackoverflow.com/questions/42409755/
                var result = shaper.Shape(text, x, y, paint);
                using (var builder = new SKTextBlobBuilder())
                {
                    var codepoints = new ushort[result.Codepoints.Length];
                    var points = new SKPoint[result.Codepoints.Length];
                    for (int i = 0; i < result.Codepoints.Length; i++)
                    {
                        // The run takes 16-bit glyph ids, so each shaped value is narrowed to
                        // ushort.
                        codepoints[i] = (ushort)result.Codepoints[i];
                        points[i] = result.Points[i];
                    }

                    builder.AddPositionedRun(codepoints, font, points);

                    using (var blob = builder.Build())
                    {
                        canvas.DrawText(blob, 0, 0, paint);
                    }
                }
            }
        }
    }
}
