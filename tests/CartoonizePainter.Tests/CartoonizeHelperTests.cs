/*
 * Runs CartoonizeHelper against converter programs found in a stubs\converters folder above the
 * test output. xUnit builds a new instance for each test, so each test gets its own 160×120 JPEG
 * under a fresh temporary name, deleted again in Dispose. Pictures are read back through GetImage,
 * which leaves the file unlocked for the converters, and compared by counting pixels changed
 * beyond JPEG noise.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace CartoonizePainter.Tests
{
    // One class, so that its tests run one after another on the shared step folder.
    public class CartoonizeHelperTests : IDisposable
    {
        /// <summary>
        /// Walks up from the test output folder until the converters folder appears.
        /// </summary>
        private readonly string exePath = FindConverters();
        private readonly string picture = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".jpg");

        public CartoonizeHelperTests()
        {
            using (var bitmap = new Bitmap(160, 120))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.FromArgb(90, 120, 160));
                // The ellipse gives the picture edges and two colours, so the cartoon and edge
                // steps have something to change.
                graphics.FillEllipse(Brushes.Orange, 30, 20, 100, 80);
                bitmap.Save(picture, ImageFormat.Jpeg);
            }
        }

        public void Dispose()
        {
            File.Delete(picture);
        }

        [Fact]
        public void CartoonEffectChangesThePictureInPlaceAndLeavesItsStepsInPath()
        {
            CartoonizeHelper.DeleteEffectImages();
            var before = Load(picture);

            // 241 - 234 is 7: style 7 / 3 = 2, strength 7 % 3 = 1.
            CartoonizeHelper.CartoonizeImage(exePath, picture, 241, null);

            var after = Load(picture);
            Assert.Equal(before.Size, after.Size);
            // More than 100 of the 19,200 pixels must change clearly.
            Assert.True(ChangedPixels(before, after) > 100);
            Assert.NotEmpty(Directory.GetFiles(CartoonizeHelper.path));
        }

        [Fact]
        public void DeleteEffectImagesEmptiesPath()
        {
            CartoonizeHelper.DeleteEffectImages();
            // The folder exists here because the first DeleteEffectImages creates it.
            File.WriteAllText(Path.Combine(CartoonizeHelper.path, "step.png"), "step");

            CartoonizeHelper.DeleteEffectImages();

            Assert.Empty(Directory.GetFiles(CartoonizeHelper.path));
        }

        [Fact]
        public void ResizeEffectScalesThePicture()
        {
            CartoonizeHelper.CartoonizeImage(exePath, picture, 102, null);

            // 102 picks 75 %: 160 by 120 becomes 120 by 90.
            Assert.Equal(new Size(120, 90), Load(picture).Size);
        }

        [Fact]
        public void TrialSaveWritesTheWatermark()
        {
            var before = Load(picture);

            // The point size is max(12, min(160 / 8, 120 / 4)) = 20.
            CartoonizeHelper.CartoonizeImage(exePath, picture, -1, null);

            Assert.True(ChangedPixels(before, Load(picture)) > 100);
        }

        [Fact]
        public void AnIdWithNoEffectLeavesThePicture()
        {
            var before = File.ReadAllBytes(picture);

            // 500 matches no branch, so no program runs and the file's bytes stay equal.
            CartoonizeHelper.CartoonizeImage(exePath, picture, 500, null);

            Assert.Equal(before, File.ReadAllBytes(picture));
        }

        [Fact]
        public void AFailingConverterThrows()
        {
            File.WriteAllText(picture, "not a picture");

            // ct.exe cannot read the text file and exits non-zero, Run throws, and the file keeps
            // its text.
            Assert.Throws<InvalidOperationException>(() => CartoonizeHelper.CartoonizeImage(exePath, picture, 101, null));
            Assert.Equal("not a picture", File.ReadAllText(picture));
        }

        private static Bitmap Load(string fileName)
        {
            // The cast holds because GetImage returns a Bitmap.
            return (Bitmap)CartoonizeHelper.GetImage(fileName, 0);
        }

        // Pixels that differ by more than JPEG's own losses.
        private static int ChangedPixels(Bitmap before, Bitmap after)
        {
            int changed = 0;
            for (int y = 0; y < before.Height; y++)
            {
                for (int x = 0; x < before.Width; x++)
                {
                    Color a = before.GetPixel(x, y), b = after.GetPixel(x, y);
                    // A pixel counts as changed when its three channel differences sum to more
                    // than 90.
                    if (Math.Abs(a.R - b.R) + Math.Abs(a.G - b.G) + Math.Abs(a.B - b.B) > 90)
                    {
                        changed++;
                    }
                }
            }
            return changed;
        }

        private static string FindConverters()
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(folder.FullName, "stubs", "converters")))
            {
                folder = folder.Parent;
            }
            return Path.Combine(folder.FullName, "stubs", "converters");
        }
    }
}
