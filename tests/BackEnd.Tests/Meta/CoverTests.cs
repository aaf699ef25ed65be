/*
 * These tests cover the whole life of cover images. ImageDownloader fetches covers from the
 * TmdbStub server, ImageLocalLoader imports, copies and restores local covers, HelperImageLoader
 * renders scaled covers, and HelperImageCleaner deletes image files that no archived Meta needs.
 * Each test first points the ImageFolder setting at a fresh folder with NewImageFolder, then adds
 * its Meta rows with AddArchivedMeta, so the files it checks belong only to that test. Pixel
 * content is judged on TwoToneJpeg sources by counting mid-grey pixels, which show up only where
 * black and white get mixed by scaling, blurring or drawn text.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Database;
using GetMetaDataLib;
using Xunit;

namespace BackEnd.Tests.Meta
{
    /// <summary>
    /// All classes in the Global collection run one after another. That matters here because these
    /// tests change process-wide Preferences settings and share one database.
    /// </summary>
    [Collection("Global")]
    public class CoverTests : IClassFixture<TmdbStub>
    {
        readonly TmdbStub stub;
        /// <summary>
        /// This is the shared test database, so listings also return rows made by other tests;
        /// every lookup below filters by its own meta_id.
        /// </summary>
        readonly SQLiteDatabase db;

        public CoverTests(TmdbStub stub)
        {
            this.stub = stub;
            db = MetaEnv.Db();
        }

        /// <summary>A JPEG whose left half is black and right half white.</summary>
        static string TwoToneJpeg(int width, int height)
        {
            // Every call gets its own new folder, so several sources in one test never overwrite
            // each other.
            var path = Path.Combine(MetaEnv.NewFolder(), "src.jpg");
            using (var bmp = new Bitmap(width, height))
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                // The division is integer division: for width 120, columns 0 to 59 are black and
                // 60 to 119 stay white.
                g.FillRectangle(Brushes.Black, 0, 0, width / 2, height);
                bmp.Save(path, ImageFormat.Jpeg);
            }
            return path;
        }

        /// <summary>
        /// Only the red channel is read, which is enough because every image here is grey. Pure
        /// black (0) and white (255) fall outside the open range 60 to 195, so a row counts only
        /// the blended pixels.
        /// </summary>
        static int MidGreyPixelsInRow(Bitmap bmp, int y)
            => Enumerable.Range(0, bmp.Width).Count(x => bmp.GetPixel(x, y).R > 60 && bmp.GetPixel(x, y).R < 195);

        [Fact]
        public void ImageDownloader_ListsMetasWithoutImageAndDownloadsTheirCovers()
        {
            var img = MetaEnv.NewImageFolder();
            // With bigId the meta_id exceeds Int16.MaxValue, so the listing, the download and the
            // file names all run with an id that would not fit 16 bits.
            var id = MetaEnv.AddArchivedMeta("Harbor", stub.BaseUrl + "/t/p/original/harbor.png", bigId: true);

            var obj = ImageDownloader.GetLoadObjListByDboMetaWithoutImage(db).Single(o => o.meta_id == id);
            Assert.True(ImageDownloader.DownloadImageForMeta(obj));

            // A successful download is expected to leave four files, each named by the meta_id
            // plus a variant suffix.
            foreach (var variant in new[] { "_coverOri", "_cover", "_coverBlurred", "_coverThumb" })
                Assert.True(File.Exists(Path.Combine(img, id + variant + ".jpg")), variant);
            // Thumbnail width follows height 400: 240 × 400 / 360 = 266.67, and the expected 266
            // shows the fraction is dropped.
            using (var thumb = Image.FromFile(Path.Combine(img, id + "_coverThumb.jpg")))
                Assert.Equal(new Size(266, 400), thumb.Size); // the stand-in's 240x360 cover, scaled
            // A new DboMeta(id) reloads the row, so this checks that the download saved
            // coverUpdateTime to the database.
            Assert.True(DateTime.Now - new DboMeta(id).coverUpdateTime < TimeSpan.FromMinutes(1));
            // The download must move the Meta out of the "without image" listing and into the
            // "with image" listing.
            Assert.Contains(ImageDownloader.GetLoadObjListByDboMetaWithImage(db), o => o.meta_id == id);
            Assert.DoesNotContain(ImageDownloader.GetLoadObjListByDboMetaWithoutImage(db), o => o.meta_id == id);
        }

        [Fact]
        public void ImageDownloader_SkipsMissingCovers()
        {
            MetaEnv.NewImageFolder();
            // The URL names a file the server does not provide, and DownloadImageForMeta is
            // expected to report that with false rather than throw.
            var id = MetaEnv.AddArchivedMeta("No poster", stub.BaseUrl + "/t/p/original/nothere.png");
            var obj = ImageDownloader.GetLoadObjListByDboMetaWithoutImage(db).Single(o => o.meta_id == id);
            Assert.False(ImageDownloader.DownloadImageForMeta(obj));
        }

        [Fact]
        public void ImageLocalLoader_ImportsCopiesAndRestoresLocalCovers()
        {
            var img = MetaEnv.NewImageFolder();
            var src = TwoToneJpeg(120, 180);
            var a = MetaEnv.AddArchivedMeta("Local A", src, bigId: true);
            // B has no cover of its own and only receives the copy from a.
            var b = MetaEnv.AddArchivedMeta("Local B", "");
            // The load object is built by hand with coverPath set to a local file, instead of
            // being taken from a listing.
            var objA = new MetaImageLoadObj { meta_id = a, coverPath = src };

            Assert.True(ImageLocalLoader.LocalImageForMeta(objA));
            // A local import keeps the original in the manImgBck subfolder as well as writing the
            // variants into the image folder itself.
            Assert.True(File.Exists(Path.Combine(img, "manImgBck", a + "_coverOri.jpg")));
            Assert.True(File.Exists(Path.Combine(img, a + "_coverThumb.jpg")));

            Assert.True(ImageLocalLoader.CopyImageForMeta(objA, b));
            // The copy must make b's _cover byte for byte equal to a's.
            Assert.Equal(File.ReadAllBytes(Path.Combine(img, a + "_cover.jpg")), File.ReadAllBytes(Path.Combine(img, b + "_cover.jpg")));

            // Once the working _coverOri is gone while its manImgBck backup remains, a becomes
            // restorable. Assert.Single also fails if b or any other row is listed.
            File.Delete(Path.Combine(img, a + "_coverOri.jpg"));
            var restore = Assert.Single(ImageLocalLoader.GetLoadObjForManImgRestore(db));
            Assert.Equal(a, restore.meta_id);
            Assert.True(ImageLocalLoader.RestoreManImgBackup(restore));
            Assert.True(File.Exists(Path.Combine(img, a + "_coverOri.jpg")));
        }

        [Fact]
        public void CreateImage_ScalesAddsBackgroundAndTitleAndSavesTheMeta()
        {
            var img = MetaEnv.NewImageFolder();
            var id = MetaEnv.AddArchivedMeta("Wide", "");
            var src = TwoToneJpeg(270, 100); // landscape: gets a 135:190 background

            HelperImageLoader.CreateImage(src, 400, false, "plain", id);
            HelperImageLoader.CreateImage(src, 400, false, "titled", id, "Title");

            using (var plain = new Bitmap(Path.Combine(img, "plain.jpg")))
            using (var titled = new Bitmap(Path.Combine(img, "titled.jpg")))
            {
                // A landscape source gets a 135:190 frame: 400 × 135 / 190 = 284.2, so the
                // expected size is 284x400.
                Assert.Equal(new Size(284, 400), plain.Size);
                Assert.NotEqual(Color.White.ToArgb(), plain.GetPixel(20, 350).ToArgb()); // average colour below
                // Rows 170 to 319 are compared. The titled image must differ from the plain one in
                // at least one row, which shows the title was drawn in that band.
                Assert.True(Enumerable.Range(170, 150).Any(y => MidGreyPixelsInRow(titled, y) != MidGreyPixelsInRow(plain, y)));
            }
            // Passing a meta id makes CreateImage save that Meta, which this checks through a
            // fresh coverUpdateTime.
            Assert.True(DateTime.Now - new DboMeta(id).coverUpdateTime < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void CreateImage_ForAnUnknownMetaIdAddsNoMetaRow()
        {
            var img = MetaEnv.NewImageFolder();
            // ExecuteScalar returns a string, so the row counts before and after are compared as
            // strings.
            var rows = db.ExecuteScalar("SELECT COUNT(*) FROM Meta");
            // No Meta row has id int.MaxValue. The image is still written, but no row may be
            // created for it.
            HelperImageLoader.CreateImage(TwoToneJpeg(100, 150), 300, false, "unknown", int.MaxValue);
            Assert.True(File.Exists(Path.Combine(img, "unknown.jpg")));
            Assert.Equal(rows, db.ExecuteScalar("SELECT COUNT(*) FROM Meta"));
        }

        [Fact]
        public void CreateImageVirtually_BlursInMemory()
        {
            var src = TwoToneJpeg(100, 150);
            // CreateImageVirtually returns the encoded image as bytes instead of writing a file. A
            // 100x150 source at height 300 gives 200x300.
            using (var sharp = new Bitmap(new MemoryStream(HelperImageLoader.CreateImageVirtually(src, 300, false))))
            using (var blurred = new Bitmap(new MemoryStream(HelperImageLoader.CreateImageVirtually(src, 300, true))))
            {
                Assert.Equal(new Size(200, 300), blurred.Size);
                // In the middle row, the blurred version must have more than 10 blended pixels
                // beyond the sharp one.
                Assert.True(MidGreyPixelsInRow(blurred, 150) > MidGreyPixelsInRow(sharp, 150) + 10);
            }
            // A source path that does not exist yields an empty array instead of an exception.
            Assert.Empty(HelperImageLoader.CreateImageVirtually(src + ".missing", 300, false));
        }

        [Fact]
        public void HelperImageCleaner_DeletesOnlyCoversNoArchivedMetaReferences()
        {
            var img = MetaEnv.NewImageFolder();
            var id = MetaEnv.AddArchivedMeta("Kept", "");
            // This Meta is saved without an Archive row, so nothing references it.
            var unarchived = new DboMeta { name = "Loose", nameSub = "" };
            unarchived.Save();
            // There are five files: two belong to the archived id, one has its id behind an "x"
            // prefix, one belongs to the unreferenced Meta, and one is not an image.
            foreach (var name in new[] { id + "_cover.jpg", id + "_coverThumb.jpg", "x" + id + "_cover.jpg", unarchived.meta_id + "_cover.jpg", "notes.txt" })
                File.WriteAllText(Path.Combine(img, name), "");

            HelperImageCleaner.CleanUnusedImages(db);

            // Ordinal order puts the digit-led names first and "_cover.jpg" before
            // "_coverThumb.jpg", because '.' sorts before 'T'. Only the archived id's files and
            // notes.txt may survive.
            Assert.Equal(new[] { id + "_cover.jpg", id + "_coverThumb.jpg", "notes.txt" },
                Directory.GetFiles(img).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            // The id query must list the unarchived Meta and leave out the archived one.
            Assert.Contains(unarchived.meta_id, HelperImageCleaner.GetMetaIdsHavingNoReference(db));
            Assert.DoesNotContain(id, HelperImageCleaner.GetMetaIdsHavingNoReference(db));
        }
    }
}
