/*
 * Extension helpers for SkiaSharp drawing: per-canvas key/value storage, supersampled and shaped
 * text drawing, shaped text measurement, rect scaling and color formatting. Shaped text goes
 * through HarfBuzz shapers held in a size-limited memory cache keyed by typeface.
 * DrawTextSupersampled can route through DrawShapedTextSafe, which catches shaping exceptions and
 * logs them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Text;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using System.IO.Compression;
using WelreLio.Sys;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using SkiaSharp.HarfBuzz;
using WelreLio.Sys.Logging;


namespace WelreLio._x_x__xx__x_x__xxx_xx_x
{
	public static class SkiaExtensions
	{
		private static readonly ILogger Logger = LoggerFactory.GetLogger(DecodeString("MHBlG]*$\u007F\u000B4\u000F\u000C7\u0014ïäÿù°öÇÚÛ\u0084°»³³\u0097\u0082\u009D\u0097r", ""));
		/// <summary>
		/// A weak table lets each canvas's dictionary be collected along with the canvas, so stored
		/// values never keep a canvas alive.
		/// </summary>
		private static ConditionalWeakTable<SKCanvas, Dictionary<string, object>> CanvasValues = new ConditionalWeakTable<SKCanvas, Dictionary<string, object>>();
		private static int shapeFailureCount;
		/// <summary>
		/// Every entry is given size 1, so the limit of 256 caps the cache at 256 shapers.
		/// </summary>
		private static MemoryCache ShaperCache = new MemoryCache(new MemoryCacheOptions { SizeLimit = 256 });


		public static void SetCanvasValue(this SKCanvas canvas, string key, object value)
		{
			CanvasValues.GetOrCreateValue(canvas)[key] = value;
		}

		/// <summary>
		/// Returns null both when the canvas has no values and when the key is missing, so a stored
		/// null can't be told apart from an absent key.
		/// </summary>
		public static object GetCanvasValue(this SKCanvas canvas, string key)
		{
			if (!CanvasValues.TryGetValue(canvas, out Dictionary<string, object> values))
				return null;
			if (!values.ContainsKey(key))
				return null;
			return values[key];
		}


		public static void DrawTextSupersampled(this SKCanvas canvas, string text, float x,
			float y, SKPaint paint, bool shaped)
		{
			var originalTextSize = paint.TextSize;
			try
			{
				SKRect bounds = default;
				paint.MeasureText(text, ref bounds);
				SKRect largeBounds = default;
				// Rendering at triple size and drawing the bitmap back into the normal-size bounds
				// downsamples the glyphs; for example, 20 px wide bounds give a bitmap of about 60
				// px.
				paint.TextSize *= 3;
				paint.MeasureText(text, ref largeBounds);
				var bitmap = new SKBitmap((int)largeBounds.Width, (int)largeBounds.Height);
				using (var bitmapCanvas = new SKCanvas(bitmap))
				{
					bitmapCanvas.Clear();
					if (shaped)
						bitmapCanvas.DrawShapedTextSafe(text, -largeBounds.Left, -largeBounds.Top, paint);
					else
						bitmapCanvas.DrawText(text, -largeBounds.Left, -largeBounds.Top, paint);
				}
				var destination = new SKRect(x + bounds.Left, y + bounds.Top, x + bounds.Right, y + bounds.Bottom);
				var source = new SKRect(0, 0, largeBounds.Width, largeBounds.Height);
				canvas.DrawBitmap(bitmap, source, destination, null);
				bitmap.Dispose();
			}
			catch (Exception ex)
			{
				Logger.Info(LogMessage.Create(DecodeString("", "") + text + DecodeString("", "F+\u009B\u0094ýø") + $"{ex}"), 75);
			}
			finally
			{
				// Restoring the size in finally leaves the caller's paint unchanged even when
				// drawing throws.
				paint.TextSize = originalTextSize;
			}
		}

		[UmbraPreserve]
		public static SKRect Scale(this SKRect rect, float factor)
		{
			return new SKRect(rect.Left * factor, rect.Top * factor, rect.Right * factor, rect.Bottom * factor);
		}

		private static string DecodeString(string input, string key)
		{
			// The seed is the sum of the key's first four characters, so the key needs at least
			// four.
			char seed = (char)(key[0] +
				key[1] +
				key[2] +
				key[3]);
			char[] chars = input.ToCharArray();
			for (int i = 0; i < chars.Length; i = i + 1)
				chars[i] = (char)(chars[i] ^ (seed + i * 7) % 255);
			return new string(chars);
		}

		private static SKShaper GetShaper(SKTypeface typeface)
		{
			if (ShaperCache.TryGetValue<SKShaper>(typeface, out SKShaper shaper))
				return shaper; // Found in cache
						  // If not found, create new shaper and cache it
			shaper = new SKShaper(typeface);
			MemoryCacheEntryOptions options = new MemoryCacheEntryOptions().SetSize(1).
				SetSlidingExpiration(TimeSpan.FromSeconds(60)); // Cache for 60 seconds
			ShaperCache.Set(typeface, shaper, options);
			return shaper;
		}

		public static float MeasureShapedText(this SKPaint paint, string value)
		{
			if (string.IsNullOrEmpty(value))
				return 0;
			var shaper = GetShaper(paint.Typeface);
			string text;
			// A decoded string is placed before the value when its first character is
			// right-to-left and after it otherwise; the X of the last glyph position is returned
			// as the width.
			if (WelreLio.SkiaCommon.WordBreaker.IsRTL(value[0]))
			{
				text = DecodeString("È", "òÛt¥Ï¶é") + value;
			}
			else
			{
				text = value + DecodeString("ª", "/¿0kg\u0094½");
			}
			var result = shaper.Shape(text, paint);
			var point = result.Points[result.Points.Length - 1];
			return point.X;
		}

		public static string ToRgbaHex(this SKColor color)
		{
			var mColorBuilder = new StringBuilder();

			var mArgb = color.ToString();
			mColorBuilder.Append(DecodeString("þ", "")); //#AA RR GG BB = #RR GG BB AA
			// For example, "#80FF0000" yields "FF0000" followed by "80" after the decoded prefix.
			mColorBuilder.Append(mArgb.Substring(3));
			mColorBuilder.Append(mArgb.Substring(1, 2));

			return mColorBuilder.ToString();
		}

		public static void DrawShapedTextSafe(this SKCanvas canvas, string text,
			float x, float y, SKPaint paint)
		{
			if (string.IsNullOrEmpty(text))
				return;
			try
			{
				canvas.DrawShapedText(text, x, y, paint);
			}
			catch (ArgumentNullException)
			{
				// Null-argument failures are counted and logged only on every 100th one, while any
				// other exception is logged each time.
				shapeFailureCount++;
				if (shapeFailureCount % 100 == 0)
					Logger.Info(LogMessage.Create(DecodeString("ÊçýÔÃßß\u009Fµ¥µ«\u0087\u008DÐ\u0096\u008Caxy~L]~BR)\t+9\u0004\u0018\u001B\u001F\u0012êÈýìÎÓËÇ\u0086ã", "") + $"{shapeFailureCount}"), 156);
			}
			catch (Exception mexcep)
			{
				Logger.Info(LogMessage.Create(DecodeString("", "¿Þff³\u00819") + mexcep), 160);
			}
		}
	}
}
