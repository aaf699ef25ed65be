using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Database
{
    public static class GetGuiImage
    {
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Transforms from System.Drawing.Bitmap to System.Windows.Media.Imaging.BitmapSource
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static BitmapSource ConvertGdiBitmapToWpfBitmap(System.Drawing.Bitmap source)
        {
            IntPtr hBitmap = IntPtr.Zero;
            try
            {
                // GetHbitmap creates a GDI handle; the BitmapSource copies its pixels, and the
                // handle is deleted below.
                hBitmap = source.GetHbitmap();
                BitmapSource bmpSource = Imaging.CreateBitmapSourceFromHBitmap(
                    hBitmap,
                    IntPtr.Zero,
                    Int32Rect.Empty,
                    System.Windows.Media.Imaging.BitmapSizeOptions.FromWidthAndHeight(source.Width, source.Height));
                return bmpSource;

            }
            catch (Exception exc)
            {
                return null;
            }
            finally
            {
                DeleteObject(hBitmap);
            }
        }

        /// <summary>
        /// Returns a System.Drawing.Image from a file
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static System.Drawing.Image LoadImageFromFile(string source)
        {
            if (!File.Exists(source))
                return null;

            System.Drawing.Image drawingImage = null;

            // The image is copied into a new Bitmap, because an image read from a stream needs
            // that stream for as long as it is used.
            using (var picture = File.OpenRead(source))
            using (var streamImage = System.Drawing.Image.FromStream(picture))
            {
                drawingImage = new System.Drawing.Bitmap(streamImage);
            }

            return drawingImage;
        }

        /// <summary>
        /// Returns the image at the given path as a System.Windows.Media.Imaging.BitmapSource
        /// </summary>
        /// <param name="path"></param>
        /// <param name="meta_id"></param>
        /// <returns></returns>
        public static BitmapSource GuiImage(string path, int meta_id)
        {
            try
            {
                // Both branches of the conditional check the same condition, so the second test
                // never changes the result.
                System.Drawing.Image drawingImage =
                    !File.Exists(path) ? new System.Drawing.Bitmap(@"Img/Archive/inexistent.jpg") : !File.Exists(path) ? new System.Drawing.Bitmap(@"Img/Archive/inexistent.jpg") : Database.GetGuiImage.LoadImageFromFile(path);

                if (drawingImage == null)
                {
                    drawingImage = new System.Drawing.Bitmap(@"Img/Archive/undefined.jpg");
                }

                BitmapSource bmpSource = Database.GetGuiImage.ConvertGdiBitmapToWpfBitmap((System.Drawing.Bitmap)drawingImage);
                return bmpSource;

            }
            catch (Exception exc)
            {
                return null;
            }
        }
    }
}
