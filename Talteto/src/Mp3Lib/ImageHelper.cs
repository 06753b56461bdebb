using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;

namespace Mp3Lib
{
    public static class ImageHelper
    {
        /// <summary>
        /// Turns a WPF image into a GDI+ bitmap (through PNG, so transparency is kept). GDI+ reads
        /// from the stream for the bitmap's whole life, so the stream is left open; callers that
        /// keep the image copy it (new Bitmap(...)).
        /// </summary>
        public static Bitmap ToBitmap(BitmapSource source)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));
            var stream = new MemoryStream();
            encoder.Save(stream);
            return new Bitmap(stream);
        }
    }
}
