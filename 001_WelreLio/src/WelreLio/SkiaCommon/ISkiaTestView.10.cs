/*
 * Contract for a Skia view that takes a color and reports activity.
 */
using SkiaSharp;


namespace WelreLio.SkiaCommon
{
	public interface ISkiaTestView
	{
		void ApplyColor(SKColor color);

		bool IsActive();
	}
}
