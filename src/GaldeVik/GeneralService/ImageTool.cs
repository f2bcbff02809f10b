/*
 * Turns a System.Drawing image (a logo decoded from Base64) into a WPF image source.
 */
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GaldeVik.GeneralService
{
    public static class ImageTool
    {
        public static ImageSource ConvertImageToBitmapImage(System.Drawing.Image image)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                // Save leaves the stream at its end, so it is rewound before the bitmap reads it.
                ms.Position = 0;
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                // OnLoad makes EndInit read the whole stream, so the bitmap still works after the
                // using block disposes it.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = ms;
                bitmap.EndInit();
                // Frozen, the bitmap is read-only and usable from any thread.
                bitmap.Freeze();
                return bitmap;
            }
        }
    }
}
