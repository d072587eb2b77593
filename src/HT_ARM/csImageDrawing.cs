/*
 * Converts images between byte buffers, GDI+ images and frozen WPF bitmaps, and shrinks images to
 * a size limit. ImageToBitmapImage goes through a PNG byte copy and byteToBitmapImage.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;

namespace HT_ARM
{
    public static class csImageDrawing
    {
        public static Image BufferToImage(byte[] buffer)
        {
            // The stream is not disposed, because GDI+ needs the source stream for as long as the
            // image lives.
            return Image.FromStream(new MemoryStream(buffer));
        }

        /// <summary>Copy of src whose longer side is at most maxSize; false when it cannot be drawn.</summary>
        public static bool ImageReMaxSize(Image src, int maxSize, out Image dst)
        {
            dst = null;
            try
            {
                // Example: 4000x3000 with maxSize 1000 gives scale 0.25 and 1000x750; a 500x400
                // image keeps scale 1 and is copied at its own size.
                double scale = Math.Min(1.0, (double)maxSize / Math.Max(src.Width, src.Height));
                // Math.Max keeps each side at least 1 pixel; for example, 5000x2 with maxSize 100
                // gives 100x1 instead of 100x0.
                Bitmap bmp = new Bitmap(Math.Max(1, (int)(src.Width * scale)), Math.Max(1, (int)(src.Height * scale)));
                using (Graphics g = Graphics.FromImage(bmp))
                    g.DrawImage(src, 0, 0, bmp.Width, bmp.Height);
                dst = bmp;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static BitmapImage ImageToBitmapImage(Image img)
        {
            MemoryStream ms = new MemoryStream();
            img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            ms.Position = 0;
            return byteToBitmapImage(ms.ToArray());
        }

        public static BitmapImage byteToBitmapImage(byte[] buffer)
        {
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            // OnLoad decodes all the data during EndInit, so the bitmap does not depend on the
            // stream afterwards.
            bi.CacheOption = BitmapCacheOption.OnLoad;
            bi.StreamSource = new MemoryStream(buffer);
            bi.EndInit();
            // Freezing makes the bitmap read-only, so it can be used from threads other than the
            // one that created it.
            bi.Freeze();
            return bi;
        }
    }
}
