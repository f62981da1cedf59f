using System.IO;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Talderia.Dorsavan.LineChartLibrary
{
    /// <summary>
    /// Renders a canvas into a PNG file (the report's graph images).
    /// </summary>
    public static class SaveCanvasUtils
    {
        public static void SaveCanvas(int width, int height, Canvas canvas, int dpi, string fileName)
        {
            // Width and height are in pixels. At a dpi above 96 the canvas is drawn scaled up, so
            // anything beyond that size is cut off.
            RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, dpi, dpi, PixelFormats.Pbgra32);
            bitmap.Render(canvas);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            // File.Create overwrites an existing file of that name.
            using (FileStream stream = File.Create(fileName))
            {
                encoder.Save(stream);
            }
        }
    }
}
