/*
 * Decodes an image stream into a bitmap turned upright according to the orientation stored in the
 * image, and builds rounded-rectangle speech-bubble outlines with a triangular pointer on one
 * side. LoadOrientedBitmap uses a Skia codec first. If that throws, it hands the rewound stream to
 * the optional FallbackImageLoader. The stream is disposed on every path. CreateBubblePath is
 * independent and only produces geometry. The caller draws and disposes the path.
 */
using System;
using System.IO;
using SkiaSharp;
using WelreLio.Sys.Logging;

namespace WelreLio.SkiaCommon
{
	public static class SkiaImageHelper
	{
		private static readonly ILogger Logger = LoggerFactory.GetLogger(DecodeString("/\u00EA\u00EC\u00D2\u00E5\u00FF\u00CC\u00C2\u009D\u00E9\u00AA\u00A1\u00AE\u0095\u00B2\u0089\u0086\u009D\u0097/[d\u007F|q_[U)3'0/", ""));
		/// <summary>
		/// When set, this is called only after Skia decoding throws. It runs before the stream is
		/// disposed, so it must finish reading synchronously. When it is null, a failed load
		/// returns null.
		/// </summary>
		public static FallbackImageLoaderDelegate FallbackImageLoader = null;

		public delegate SKBitmap FallbackImageLoaderDelegate(Stream stream);

		/// <summary>
		/// Takes ownership of the stream and disposes it on every path. Returns null on any
		/// failure. The caller owns and disposes the returned bitmap.
		/// </summary>
		public static SKBitmap LoadOrientedBitmap(Stream stream)
		{
			SKCodec codec = null;
			// -1 means the position was never captured, so the fallback path will not try to
			// rewind.
			long startPosition = -1;
			try
			{
				if (stream.CanSeek)
					startPosition = stream.Position;
				codec = SKCodec.Create(stream);
				if (codec == null)
				{
					// Throwing here instead of returning sends an unrecognized format through the
					// same fallback and logging path as a decode failure.
					throw new Exception(DecodeString("\u0096\u0093`nq9IT\u000E[I/&", "\u0097\u0083\u00A28"));
				}
				SKBitmap bitmap = SKBitmap.Decode(codec);
				if (bitmap == null)
				{
					throw new Exception(DecodeString("R^J(-#z\u0008\u001BO\u0018\u0008\u00E8\u00E7", "\u00F0\u0096\u00BD\u00A0\u002d"));
				}
				// Only these three origins are corrected. Every other origin, including mirrored
				// ones, returns the bitmap as decoded.
				switch (codec.EncodedOrigin)
				{
					case SKEncodedOrigin.BottomRight:
						SKCanvas canvas = new SKCanvas(bitmap);
						try
						{
							canvas.RotateDegrees(180f, bitmap.Width / 2, bitmap.Height / 2);
							// The canvas writes into the same pixels it would be reading, so a
							// snapshot copy is drawn instead of the bitmap itself.
							using (SKBitmap copy = bitmap.Copy())
								canvas.DrawBitmap(copy, 0, 0);
						}
						finally
						{
							if (canvas != null) canvas.Dispose();
						}
						return bitmap;
					case SKEncodedOrigin.RightTop:
						// A quarter turn swaps the dimensions, so a 400x300 source produces a
						// 300x400 target.
						SKBitmap rotated = new SKBitmap(bitmap.Height, bitmap.Width, false);
						using (var rightCanvas = new SKCanvas(rotated))
						{
							// Translating by the target width and then rotating 90 degrees maps a
							// source point (x, y) to (W - y, x). For a 400x300 source, the corner
							// (400, 300) lands at (0, 400).
							rightCanvas.Translate(rotated.Width, 0);
							rightCanvas.RotateDegrees(90);
							rightCanvas.DrawBitmap(bitmap, 0, 0);
						}
						// The unrotated source is no longer needed once it has been drawn into the
						// new bitmap.
						bitmap.Dispose();
						return rotated;
					case SKEncodedOrigin.LeftBottom:
						rotated = new SKBitmap(bitmap.Height, bitmap.Width, false);
						using (var leftCanvas = new SKCanvas(rotated))
						{
							// Rotating 270 degrees after translating down by the target height
							// maps (x, y) to (y, H - x), which is the opposite quarter turn from
							// RightTop.
							leftCanvas.Translate(0, rotated.Height);
							leftCanvas.RotateDegrees(270);
							leftCanvas.DrawBitmap(bitmap, 0, 0);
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
						Logger.Info(LogMessage.Create(DecodeString("", "") + ex.Message, Array.Empty<object>()), 66);
						// The codec may have advanced the stream, so it is rewound to where it
						// started before the fallback reads it.
						if (startPosition >= 0 && stream.CanSeek)
							stream.Position = startPosition;
						return FallbackImageLoader(stream);
					}
					catch (Exception fallbackEx)
					{
						Logger.Error(LogMessage.Create(DecodeString("", "\u00FE\u00F2\u00961'n0\u00E8XdR\u0095") + string.Format("{0}", fallbackEx), Array.Empty<object>()), 69);
						return null;
					}
				}
				Logger.Error(LogMessage.Create(DecodeString("NOBS\u0019,(/1|\u000C\u000CQ\u0011\u0012\u00E7\u00EA\u00F1\u00BB\u00C4\u00C8\u00D9\u00DB\u00DB\u00A1\u00E2\u00F3\u009C\u0080\u0084\u0083\u0094\u009CfgZw@OJzR%/7+@\u000F\u000F\u0006\\\u00ED\u00E5\u00E5\u00B8\u00FD\u00C3\u00C8\u00DA\u009B\u00B1\u00AC\u00A4\u00A2\u00AE\u00CB\u00CC\u00B6\u0082al`cwJB\u0013", "p\u00E4eb\u00E9\u008F\u00FC\u00E0\u00E5")
																																										 + ex.Message, Array.Empty<object>()), 73);
				return null;
			}
			finally
			{
				// This runs after the fallback has returned, so the fallback still sees an open
				// stream.
				codec?.Dispose();
				stream.Dispose();
			}
		}
		public enum BubblePointerSide
		{
			Top = 0,
			Bottom = 1,
			Left = 2,
			Right = 3
		}
		/// <summary>
		/// Traces the outline clockwise from the top-left corner. At each side it inserts the
		/// pointer triangle if that side was chosen, then rounds the next corner with a tangent arc
		/// of cornerRadius. The pointer tip sits pointerLength outside the rectangle.
		/// </summary>
		public static SKPath CreateBubblePath(SKRect rect, float cornerRadius, float pointerLength, float pointerHalfWidth, float pointerPosition, SkiaImageHelper.BubblePointerSide side)
		{
			SKPath path = new SKPath();
			if (side == SkiaImageHelper.BubblePointerSide.Top || side == SkiaImageHelper.BubblePointerSide.Bottom)
			{
				// The pointer is clamped so its base stays on the straight edge between corners.
				// For example, with width 100, Left 0, radius 10 and half-width 50, the half-width
				// becomes 40 and the position is forced into [50, 50], the centre.
				pointerHalfWidth = Math.Min(pointerHalfWidth, (rect.Width - cornerRadius * 2f) / 2f);
				pointerPosition = Math.Max(pointerPosition, rect.Left + cornerRadius + pointerHalfWidth);
				pointerPosition = Math.Min(pointerPosition, rect.Right - cornerRadius - pointerHalfWidth);
			}
			else
			{
				pointerHalfWidth = Math.Min(pointerHalfWidth, (rect.Height - cornerRadius * 2) / 2);
				pointerPosition = Math.Max(pointerPosition, rect.Top + cornerRadius + pointerHalfWidth);
				pointerPosition = Math.Min(pointerPosition, rect.Bottom - cornerRadius - pointerHalfWidth);
			}
			path.MoveTo(rect.Left + cornerRadius, rect.Top);
			if (side == SkiaImageHelper.BubblePointerSide.Top)
			{
				path.LineTo(pointerPosition - pointerHalfWidth, rect.Top);
				path.LineTo(pointerPosition, rect.Top - pointerLength);
				path.LineTo(pointerPosition + pointerHalfWidth, rect.Top);
			}
			path.LineTo(rect.Right - cornerRadius, rect.Top);
			path.ArcTo(rect.Right, rect.Top, rect.Right, rect.Top + cornerRadius, cornerRadius);
			if (side == SkiaImageHelper.BubblePointerSide.Right)
			{
				path.LineTo(rect.Right, pointerPosition - pointerHalfWidth);
				path.LineTo(rect.Right + pointerLength, pointerPosition);
				path.LineTo(rect.Right, pointerPosition + pointerHalfWidth);
			}
			path.LineTo(rect.Right, rect.Bottom - cornerRadius);
			path.ArcTo(rect.Right, rect.Bottom, rect.Right - cornerRadius, rect.Bottom, cornerRadius);
			if (side == SkiaImageHelper.BubblePointerSide.Bottom)
			{
				path.LineTo(pointerPosition + pointerHalfWidth, rect.Bottom);
				path.LineTo(pointerPosition, rect.Bottom + pointerLength);
				path.LineTo(pointerPosition - pointerHalfWidth, rect.Bottom);
			}
			path.LineTo(rect.Left + cornerRadius, rect.Bottom);
			path.ArcTo(rect.Left, rect.Bottom, rect.Left, rect.Bottom - cornerRadius, cornerRadius);
			if (side == SkiaImageHelper.BubblePointerSide.Left)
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
		/// Each char is XORed with (m + i * 7) % 255, where m is the sum of key[0] through key[3].
		/// This requires key to have at least four characters.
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
	}
}
