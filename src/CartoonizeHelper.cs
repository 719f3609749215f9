using System.IO;
using System.Windows;
using System.Drawing.Imaging;
using System.Drawing;


namespace CartoonizePainter
{
    public partial class CartoonizeHelper
    {
        public static string path { get { return _path; } }

        /// <summary>
        /// Maps an effect number to a picture beside the program; for example, 105 loads
        /// Masks\InstagramEffects\effect_5.png.
        /// </summary>
        public static System.Drawing.Bitmap GetImage(int p)
        {
            string path1 = System.IO.Path.GetDirectoryName(typeof(CartoonizeHelper).Assembly.Location) + "\\Masks";

            if (p < 100)
            {
                path1 += "\\ColorEffects\\";
            }
            // Each check sees the shifted value, so after subtracting 100, p is 0 to 99 and no
            // later range matches.
            if (p >= 100 && p < 200)
            {
                p -= 100;
                path1 += "\\InstagramEffects\\";
            }
            if (p >= 300 && p < 400)
            {
                p -= 300;
                path1 += "\\VariousFrames\\";
            }
            path1 += "effect_" + p.ToString() + ".png";
            // The Bitmap constructor throws if the file does not exist.
            return new Bitmap(path1);
        }
    }
}
