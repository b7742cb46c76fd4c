/*
 * Decodes image streams into SkiaSharp bitmaps, renders SVG streams or files into bitmaps of a
 * fitted size, and builds rounded-rectangle callout outlines with a triangular pointer. LoadBitmap
 * reads through an SKCodec and rotates the pixels to match the encoded orientation. When decoding
 * fails, it hands the rewound stream to the settable FallbackImageLoader. SvgRenderer works out
 * the output height first, derives the width from the SVG aspect ratio, then scales the SVG
 * picture onto a cleared bitmap.
 */
namespace WelreLio.SkiaCommon.Imaging;

public static class SkiaImageUtils
{
	public delegate SkiaSharp.SKBitmap FallbackImageLoaderDelegate(System.IO.Stream stream);

	public enum CalloutPointerSide
	{
		Top,
		Bottom,
		Left,
		Right
	}

	private static readonly WelreLio._xx_x__x__x_x__x_x_xx._x_xxx__x_x_x_xx__x_x___.ILogger Logger = WelreLio._xx_x__x__x_x__x_x_xx._x_xxx__x_x_x_xx__x_x___.__x__x__x_xxx_lorlerix_x_x__.__x_x__xxx___x_xx_xx_xx(DecodeString("°\u0083\u0097»sifx3w@[X\u0003(#83\rD\"\u0013\u0016çØàòÎÀÄÞÛ¶", "pX\\¿#LH\u0099\n"));

	/// <summary>
	/// Null unless assigned from outside; LoadBitmap calls it only after its own decode path has
	/// thrown, and the stream it receives is disposed as soon as the call returns, so the loader
	/// must finish reading before it returns.
	/// </summary>
	[WelreLio.Sys.UmbraPreserveAttribute]
	public static FallbackImageLoaderDelegate FallbackImageLoader = null;

	/// <summary>
	/// Decode failures never reach the caller: they end in the fallback result or in null. In every
	/// case the stream and codec are disposed on exit, and the caller owns the returned bitmap.
	/// </summary>
	public static SkiaSharp.SKBitmap LoadBitmap(System.IO.Stream stream)
	{
		SkiaSharp.SKCodec codec = null;
		// Kept at -1 for non-seekable streams, so the fallback is only rewound when a real start
		// position was recorded.
		long startPosition = -1;
		try
		{
			if (stream.CanSeek)
				startPosition = stream.Position;
			codec = SkiaSharp.SKCodec.Create(stream);
			if (codec == null)
			{
				// Thrown on purpose so the catch below handles it like any other decode failure.
				throw new System.Exception(DecodeString("", "\u0008)mLÄ¬&R'ûó"));
			}

			SkiaSharp.SKBitmap bitmap = SkiaSharp.SKBitmap.Decode(codec);
			if (bitmap == null)
			{
				throw new System.Exception(DecodeString("QS5%.&}\r\u0018R\u0017õëâ", "n\u0086mÐ\u0087"));
			}

			switch (codec.EncodedOrigin)
			{
				// A 180° turn keeps the dimensions, so the pixels are redrawn into the same
				// bitmap. They are drawn from a copy, because the canvas writes into the very
				// pixels it would otherwise be reading.
				case SkiaSharp.SKEncodedOrigin.BottomRight:
					{
						SkiaSharp.SKCanvas canvas = new SkiaSharp.SKCanvas(bitmap);
						try
						{
							canvas.RotateDegrees(180f, bitmap.Width / 2, bitmap.Height / 2);
							using (SkiaSharp.SKBitmap copy = bitmap.Copy())
								canvas.DrawBitmap(copy, 0f, 0f);
						}
						finally
						{
							if (canvas != null)
							{
								canvas.Dispose();
							}
						}

						return bitmap;
					}
				// A 90° clockwise turn into a bitmap with width and height swapped. Rotating maps
				// (x,y) to (-y,x), and the translate adds the new width. For a 400x300 source,
				// (0,0) lands at (300,0) and (400,300) at (0,400), filling the 300x400 target.
				case SkiaSharp.SKEncodedOrigin.RightTop:
					{
						SkiaSharp.SKBitmap rotated = new SkiaSharp.SKBitmap(bitmap.Height, bitmap.Width, isOpaque: false);
						using (SkiaSharp.SKCanvas rotatedCanvas = new SkiaSharp.SKCanvas(rotated))
						{
							rotatedCanvas.Translate(rotated.Width, 0f);
							rotatedCanvas.RotateDegrees(90f);
							rotatedCanvas.DrawBitmap(bitmap, 0f, 0f);
						}

						// The unrotated bitmap is no longer needed once it has been drawn, so only
						// the rotated one survives.
						bitmap.Dispose();
						return rotated;
					}
				// A 270° turn maps (x,y) to (y,-x), and the translate adds the new height. For a
				// 400x300 source, (0,0) lands at (0,400) and (400,300) at (300,0).
				case SkiaSharp.SKEncodedOrigin.LeftBottom:
					{
						SkiaSharp.SKBitmap rotated = new SkiaSharp.SKBitmap(bitmap.Height, bitmap.Width, isOpaque: false);
						using (SkiaSharp.SKCanvas rotatedCanvas = new SkiaSharp.SKCanvas(rotated))
						{
							rotatedCanvas.Translate(0f, rotated.Height);
							rotatedCanvas.RotateDegrees(270f);
							rotatedCanvas.DrawBitmap(bitmap, 0f, 0f);
						}

						bitmap.Dispose();
						return rotated;
					}
				// Mirrored and other orientations are returned as decoded, without any transform.
				default:
					return bitmap;
			}
		}
		catch (System.Exception error)
		{
			if (FallbackImageLoader != null)
			{
				try
				{
					Logger._xxxxx_lorlerix___x__xxx__(WelreLio._xx_x__x__x_x__x_x_xx._x_xxx__x_x_x_xx__x_x___.__xxxxxxxx_____x_x_x__xx.__xxxxxx_xx__x_xx_lorlerix_(DecodeString(">òùñöÒÝÙÙÙå¸¼ú\u0094\u009B\u008AÖ»d`\u007Fx@KD\u007FP%,7\u0015\u000F\u0006\n\u0010\u000E£îäý¿ÒÂ\u0094Þºªµ§ª\u008C\u0083\u009DÚf|b~pB\u000C`Q()o:2\u0005\u000FHY", "") + error.Message), 70);
					// The codec may have consumed bytes, so the fallback starts again from the
					// recorded position.
					if (startPosition >= 0 && stream.CanSeek)
						stream.Position = startPosition;
					return FallbackImageLoader(stream);
				}
				catch (System.Exception fallbackError)
				{
					Logger.__xx__x_xxxxx_x_xxx__x_(WelreLio._xx_x__x__x_x__x_x_xx._x_xxx__x_x_x_xx__x_x___.__xxxxxxxx_____x_x_x__xx.__xxxxxx_xx__x_xx_lorlerix_(DecodeString("", "×3*ßÇcM\u001F1\u001CY") + fallbackError), 73);
					// A failing fallback also yields null rather than an exception.
					return null;
				}
			}

			Logger.__xx__x_xxxxx_x_xxx__x_(WelreLio._xx_x__x__x_x__x_x_xx._x_xxx__x_x_x_xx__x_x___.__xxxxxxxx_____x_x_x__xx.__xxxxxx_xx__x_xx_lorlerix_(DecodeString("", "") + error.Message), 77);
			return null;
		}
		finally
		{
			codec?.Dispose();
			stream.Dispose();
		}
	}

	/// <summary>
	/// pointerPosition is an x coordinate for Top and Bottom pointers and a y coordinate for Left
	/// and Right. The outline runs clockwise from the end of the top-left corner, and a triangle of
	/// depth pointerLength is inserted outward on the chosen side only. The caller owns the
	/// returned path.
	/// </summary>
	public static SkiaSharp.SKPath CreateCalloutPath(SkiaSharp.SKRect rect, float cornerRadius, float pointerLength, float pointerHalfWidth, float pointerPosition, SkiaImageUtils.CalloutPointerSide pointerSide)
	{
		SkiaSharp.SKPath path = new SkiaSharp.SKPath();
		if (pointerSide == SkiaImageUtils.CalloutPointerSide.Top || pointerSide == SkiaImageUtils.CalloutPointerSide.Bottom)
		{
			// Clamps the pointer base to fit between the two corners. For example, with width 100,
			// radius 10 and half-width 50: the half-width becomes min(50,40)=40, and the position
			// is forced into [Left+50, Right-50], which is the centre.
			pointerHalfWidth = System.Math.Min(pointerHalfWidth, (rect.Width - cornerRadius * 2f) / 2f);
			pointerPosition = System.Math.Max(pointerPosition, rect.Left + cornerRadius + pointerHalfWidth);
			pointerPosition = System.Math.Min(pointerPosition, rect.Right - cornerRadius - pointerHalfWidth);
		}
		else
		{
			pointerHalfWidth = System.Math.Min(pointerHalfWidth, (rect.Height - cornerRadius * 2f) / 2f);
			pointerPosition = System.Math.Max(pointerPosition, rect.Top + cornerRadius + pointerHalfWidth);
			pointerPosition = System.Math.Min(pointerPosition, rect.Bottom - cornerRadius - pointerHalfWidth);
		}

		path.MoveTo(rect.Left + cornerRadius, rect.Top);
		if (pointerSide == SkiaImageUtils.CalloutPointerSide.Top)
		{
			path.LineTo(pointerPosition - pointerHalfWidth, rect.Top);
			path.LineTo(pointerPosition, rect.Top - pointerLength);
			path.LineTo(pointerPosition + pointerHalfWidth, rect.Top);
		}

		path.LineTo(rect.Right - cornerRadius, rect.Top);
		// Each ArcTo uses the rectangle corner as its control point, giving a tangent arc of
		// cornerRadius that joins the straight edges.
		path.ArcTo(rect.Right, rect.Top, rect.Right, rect.Top + cornerRadius, cornerRadius);
		if (pointerSide == SkiaImageUtils.CalloutPointerSide.Right)
		{
			path.LineTo(rect.Right, pointerPosition - pointerHalfWidth);
			path.LineTo(rect.Right + pointerLength, pointerPosition);
			path.LineTo(rect.Right, pointerPosition + pointerHalfWidth);
		}

		path.LineTo(rect.Right, rect.Bottom - cornerRadius);
		path.ArcTo(rect.Right, rect.Bottom, rect.Right - cornerRadius, rect.Bottom, cornerRadius);
		if (pointerSide == SkiaImageUtils.CalloutPointerSide.Bottom)
		{
			path.LineTo(pointerPosition + pointerHalfWidth, rect.Bottom);
			path.LineTo(pointerPosition, rect.Bottom + pointerLength);
			path.LineTo(pointerPosition - pointerHalfWidth, rect.Bottom);
		}

		path.LineTo(rect.Left + cornerRadius, rect.Bottom);
		path.ArcTo(rect.Left, rect.Bottom, rect.Left, rect.Bottom - cornerRadius, cornerRadius);
		if (pointerSide == SkiaImageUtils.CalloutPointerSide.Left)
		{
			path.LineTo(rect.Left, pointerPosition + pointerHalfWidth);
			path.LineTo(rect.Left - pointerLength, pointerPosition);
			path.LineTo(rect.Left, pointerPosition - pointerHalfWidth);
		}

		path.LineTo(rect.Left, rect.Top + cornerRadius);
		path.ArcTo(rect.Left, rect.Top, rect.Right + cornerRadius, rect.Top, cornerRadius);
		path.Close();
		return path;
	}

	/// <summary>
	/// Sums the first four key characters into c, so key needs at least four characters. Each
	/// character is then XORed with (c + i*7) % 255, so applying the same key twice restores the
	/// input. For example, with a key sum of 300, index 0 is XORed with 45 and index 1 with 52.
	/// </summary>
	private static string DecodeString(string value, string key)
	{
		char c = (char)((int)key[0] + (int)key[1] + (int)key[2] + (int)key[3]);
		char[] array = value.ToCharArray();
		for (int i = 0; i < array.Length; i++)
		{
			array[i] = (char)((int)array[i] ^ ((int)c + i * 7) % 255);
		}

		return new string(array);
	}
}

public static class SvgRenderer
{
	private static readonly WelreLio._xx_x__x__x_x__x_x_xx._x_xxx__x_x_x_xx__x_x___.ILogger Logger = WelreLio._xx_x__x__x_x__x_x_xx._x_xxx__x_x_x_xx__x_x___.__x__x__x_xxx_lorlerix_x_x__.__x_x__xxx___x_xx_xx_xx(DecodeString("ÝøòÜ×ÍÚÔï\u009B¤¿¼§\u0084\u009F\u0094nf!EkCg]X$\"<", "ÕTïo\u0008\u0087¬"));

	/// <summary>
	/// Load failures come back as null plus the exception in error, not as a throw. The stream is
	/// left open for the caller.
	/// </summary>
	public static SkiaSharp.SKBitmap LoadSvg(System.IO.Stream stream, int maxWidth, int maxHeight, out System.Exception error)
	{
		SkiaSharp.Extended.Svg.SKSvg svg = new SkiaSharp.Extended.Svg.SKSvg();
		try
		{
			svg.Load(stream);
		}
		catch (System.Exception ex)
		{
			error = ex;
			return null;
		}

		int height = (int)svg.CanvasSize.Height;
		// Fitting happens only when both limits are given; -1 in either keeps the SVG's own
		// height.
		if (maxWidth != -1 && maxHeight != -1)
		{
			height = GetFittedHeight(maxWidth, maxHeight, svg.CanvasSize.Width, svg.CanvasSize.Height);
		}

		// Example: for a 200x100 canvas with limits 300x300, the height is 150, the width is
		// round(150*2)=300, and the scale is 1.5. With limits 300x100, the height is capped to
		// 100, the width becomes 200, and the scale is 1.
		int width = (int)System.Math.Round(height * GetAspectRatio(svg.CanvasSize.Width, svg.CanvasSize.Height));
		SkiaSharp.SKBitmap bitmap = new SkiaSharp.SKBitmap(width, height);
		using (SkiaSharp.SKCanvas canvas = new SkiaSharp.SKCanvas(bitmap))
		{
			// Clear() fills with transparent, so areas the SVG doesn't paint stay see-through.
			canvas.Clear();
			float scale = width / svg.CanvasSize.Width;
			SkiaSharp.SKMatrix matrix = SkiaSharp.SKMatrix.CreateScale(scale, scale);
			canvas.DrawPicture(svg.Picture, ref matrix);
		}

		error = null;
		return bitmap;
	}

	public static SkiaSharp.SKBitmap LoadSvg(string path, int maxWidth, int maxHeight)
	{
		using System.IO.Stream stream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
		SkiaSharp.SKBitmap result = LoadSvg(stream, maxWidth, maxHeight, out var error);
		if (result == null)
		{
			Logger.__xx__x_xxxxx_x_xxx__x_(WelreLio._xx_x__x__x_x__x_x_xx._x_xxx__x_x_x_xx__x_x___.__xxxxxxxx_____x_x_x__xx.__xxxxxx_xx__x_xx_lorlerix_(DecodeString("", "") + path + DecodeString("F\u0089", "¸\u001DG_E") + error), 39);
			return null;
		}

		return result;
	}

	/// <summary>
	/// A zero dimension gives a ratio of 1, which avoids dividing by zero in the callers.
	/// </summary>
	private static float GetAspectRatio(float width, float height)
	{
		if (width == 0f || height == 0f)
		{
			return 1f;
		}

		return width / height;
	}

	/// <summary>
	/// The height is taken from the width limit, then capped by the height limit, so smaller SVGs
	/// can be scaled up. The caller recomputes the width from the ratio.
	/// </summary>
	private static int GetFittedHeight(float maxWidth, float maxHeight, float width, float height)
	{
		float ratio = GetAspectRatio(width, height);
		int fittedHeight = (int)System.Math.Round(maxWidth / ratio);
		if (maxHeight < fittedHeight)
		{
			fittedHeight = (int)maxHeight;
		}

		return fittedHeight;
	}

	/// <summary>
	/// Same transform and same four-character key requirement as SkiaImageUtils.DecodeString.
	/// </summary>
	private static string DecodeString(string value, string key)
	{
		char c = (char)((int)key[0] + (int)key[1] + (int)key[2] + (int)key[3]);
		char[] array = value.ToCharArray();
		for (int i = 0; i < array.Length; i++)
		{
			array[i] = (char)((int)array[i] ^ ((int)c + i * 7) % 255);
		}

		return new string(array);
	}
}
