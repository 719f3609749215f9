using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;

namespace CartoonizePainter
{
    public partial class CartoonizeHelper
    {
        /// <summary>
        /// The folder where the converter writes the image of each step that it runs.
        /// </summary>
        private static readonly string _path = Path.Combine(Path.GetTempPath(), "CartoonizePainterSteps");

        /// <summary>
        /// The sizes of the resize toolbox's effects 100 to 103, in percent.
        /// </summary>
        private static readonly int[] resizePercentages = { 25, 50, 75, 150 };

        /// <summary>
        /// Empties the step folder, and creates it when it is missing.
        /// </summary>
        public static void DeleteEffectImages()
        {
            Directory.CreateDirectory(_path);
            foreach (var file in Directory.GetFiles(_path))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Replaces imageFile with the picture that effectId makes of it, through the converter
        /// programs in exePath: ca.exe (G'MIC), ct.exe and cpst.exe (ImageMagick's convert and
        /// composite). An id with no effect leaves the picture as it is. One conversion runs at a
        /// time, as they share the step images.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void CartoonizeImage(string exePath, string imageFile, int effectId, string imageMagickPath)
        {
            string picture = Quote(imageFile);
            if (effectId >= 234 && effectId <= 285)
            {
                // The buttons come in threes: (id - 234) / 3 is the style and (id - 234) % 3 its
                // strength. A style sets the colour levels and the line thickness, a strength the
                // smoothing and the colour boost.
                int style = (effectId - 234) / 3;
                int strength = (effectId - 234) % 3;
                // The step images keep their names, so that UpdatePercentage counts one conversion's steps.
                Directory.CreateDirectory(_path);
                string cartoon = Quote(Path.Combine(_path, "1_cartoon.png"));
                string lines = Quote(Path.Combine(_path, "2_lines.png"));
                Run(exePath, "ca.exe", string.Format(CultureInfo.InvariantCulture, "{0} -cartoon {1},200,20,{2},{3},{4} -o {5}",
                    picture, 1 + strength * 2, 0.25 + style / 6 * 0.5, 1 + strength * 0.5, 4 + style % 6 * 2, cartoon));
                Run(exePath, "ct.exe", string.Format("{0} -colorspace Gray -edge {1} -negate {2}", cartoon, 1 + style / 6, lines));
                Run(exePath, "cpst.exe", string.Format("-compose Multiply {0} {1} {2}", lines, cartoon, picture));
            }
            else if (effectId >= 100 && effectId <= 103)
            {
                Run(exePath, "ct.exe", string.Format("{0} -resize {1}% {0}", picture, resizePercentages[effectId - 100]));
            }
            else if (effectId == -1)
            {
                // The trial watermark, the licence check's only mark on a saved picture.
                int pointSize;
                using (var image = GetImage(imageFile, 0))
                {
                    pointSize = Math.Max(12, Math.Min(image.Width / 8, image.Height / 4));
                }
                Run(exePath, "ct.exe", string.Format("{0} -gravity Center -fill #FFFFFFB0 -stroke #000000B0 -pointsize {1} -annotate 0 \"Trial version\" {0}",
                    picture, pointSize));
            }
            else if (effectId >= 1000)
            {
                using (var image = GetImage(imageFile, effectId))
                {
                    image.Save(imageFile, ImageFormat.Jpeg);
                }
            }
        }

        /// <summary>
        /// The picture in fileName, without keeping the file locked; for an effect id of 1000 and
        /// more, the mask that GetImage(effectId % 1000) loads is drawn over it, stretched to its size.
        /// </summary>
        public static Image GetImage(string fileName, int effectId)
        {
            Bitmap picture;
            using (var stream = new MemoryStream(File.ReadAllBytes(fileName)))
            using (var loaded = Image.FromStream(stream))
            {
                picture = new Bitmap(loaded);
            }
            if (effectId >= 1000)
            {
                using (var mask = GetImage(effectId % 1000))
                using (var graphics = Graphics.FromImage(picture))
                {
                    graphics.DrawImage(mask, 0, 0, picture.Width, picture.Height);
                }
            }
            return picture;
        }

        /// <summary>
        /// Runs a converter program with no window and waits for it; throws when it fails, so that
        /// no step is skipped unseen.
        /// </summary>
        private static void Run(string exePath, string program, string arguments)
        {
            var startInfo = new ProcessStartInfo(Path.Combine(exePath, program), arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using (var process = Process.Start(startInfo))
            {
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(program + " failed with exit code " + process.ExitCode + ".");
                }
            }
        }

        private static string Quote(string fileName)
        {
            return "\"" + fileName + "\"";
        }
    }
}
