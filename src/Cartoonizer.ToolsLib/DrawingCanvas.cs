/*
 * Shows a picture on a canvas at its pixel size, zoomed by a layout scale, adjusts its colours and
 * lets the crop tool drag a rectangle over it. SetBackground keeps the file's bitmap as loaded;
 * AdjustBrightness always starts again from loaded and hands its result to Show, which sets shown,
 * so adjustments never stack. GetImageSource and ExportToImage read shown, cut to the crop
 * rectangle, so an export carries the colour changes. Since the canvas is sized to the pixels and
 * the zoom sits outside it, canvas coordinates are picture pixels.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace Cartoonizer.ToolsLib
{
    /// <summary>
    /// Shows the picture at its pixel size, adjusts its colours, draws the crop rectangle over it
    /// and exports what is shown.
    /// </summary>
    public class DrawingCanvas : Canvas
    {
        /// <summary>
        /// With Width and Height set to the pixel size in Show, Fill draws one pixel per unit
        /// whatever DPI the file declares.
        /// </summary>
        private readonly Image image = new Image { Stretch = Stretch.Fill };
        /// <summary>
        /// As a LayoutTransform it zooms the canvas without changing its own coordinates, so mouse
        /// positions and the crop rectangle stay in picture pixels at any zoom.
        /// </summary>
        private readonly ScaleTransform scale = new ScaleTransform(1, 1);
        /// <summary>
        /// The picture as read from the file, kept untouched as the base of every colour
        /// adjustment.
        /// </summary>
        private BitmapSource loaded;
        /// <summary>
        /// What is displayed and exported: loaded itself or an adjusted copy of it.
        /// </summary>
        private BitmapSource shown;
        /// <summary>
        /// Null while no crop is drawn; GetImageSource then returns the whole picture.
        /// </summary>
        private Rectangle cropRectangle;
        /// <summary>
        /// The corner where the drag began; PlaceCropRectangle spans from it to the pointer.
        /// </summary>
        private Point cropStart;

        public DrawingCanvas()
        {
            // A transparent brush, unlike none, lets the canvas itself receive mouse events.
            Background = Brushes.Transparent;
            LayoutTransform = scale;
            Children.Add(image);
        }

        public ToolType Tool { get; set; }

        /// <summary>
        /// The zoom: 1.0 shows the picture at 100 %.
        /// </summary>
        public double ActualScale
        {
            get { return scale.ScaleX; }
            set { scale.ScaleX = value; scale.ScaleY = value; }
        }

        /// <summary>
        /// Loads the picture without keeping the file locked, and always from the file as it is now.
        /// </summary>
        public void SetBackground(string fileName)
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            // OnLoad reads the whole file during EndInit, so it is not locked afterwards, and
            // IgnoreImageCache makes a reload after the converters overwrite the file show the new
            // content rather than a cached picture for the same Uri.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            // A relative name cannot form an absolute Uri, so it is made full first.
            bitmap.UriSource = new Uri(System.IO.Path.GetFullPath(fileName));
            bitmap.EndInit();
            bitmap.Freeze();
            loaded = bitmap;
            Show(bitmap);
        }

        /// <summary>
        /// Removes the crop rectangle drawn over the picture.
        /// </summary>
        public void DeleteAll()
        {
            if (cropRectangle != null)
            {
                Children.Remove(cropRectangle);
                cropRectangle = null;
            }
        }

        /// <summary>
        /// Recomputes the shown picture from the loaded one. Brightness runs from -50 to 50, the
        /// others from -100 to 100; 0 leaves that one as it is.
        /// </summary>
        public void AdjustBrightness(int brightness, int saturation, int red, int gamma, int green)
        {
            if (loaded == null)
            {
                return;
            }
            // All sliders at 0 show loaded directly and skip the pixel pass.
            if (brightness == 0 && saturation == 0 && red == 0 && gamma == 0 && green == 0)
            {
                Show(loaded);
                return;
            }
            // Bgra32 makes every pixel four bytes, blue, green, red, alpha, the order the loop
            // indexes; alpha at i + 3 is left as it is.
            var source = new FormatConvertedBitmap(loaded, PixelFormats.Bgra32, null, 0);
            int stride = source.PixelWidth * 4;
            var pixels = new byte[stride * source.PixelHeight];
            source.CopyPixels(pixels, stride, 0);

            var gammaTable = new double[256];
            // Gamma 100 gives exponent 0.5, so a value of 64 becomes about 128; gamma -100 gives 2
            // and darkens; 0 gives 1 and changes nothing.
            double exponent = Math.Pow(2, -gamma / 100.0);
            for (int i = 0; i < 256; i++)
            {
                gammaTable[i] = 255 * Math.Pow(i / 255.0, exponent);
            }
            // Brightness 50 adds 127.5 to every channel, -50 takes it away.
            double offset = brightness * 255 / 100.0;
            // Saturation -100 gives factor 0, a grey picture; 100 gives 2, doubling each channel's
            // distance from grey.
            double saturationFactor = 1 + saturation / 100.0;
            for (int i = 0; i < pixels.Length; i += 4)
            {
                double b = gammaTable[pixels[i]], g = gammaTable[pixels[i + 1]], r = gammaTable[pixels[i + 2]];
                double grey = 0.299 * r + 0.587 * g + 0.114 * b;
                pixels[i] = Clamp(grey + (b - grey) * saturationFactor + offset);
                // Red and green shift only their own channel, by value × 255 / 100, so red 20 adds
                // 51; blue has no slider.
                pixels[i + 1] = Clamp(grey + (g - grey) * saturationFactor + offset + green * 255 / 100.0);
                pixels[i + 2] = Clamp(grey + (r - grey) * saturationFactor + offset + red * 255 / 100.0);
            }
            var adjusted = BitmapSource.Create(source.PixelWidth, source.PixelHeight, loaded.DpiX, loaded.DpiY,
                PixelFormats.Bgra32, null, pixels, stride);
            adjusted.Freeze();
            Show(adjusted);
        }

        /// <summary>
        /// The picture as shown, cut to the crop rectangle when one is drawn.
        /// </summary>
        public BitmapSource GetImageSource()
        {
            if (cropRectangle == null)
            {
                return shown;
            }
            // Truncated to whole pixels, since canvas coordinates are picture pixels.
            int x = (int)GetLeft(cropRectangle), y = (int)GetTop(cropRectangle);
            // Keeps the cut inside the picture from x and y onward.
            int width = Math.Min((int)cropRectangle.Width, shown.PixelWidth - x);
            int height = Math.Min((int)cropRectangle.Height, shown.PixelHeight - y);
            // A click without a drag leaves a zero-sized rectangle, and the whole picture is
            // returned.
            if (width <= 0 || height <= 0)
            {
                return shown;
            }
            return new CroppedBitmap(shown, new Int32Rect(x, y, width, height));
        }

        /// <summary>
        /// The same picture as GetImageSource, as a GDI+ bitmap.
        /// </summary>
        public System.Drawing.Bitmap ExportToImage()
        {
            // Encoding to BMP and reading it back turns the WPF bitmap into a GDI+ one; the copy
            // made inside the using block no longer needs the stream, which is disposed on return.
            var encoder = new BmpBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(GetImageSource()));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                stream.Position = 0;
                using (var bitmap = new System.Drawing.Bitmap(stream))
                {
                    return new System.Drawing.Bitmap(bitmap);
                }
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // ClampToPicture reads shown, so a crop needs a loaded picture.
            if (Tool != ToolType.Crop || shown == null)
            {
                return;
            }
            // One crop at a time: a new press replaces the old rectangle.
            DeleteAll();
            cropStart = ClampToPicture(e.GetPosition(this));
            cropRectangle = new Rectangle
            {
                Stroke = Brushes.White,
                StrokeThickness = 1,
                StrokeDashArray = new DoubleCollection { 4, 2 },
                Fill = new SolidColorBrush(Color.FromArgb(40, 255, 255, 255)),
                IsHitTestVisible = false
            };
            PlaceCropRectangle(cropStart);
            Children.Add(cropRectangle);
            // Capture keeps moves and the release reaching the canvas when the pointer leaves it,
            // so the drag always ends.
            CaptureMouse();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (IsMouseCaptured && cropRectangle != null)
            {
                PlaceCropRectangle(ClampToPicture(e.GetPosition(this)));
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // Ends the drag; the rectangle stays until the next press or DeleteAll.
            ReleaseMouseCapture();
        }

        /// <summary>
        /// Dragging up or left still gives a positive size: start (50, 40), end (20, 10) gives left
        /// 20, top 10, 30 by 30.
        /// </summary>
        private void PlaceCropRectangle(Point end)
        {
            SetLeft(cropRectangle, Math.Min(cropStart.X, end.X));
            SetTop(cropRectangle, Math.Min(cropStart.Y, end.Y));
            cropRectangle.Width = Math.Abs(end.X - cropStart.X);
            cropRectangle.Height = Math.Abs(end.Y - cropStart.Y);
        }

        /// <summary>
        /// Keeps the crop corners within 0 to the pixel width and height, so the rectangle never
        /// leaves the picture.
        /// </summary>
        private Point ClampToPicture(Point point)
        {
            return new Point(Math.Max(0, Math.Min(point.X, shown.PixelWidth)),
                             Math.Max(0, Math.Min(point.Y, shown.PixelHeight)));
        }

        private void Show(BitmapSource source)
        {
            shown = source;
            image.Source = source;
            // Sizing the canvas to the picture lets layout and scrolling follow it and the zoom.
            image.Width = Width = source.PixelWidth;
            image.Height = Height = source.PixelHeight;
        }

        private static byte Clamp(double value)
        {
            // Rounds and clamps to a byte: -12.3 gives 0, 300 gives 255.
            return (byte)Math.Max(0, Math.Min(255, Math.Round(value)));
        }
    }
}
