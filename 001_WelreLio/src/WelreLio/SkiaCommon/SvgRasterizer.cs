/*
 * Rasterizes SVG documents into bitmaps. When width or maxHeight is -1, the bitmap uses the SVG's
 * own canvas height; otherwise the picture is fitted to the requested width, with its height
 * capped at maxHeight. The stream overload reports load failures through its out parameter and
 * leaves the stream open. The path overload opens the file, disposes it, and logs failures.
 */
using System;
using System.IO;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using WelreLio.Sys.Logging;

namespace WelreLio.SkiaCommon
{
	public static class SvgRasterizer
	{
		private static readonly ILogger Logger = LoggerFactory.GetLogger(DecodeString("\u00AEjlRe\u007FLB\u001Di*!.\u00152\t\u0006\u001D\u0017\u00AE\u00D4\u00F8\u00F2\u00D0\u00CC\u00CB\u00D5\u00DD\u00CD", "r`\u0082\u00A5\u00BE"));

		/// <summary>
		/// The requested width only determines the height. The final width is recomputed from that
		/// height and the aspect ratio. For example, a 200x100 SVG with width 300 and maxHeight 120
		/// gives height 120, width 240 and scale 1.2.
		/// </summary>
		public static SKBitmap RenderSvg(Stream stream, int width, int maxHeight, out Exception error)
		{
			SKSvg svg = new SKSvg();
			try
			{
				svg.Load(stream);
			}
			catch (Exception ex)
			{
				error = ex;
				return null;
			}
			int height = (int)svg.CanvasSize.Height;
			if (width != -1 && maxHeight != -1)
			{
				height = ComputeHeight(width, maxHeight, svg.CanvasSize.Width, svg.CanvasSize.Height);
			}
			int bitmapWidth = (int)Math.Round((double)(height * AspectRatio(svg.CanvasSize.Width, svg.CanvasSize.Height)));
			SKBitmap bitmap = new SKBitmap(bitmapWidth, height, false);
			using (SKCanvas canvas = new SKCanvas(bitmap))
			{
				// Clearing fills the bitmap with transparent pixels before the picture is drawn.
				canvas.Clear();
				float scale = bitmapWidth / svg.CanvasSize.Width;
				SKMatrix matrix = SKMatrix.CreateScale(scale, scale);
				canvas.DrawPicture(svg.Picture, ref matrix, null);
			}
			error = null;
			return bitmap;
		}

		public static SKBitmap RenderSvg(string path, int width, int maxHeight)
		{
			using (Stream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
			{
				// error is null whenever a bitmap is returned.
				Exception error; SKBitmap result = RenderSvg(stream, width, maxHeight, out error);
				if (result == null)
				{
					Logger.Error(LogMessage.Create(DecodeString("", "\u00DFyS\u00134") + path +
																																													 DecodeString("\u0003J", "\u00FEK\u00BB3\u00B2\u0098\u00B2\u00D2\u00CBD") + string.Format("{0}", error), Array.Empty<object>()), 39);
					return null;
				}
				return result;
			}
		}

		/// <summary>
		/// Identical to the helper in SkiaImageHelper.
		/// </summary>
		private static string DecodeString(string data, string key)
		{
			char m = (char)(key[0] + key[1] + key[2] + key[3]);
			char[] ch = data.ToCharArray();
			for (int i = 0; i < ch.Length; i++)
			{
				ch[i] = (char)(ch[i] ^ (m + i * 7) % 255);
			}
			return new string(ch);
		}

		private static float AspectRatio(float width, float height)
		{
			// A degenerate canvas is treated as square rather than dividing by zero.
			if (width == 0 || height == 0) { return 1f; }
			return width / height;
		}

		private static int ComputeHeight(float width, float maxHeight, float svgWidth, float svgHeight)
		{
			float ratio = AspectRatio(svgWidth, svgHeight);
			// The height is rounded to whole pixels before the cap is applied, so an exact cap
			// wins over a rounded value.
			int height = (int)Math.Round((double)(width / ratio));
			if (maxHeight < height)
			{
				height = (int)maxHeight;
			}
			return height;
		}
	}
}
