/*
 * Turns a source picture on disk into fixed-height JPEG variants. CreateImage and
 * CreateImageVirtually both call CreateImageIntern, which loads the file and rescales it to the
 * requested height. A landscape picture is first padded onto a taller 135:190 canvas, with a
 * sampled background colour and an optional title. The caller may then blur the scaled bitmap in
 * place with ImageTools.FastBlur. The result is written either to the image folder, with the
 * matching DboMeta record stamped, or to an in-memory byte array, and the caller disposes both
 * bitmaps.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Security;

using Database;
using Utils;
using static Utils.Preferences;

namespace GetMetaDataLib
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public static class HelperImageLoader
    {
        /// <summary>
        /// Returns the rendered picture as JPEG bytes and does not touch disk or database. A
        /// missing source file yields an empty array, because the stream is still empty when
        /// ToArray runs. No title is drawn, since an empty coverTitel is passed, and a failed blur
        /// is swallowed so the unblurred picture is still returned.
        /// </summary>
        [Obfuscation(Exclude = true, ApplyToMembers = true)]
        public static byte[] CreateImageVirtually(string pathOri, int resultHeight, bool resultBlurred)
        {
            var mem = new System.IO.MemoryStream();
            if (File.Exists(pathOri))
            {
                Image imageOri;
                Bitmap imageScaled = null;
                CreateImageIntern(pathOri, resultHeight, string.Empty, out imageOri, out imageScaled);
                try
                {
                    if (resultBlurred)
                        ImageTools.FastBlur(imageScaled, 16);
                }
                catch (Exception) { }
                if (imageScaled != null)
                    imageScaled.Save(mem, ImageFormat.Jpeg);
                else if (imageOri != null)
                    imageOri.Save(mem, ImageFormat.Jpeg);
                if (imageScaled != null)
                    imageScaled.Dispose();
                imageOri.Dispose();
            }
            return mem.ToArray();
        }

        /// <summary>
        /// Writes &lt;resultName&gt;.jpg into Settings.ImageFolder, then stamps coverUpdateTime on
        /// the meta record. A missing source returns without writing anything or touching the
        /// database. Callers in this library use three variants: 1280 plain, 1280 blurred and 400
        /// for thumbnails.
        /// </summary>
        public static void CreateImage(string pathOri, int resultHeight, bool resultBlurred, string resultName, int _meta_id, string coverTitel = "")
        {
            if (File.Exists(pathOri))
            {
                Image imageOri;
                Bitmap imageScaled = null;
                CreateImageIntern(pathOri, resultHeight, coverTitel, out imageOri, out imageScaled);
                //Delete
                try
                {
                    // The old file is removed before saving, so a failed save leaves no file
                    // rather than the previous variant. A delete failure, such as a locked file,
                    // is ignored.
                    File.Delete(Path.Combine(Settings.ImageFolder, resultName + ".jpg"));
                }
                catch (Exception ex) { }
                //Blur
                try
                {
                    if (resultBlurred)
                        ImageTools.FastBlur(imageScaled, 16);
                    // Blur and save share one try, so a blur failure also skips the save; the
                    // database is updated either way.
                    imageScaled.Save(Path.Combine(Settings.ImageFolder, resultName + ".jpg"), ImageFormat.Jpeg);
                }
                catch (Exception ex) { }
                //Update db
                DboMeta dboMetaForImage = new DboMeta(_meta_id);
                dboMetaForImage.quickSave = true;
                dboMetaForImage.coverUpdateTime = System.DateTime.Now;
                // The record is saved only when meta_id resolves to a positive id.
                if (dboMetaForImage.meta_id > 0)
                    dboMetaForImage.Save();

                if (imageScaled != null)
                    imageScaled.Dispose();
                imageOri.Dispose();
            }
        }

        /// <summary>
        /// Loads pathOri and returns both the working picture and a copy scaled to resultHeight.
        /// Square and portrait pictures go straight to scaling. Landscape ones are first placed at
        /// the top of a canvas of the same width and width × 190 / 135 height, and coverTitel is
        /// drawn only on such padded canvases.
        /// </summary>
        private static void CreateImageIntern(string pathOri, int resultHeight, string coverTitel, out Image imageOri, out Bitmap imageScaled)
        {
            imageOri = Image.FromFile(pathOri);
            imageScaled = null;

            if (imageOri.Height < imageOri.Width)
            {
                // Hintergrund hinzufugen
                Color bgColor = Color.White;
                try
                {
                    // Samples a 5×5 grid limited to the lower half of the picture. The colour
                    // stays White if sampling throws, for example when the image is not a Bitmap.
                    bgColor = GetAverageColor((Bitmap)imageOri, 5, 50);
                }
                catch (Exception ex) { }

                int newWidthForImageBack = imageOri.Width;
                // Example: width 1350 gives (int)(1350 / 135 × 190) = 1900.
                int newHeightForImageBack = (int)(newWidthForImageBack / 135d * 190d);
                Bitmap imageBack = new Bitmap(newWidthForImageBack, newHeightForImageBack);
                try
                {
                    using (Graphics g = Graphics.FromImage(imageBack))
                    {
                        g.DrawImage(imageOri, new Rectangle(0, 0, imageOri.Width, imageOri.Height));
                        g.FillRectangle(new System.Drawing.SolidBrush(bgColor), new Rectangle(0, imageOri.Height, imageBack.Width, imageBack.Height));

                        // Now draw the gradient inside the region
                        //

                        int gradientBegin = (int)(imageOri.Height / 5d * 4d);
                        // The gradient covers the bottom fifth of the original. For a height of
                        // 800 it starts at 640 and is 160 high, fading from a fully transparent
                        // bgColor to the opaque colour so the photo blends into the fill below it.
                        int gradientHeight = (int)((double)imageOri.Height - (double)gradientBegin);

                        Color gradientBgColor = Color.FromArgb(0, bgColor.R, bgColor.G, bgColor.B);

                        // The brush rectangle starts 2 pixels above the filled band and ends at
                        // the same row, the bottom of the original.
                        g.FillRectangle(new System.Drawing.Drawing2D.LinearGradientBrush(
                            new Rectangle(0, gradientBegin - 2, imageBack.Width, gradientHeight + 2), gradientBgColor, bgColor,
                            System.Drawing.Drawing2D.LinearGradientMode.Vertical), new Rectangle(0, gradientBegin, imageBack.Width, gradientHeight)); 
                    }
                    // Only after drawing succeeds is the source disposed and replaced by the
                    // canvas. If drawing throws, imageOri still holds the original.
                    imageOri.Dispose();
                    imageOri = imageBack;

                }
                catch (Exception ex) { }

                // cover title
                if (coverTitel != "")
                {
                    try
                    {
                        using (Graphics g = Graphics.FromImage(imageBack))
                        {
                            // The title box is inset 5% on each side, starts at canvas height /
                            // 2.3 and reaches the bottom. For a 1350×1900 canvas that is x = 67, y
                            // = 826, 1216 wide and 1074 high.
                            float coverTitelXOffset = (int)Math.Floor(newWidthForImageBack * 0.05);
                            float coverTitelYOffset = (int)Math.Floor(newHeightForImageBack / 2.3);
                            float coverTitelMaxWidth = newWidthForImageBack - (coverTitelXOffset * 2);
                            float coverTitelMaxHeight = newHeightForImageBack - coverTitelYOffset;

                            string coverTitelFontFamily = "Impact";
                            float coverTitelCharCountWidth = 0; // breite eines großen zeichens
                            int coverTitelFontSize = 12;

                            Font coverTitelFont = new Font(coverTitelFontFamily, coverTitelFontSize, FontStyle.Regular);
                            string globleWidthTestString = "W";
                            int globleCount = 7;

                            coverTitelCharCountWidth = g.MeasureString(globleWidthTestString, coverTitelFont).Width;
                            // The font grows one point at a time from 12 until seven widths of "W"
                            // reach the box width, and each discarded font is disposed. Longer
                            // text wraps inside the rectangle when drawn.
                            while ((coverTitelCharCountWidth * globleCount) < coverTitelMaxWidth)
                            {
                                coverTitelFontSize++;
                                coverTitelFont.Dispose();
                                coverTitelFont = new Font(coverTitelFontFamily, coverTitelFontSize);
                                coverTitelCharCountWidth = g.MeasureString(globleWidthTestString, coverTitelFont).Width;
                            }

                            // Brightness is the integer mean of R, G and B. Above 170 the title is
                            // black, otherwise white, both at alpha 200. Example: (200, 190, 180)
                            // averages 190 and gets black text.
                            int colorSum = (bgColor.R + bgColor.G + bgColor.B);
                            float colorBright = colorSum / 3;
                            SolidBrush coverTitelBrush = new SolidBrush(System.Drawing.Color.FromArgb(200, System.Drawing.Color.White));
                            if (colorBright > 170)
                                coverTitelBrush = new SolidBrush(System.Drawing.Color.FromArgb(200, System.Drawing.Color.Black));

                            g.DrawString(coverTitel, coverTitelFont, coverTitelBrush, new RectangleF(coverTitelXOffset, coverTitelYOffset * 1, coverTitelMaxWidth, coverTitelMaxHeight));
                            coverTitelFont.Dispose();
                        }
                        // add coverTitel
                        imageOri = imageBack;
                    }
                    catch (Exception ex) { }
                }
            }
            // bild + bg

            int scaledHeight = resultHeight;
            // Width keeps the aspect ratio. A 1350×1900 picture at resultHeight 1280 gives
            // scaleFactor 1.484375 and width (int)909.47 = 909.
            float scaleFactor = (float)imageOri.Height / (float)scaledHeight;
            int scaledWidth = (int)((float)imageOri.Width / scaleFactor);
            imageScaled = new Bitmap(scaledWidth, scaledHeight);

            using (Graphics g = Graphics.FromImage(imageScaled))
            {
                g.DrawImage(imageOri, new Rectangle(0, 0, imageScaled.Width, imageScaled.Height));
            }
        }

        /// <summary>
        /// Averages a Quality×Quality grid of pixels, skipping rows above xOffsetInPercent of the
        /// height. Example: 1000×600 with Quality 5 and offset 50 samples x = 199…999 at y = 359,
        /// 479 and 599, which is 15 pixels. No qualifying point, or an image narrower than Quality
        /// (x becomes -1), throws inside the try and returns White.
        /// </summary>
        private static Color GetAverageColor(Bitmap img, int Quality,int xOffsetInPercent = 0)
        {
            //Quality: amount of horizontal and vertical steps
          
            System.Collections.ArrayList colors = new System.Collections.ArrayList();

            Int32 sumR = 0;
            Int32 sumG = 0;
            Int32 sumB = 0;

            int stepX = img.Width / Quality;
            int stepY = img.Height / Quality;

            int yOffset = Convert.ToInt32((xOffsetInPercent / 100f) * img.Height);

            int imgPartX = (int)Math.Floor((double)stepX);
            int imgPartY = (int)Math.Floor((double)stepY);
            Color avgcolor = Color.White;

            try
            {
                for (int x = 1; x <= Quality; x++)
                {
                    int posX = (imgPartX * x) - 1;
                        
                   

                    for (int y = 1; y <= Quality; y++)
                    {
                        int posY = (imgPartY  * y) -1;
                        if (yOffset <= posY)
                        {
                            colors.Add(img.GetPixel(posX, posY));
                        }
                    }
                }

                foreach (Color searchcolor in colors)
                {
                    sumR += searchcolor.R;
                    sumB += searchcolor.B;
                    sumG += searchcolor.G;
                }

                Color avgcolorNew = Color.FromArgb(sumR / colors.Count, sumG / colors.Count, sumB / colors.Count);
                avgcolor = avgcolorNew;
            }
            catch (Exception ex)
            {
                return avgcolor;
            }

            return avgcolor;
        }

        public class ImageTools
        {
            /// <summary>
            /// Box blur of width 2·radius+1 done in place. A horizontal pass fills the per-channel
            /// arrays r, g and b, then a vertical pass averages those into the output. Each pass
            /// keeps a running window sum, adding the pixel that enters and subtracting the one
            /// that leaves, so the cost does not grow with radius. Edge pixels are repeated, and
            /// alpha is discarded: every output pixel is opaque.
            /// </summary>
            public static void FastBlur(Bitmap SourceImage, int radius)
            {
                Rectangle imageRectangle = new Rectangle(0, 0, SourceImage.Width, SourceImage.Height);

                // First create a dst ARGB bitmap and get access to its raw memory
                int widthInt = imageRectangle.Width;
                int heightInt = imageRectangle.Height;
                int[] bitmapData = new int[imageRectangle.Width * imageRectangle.Height];

                int[] sourceData = new int[imageRectangle.Width * imageRectangle.Height];
                // The pixels are read as 32bpp ARGB ints in row order. The lock is released during
                // the computation and taken again to write the result back.
                BitmapData sourceBitmapData = SourceImage.LockBits(imageRectangle, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
                Marshal.Copy(sourceBitmapData.Scan0, sourceData, 0, sourceData.Length);
                SourceImage.UnlockBits(sourceBitmapData);

                // Cannot do much without some blur
                if (radius < 1) return;

                // Using a sliding window of the kernel

                int wm = widthInt - 1;
                int hm = heightInt - 1;
                int wh = widthInt * heightInt;
                int div = radius + radius + 1;

                int[] r = new int[wh];
                int[] g = new int[wh];
                int[] b = new int[wh];
                int rsum, gsum, bsum, x, y, i, yp, yi, yw;

                int[] vmin = new int[System.Math.Max(widthInt, heightInt)];
                int[] vmax = new int[System.Math.Max(widthInt, heightInt)];

                // dv maps a window sum to its average without a division per pixel. With radius
                // 16, div is 33; the largest sum 255 × 33 = 8415 fits in the 8448 entries, and
                // dv[8415] = 255.
                int[] dv = new int[256 * div];
                for (i = 0; i < 256 * div; i++)
                {
                    dv[i] = (i / div);
                }

                yw = yi = 0;

                // Fast horizontal pass
                for (y = 0; y < heightInt; y++)
                {
                    rsum = gsum = bsum = 0;
                    // This is the starting window for x = 0. Negative indices clamp to pixel 0, so
                    // that pixel is counted radius+1 times.
                    for (i = -radius; i <= radius; i++)
                    {
                        int rgb = sourceData[yi + min(wm, max(i, 0))];
                        rsum += (rgb & 0xff0000) >> 16;
                        gsum += (rgb & 0x00ff00) >> 8;
                        bsum += rgb & 0x0000ff;
                    }

                    for (x = 0; x < widthInt; x++)
                    {
                        r[yi] = dv[rsum];
                        g[yi] = dv[gsum];
                        b[yi] = dv[bsum];

                        // vmin holds the index entering the window and vmax the one leaving it.
                        // Both depend only on x, so they are filled on the first row and reused
                        // for every row.
                        if (y == 0)
                        {
                            vmin[x] = min(x + radius + 1, wm);
                            vmax[x] = max(x - radius, 0);
                        }

                        int prt = sourceData[yw + vmin[x]];
                        int pbl = sourceData[yw + vmax[x]];

                        // The channels are masked before subtracting, so each difference is an
                        // exact multiple of the channel's place value. The arithmetic shift then
                        // gives the signed change even when it is negative.
                        rsum += ((prt & 0xff0000) - (pbl & 0xff0000)) >> 16;
                        gsum += ((prt & 0x00ff00) - (pbl & 0x00ff00)) >> 8;
                        bsum += (prt & 0x0000ff) - (pbl & 0x0000ff);
                        yi++;
                    }
                    yw += widthInt;
                }

                // Fast vertical pass
                for (x = 0; x < widthInt; x++)
                {
                    rsum = gsum = bsum = 0;
                    // Row offsets start radius rows above the top, and max(0, …) clamps them to
                    // row 0.
                    int yp2 = -radius * widthInt;
                    for (i = -radius; i <= radius; i++)
                    {
                        yi = max(0, yp2) + x;

                        rsum += r[yi];
                        gsum += g[yi];
                        bsum += b[yi];

                        yp2 += widthInt;
                    }

                    yi = x;

                    for (y = 0; y < heightInt; y++)
                    {
                        bitmapData[yi] = unchecked((int)0xff000000) | (dv[rsum] << 16) | (dv[gsum] << 8) | dv[bsum];

                        // Here vmin and vmax are reused as row offsets (row × width), computed on
                        // the first column. Their length, max(width, height), fits both uses.
                        if (x == 0)
                        {
                            vmin[y] = min(y + radius + 1, hm) * widthInt;
                            vmax[y] = max(y - radius, 0) * widthInt;
                        }

                        int p1 = x + vmin[y];
                        int p2 = x + vmax[y];

                        rsum += r[p1] - r[p2];
                        gsum += g[p1] - g[p2];
                        bsum += b[p1] - b[p2];

                        yi += widthInt;
                    }
                }

                BitmapData bmData = SourceImage.LockBits(imageRectangle,
                    ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
                Marshal.Copy(bitmapData, 0, bmData.Scan0, bitmapData.Length);
                SourceImage.UnlockBits(bmData);
            }

            private static int min(int a, int b)
            {
                return Math.Min(a, b);
            }

            private static int max(int a, int b)
            {
                return Math.Max(a, b);
            }

        }

        private static Bitmap Blur(Bitmap image, int blurSize)
        {
            return Blur(image, new Rectangle(0, 0, image.Width, image.Height), blurSize);
        }

        /// <summary>
        /// Returns a new bitmap and reads the input only for the first copy. For each pixel in
        /// rectangle, it averages the blurSize×blurSize block starting there and paints the block
        /// in that colour. Reads come from the bitmap being painted, so earlier blocks feed into
        /// later averages.
        /// </summary>
        private static Bitmap Blur(Bitmap image, Rectangle rectangle, int blurSize)
        {
            Bitmap blurred = new Bitmap(image.Width, image.Height);

            // make an exact copy of the bitmap provided
            using (Graphics graphics = Graphics.FromImage(blurred))
            graphics.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height),
                new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);

            // blur the image
            for (int xx = rectangle.X; xx < rectangle.X + rectangle.Width; xx++)
            {
                for (int yy = rectangle.Y; yy < rectangle.Y + rectangle.Height; yy++)
                {
                    int avgR = 0, avgG = 0, avgB = 0;
                    int blurPixelCount = 0;

                    // average the color of the red, green and blue for each pixel in the
                    // blur size while making sure you don't go outside the image bounds
                    for (int x = xx; (x < xx + blurSize && x < image.Width); x++)
                        for (int y = yy; (y < yy + blurSize && y < image.Height); y++)
                        {
                            Color pixel = blurred.GetPixel(x, y);

                            avgR += pixel.R;
                            avgG += pixel.G;
                            avgB += pixel.B;

                            blurPixelCount++;
                        }

                    avgR = avgR / blurPixelCount;
                    avgG = avgG / blurPixelCount;
                    avgB = avgB / blurPixelCount;

                    // now that we know the average for the blur size, set each pixel to that color
                    for (int x = xx; x < xx + blurSize && x < image.Width && x < rectangle.Width; x++)
                        for (int y = yy; y < yy + blurSize && y < image.Height && y < rectangle.Height; y++)
                            blurred.SetPixel(x, y, Color.FromArgb(avgR, avgG, avgB));
                }
            }

            return blurred;
        }
    }
}
