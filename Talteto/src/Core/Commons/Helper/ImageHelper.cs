using System;
using System.IO;
using System.Windows.Media.Imaging;
using AbLog.Commons.Interfaces;

namespace Talteto.Core.Commons.Helper
{
    public static class ImageHelper
    {
        /// <summary>
        /// Decodes image file data (e.g. a downloaded cover). The image is read completely and
        /// frozen, so it can be used on any thread. Data that is no image is logged and gives null.
        /// </summary>
        public static BitmapImage ToImage(this byte[] data, IAbLog log)
        {
            try
            {
                using (var stream = new MemoryStream(data))
                {
                    var image = new BitmapImage();
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = stream;
                    image.EndInit();
                    image.Freeze();
                    return image;
                }
            }
            catch (Exception ex)
            {
                log?.Error("Could not read image data.", ex);
                return null;
            }
        }
    }
}
