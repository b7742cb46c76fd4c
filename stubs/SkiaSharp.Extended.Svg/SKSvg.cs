// Stand-in for SKSvg of the package SkiaSharp.Extended.Svg, which NuGet does not serve.
// Only the members the WelreLio.SkiaCommon files call; it hands on to the served Svg.Skia 3.0.4.
using System;
using System.IO;

namespace SkiaSharp.Extended.Svg
{
    public class SKSvg
    {
        private readonly global::Svg.Skia.SKSvg svg = new global::Svg.Skia.SKSvg();

        public SKPicture Picture { get; private set; }

        public SKSize CanvasSize { get; private set; }

        public SKPicture Load(Stream stream)
        {
            // Svg.Skia gives null for XML that is no SVG; the package threw.
            Picture = svg.Load(stream) ?? throw new InvalidOperationException("Not an SVG document.");
            var rect = svg.Model.CullRect;
            CanvasSize = new SKSize(rect.Width, rect.Height);
            return Picture;
        }
    }
}
