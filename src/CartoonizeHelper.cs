/*
 * Builds the path of a PNG mask in a Masks folder beside the assembly and loads it as a bitmap,
 * choosing a subfolder by the effect id's hundreds range and naming the file by the id within that
 * range.
 */
using System.IO;
using System.Windows;
using System.Drawing.Imaging;
using System.Drawing;


namespace CartoonizePainter
{
    public partial class CartoonizeHelper
    {
        public static string path { get { return _path; } }

        public static System.Drawing.Bitmap GetImage(int effectId)
        {
            string fileName = System.IO.Path.GetDirectoryName(typeof(CartoonizeHelper).Assembly.Location) + "\\Masks";

            if (effectId < 100)
            {
                fileName += "\\ColorEffects\\";
            }
            // Each check sees the shifted value, so after subtracting 100, effectId is 0 to 99 and
            // no later range matches.
            if (effectId >= 100 && effectId < 200)
            {
                effectId -= 100;
                fileName += "\\InstagramEffects\\";
            }
            // For example, 305 becomes 5 and loads VariousFrames\effect_5.png.
            if (effectId >= 300 && effectId < 400)
            {
                effectId -= 300;
                fileName += "\\VariousFrames\\";
            }
            fileName += "effect_" + effectId.ToString() + ".png";
            // The returned Bitmap is a new object, so the caller owns it and should dispose it.
            return new Bitmap(fileName);
        }
    }
}
