/*
 * Lets the user open a picture, run numbered cartoon effects on it through external command-line
 * tools, tune its colors, zoom, undo, save, print and share the result. ShowOpenDialog loads the
 * file on a background task, shrinks it to 1800 pixels wide when larger, and records it in
 * lastOpened and lastApply. ApplyEffect copies lastApply to a temp JPEG and makes sure
 * InitCartoonizer has extracted the tools, once per process, into a random temp folder. It then
 * runs CartoonizeHelper.CartoonizeImage off the UI thread while a second task polls progress until
 * the Completed flag is set, and shows the result through the Dispatcher. The apply buttons bake
 * the canvas into a new temp file that becomes lastApply, so the next effect builds on it and undo
 * returns to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using CartoonizePainter.Properties;
using Microsoft.Win32;
using Cartoonizer.ToolsLib;
using Cartoonizer.ToolsLib.Desginer;
using Silverwiz.Expander;

namespace CartoonizePainter.View
{
    public partial class MainControl : UserControl
    {
        public static string FFMPEG_EXE_NAME = "ffmpeg.exe";
        public static string CONVERT_EXE_NAME = "ct.exe";
        /// <summary>
        /// Becomes true only after every copy in InitCartoonizer has succeeded; if any copy throws,
        /// it stays false and the next call repeats the whole extraction.
        /// </summary>
        public static bool IS_INITIALIZED = false;

        /// <summary>
        /// Path of the image that the next effect starts from and that undo restores; set by
        /// opening a file, by the apply buttons, by the reset button and by the unregistered save
        /// path.
        /// </summary>
        private string lastApply = string.Empty;
        /// <summary>
        /// Path of the image as opened, or of its resized copy; stays null until a file has been
        /// opened, and the reset and undo handlers do nothing while it is null.
        /// </summary>
        private string lastOpened = null;
        /// <summary>
        /// One login dialog kept for the life of the control, so a successful login carries over to
        /// later shares.
        /// </summary>
        FacebookLogin fbLogin = new FacebookLogin();
        /// <summary>
        /// Written on the UI thread in btnShare_Click before the worker starts, and read by
        /// worker_DoWork on the worker thread.
        /// </summary>
        string uploadFileName = "";
        public MainControl()
        {
            InitializeComponent();
        }

        #region Toolbox

        /// <summary>
        /// The toggle button's Tag text must match a ToolType member name exactly, because
        /// Enum.Parse throws for any other text.
        /// </summary>
        private void btnColorBalance_Click(object sender, RoutedEventArgs e)
        {
            drawingCanvas.Tool = (ToolType)Enum.Parse(typeof(ToolType), ((ToggleButton)sender).Tag.ToString());
        }

        private void zoomControl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider value is halved and rounded to a whole percent before scaling; for
            // example a value of 250 gives 125, a scale of 1.25 and the text "125%".
            drawingCanvas.ActualScale = Math.Round(e.NewValue / 2) / 100.0;
            // The text block may not exist yet when the event fires while the XAML is still
            // loading.
            if (zoomText != null)
                zoomText.Text = string.Format("{0}%", Math.Round(e.NewValue / 2, 0));
        }

        /// <summary>
        /// Reads all five sliders every time, so changing any one of them reapplies the full set of
        /// corrections; values are truncated to whole numbers and the brightness is then halved
        /// with integer division, so 75.6 becomes 75 and then 37.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int redCorrection = (int)slider1.Value;
            int gammaCorrection = (int)slider2.Value;
            int greenCorrection = (int)slider3.Value;
            int brightnessCorrection = (int)sliderB.Value / 2;
            int saturation = (int)sliderC.Value;
            drawingCanvas.AdjustBrightness(brightnessCorrection, saturation, redCorrection, gammaCorrection, greenCorrection);
        }
        /// <summary>
        /// ShowOpenDialog returns nothing, so these panels are shown after the dialog closes
        /// whether or not a file was picked.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ShowOpenDialog();
            ApplyEffectButton1.Visibility = Visibility.Visible;
            Menu.Visibility = Visibility.Visible;
            effectsPanelPin.Visibility = Visibility.Visible;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            #region Effects
            // In the designer no effect buttons are built; the toolboxes are filled only at run
            // time.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                
                return;
            }
            // FindResource throws if no resource with this key is reachable from the control.
            var buttonStyle = (Style)this.FindResource("EffectsButtonSkin");

            // The order of this list is the order of the buttons in the effects toolbox.
            List<string> effectFiles = new List<string>()
            {
                "effects/effet234.jpg",
                "effects/effet235.jpg",
                "effects/effet236.jpg",
                "effects/effet237.jpg",
                "effects/effet238.jpg",
                "effects/effet239.jpg",
                "effects/effet240.jpg",
                "effects/effet241.jpg",
                "effects/effet242.jpg",
                "effects/effet243.jpg",
                "effects/effet244.jpg",
                "effects/effet245.jpg",
                "effects/effet246.jpg",
                "effects/effet247.jpg",
                "effects/effet248.jpg",
                "effects/effet249.jpg",
                "effects/effet250.jpg",
                "effects/effet251.jpg",
                "effects/effet252.jpg",
                "effects/effet253.jpg",
                "effects/effet254.jpg",
                "effects/effet255.jpg",
                "effects/effet256.jpg",
                "effects/effet257.jpg",
                "effects/effet258.jpg",
                "effects/effet259.jpg",
                "effects/effet260.jpg",
                "effects/effet261.jpg",
                "effects/effet262.jpg",
                "effects/effet263.jpg",
                "effects/effet264.jpg",
                "effects/effet265.jpg",
                "effects/effet266.jpg",
                "effects/effet267.jpg",
                "effects/effet268.jpg",
                "effects/effet269.jpg",
                "effects/effet270.jpg",
                "effects/effet271.jpg",
                "effects/effet272.jpg",
                "effects/effet273.jpg",
                "effects/effet274.jpg",
                "effects/effet275.jpg",
                "effects/effet276.jpg",
                "effects/effet277.jpg",
                "effects/effet278.jpg",
                "effects/effet279.jpg",
                "effects/effet280.jpg",
                "effects/effet281.jpg",
                "effects/effet282.jpg",
                "effects/effet283.jpg",
                "effects/effet284.jpg",
                "effects/effet285.jpg"
            };

            foreach (var current in effectFiles)
            {

                // The effect number comes from the file name: "effects/effet234.jpg" is cut at its
                // first dot to "effects/effet234", then the 13 characters of "effects/effet" are
                // skipped, leaving "234", which becomes the button's Tag. Every name must keep
                // that prefix and have no dot before the extension, or int.Parse throws.
                var prefix = current.Substring(0, current.IndexOf('.'));
                prefix = prefix.Substring(13);
                var val = int.Parse(prefix);
                var image = new BitmapImage();
                image.BeginInit();
                // The pack URI reads the image from the application assembly's Resources folder,
                // not from disk.
                image.UriSource = new Uri(string.Format("pack://application:,,,/CartoonizePainter;component/Resources/{0}", current));
                image.EndInit();

                // The Tag holds the effect number as a boxed int, which button_Click unboxes and
                // passes to ApplyEffect.
                var btn = new Button
                {
                    Tag = val,
                    Style = buttonStyle,
                    Content = new Image
                    {
                        IsHitTestVisible = false,
                        Source = image,
                        Stretch = Stretch.Uniform,
                    }
                };
                btn.Click += button_Click;
                toolboxEffects.Items.Add(btn);
            }


            // Parsed the same way as the effect list, these names give the numbers 100 to 103.
            List<string> resizeFiles = new List<string>()
            {
                "effects/effet100.png",
                "effects/effet101.png",
                "effects/effet102.png",
                "effects/effet103.png"

            };
            foreach (var current in resizeFiles)
            {
                var prefix = current.Substring(0, current.IndexOf('.'));
                prefix = prefix.Substring(13);
                var val = int.Parse(prefix);
                var image = new BitmapImage();
                image.BeginInit();
                image.UriSource = new Uri(string.Format("pack://application:,,,/CartoonizePainter;component/Resources/{0}", current));
                image.EndInit();

                var btn = new Button
                {
                    Tag = val,
                    Style = buttonStyle,
                    Content = new Image
                    {
                        IsHitTestVisible = false,
                        Source = image,
                        Stretch = Stretch.Uniform,
                    }
                };
                btn.Click += button_Click;
                toolboxResize.Items.Add(btn);
            }

            for (int val = 1000; val <= 1000 + AForgeHelper.FILTERS_COUNT; val++)
            {
                var btn = new Button
                {
                    Tag = val,
                    Style = buttonStyle,
                    Content = new Image
                    {
                        IsHitTestVisible = false,
                        Stretch = Stretch.Uniform,
                    }
                };

                btn.Click += button_Click;
            }

            for (int val = 0; val < AForgeHelper.INSTAGRAM_EFFECTS_COUNT; val++)
            {
                var btn = new Button
                {
                    Tag = val + 2100,
                    Style = buttonStyle,
                    Content = new Image
                    {
                        IsHitTestVisible = false,
                        Stretch = Stretch.Uniform,
                    }
                };

                btn.Click += button_Click;
            }

            // Frame buttons are numbered 2300 upward by their index; they are created without an
            // image source, so they show no picture until one is assigned.
            for (int val = 0; val < AForgeHelper.VARIOUS_FRAMES_COUNT; val++)
            {
                var btn = new Button
                {
                    Tag = val + 2300,
                    Style = buttonStyle,
                    Content = new Image
                    {
                        IsHitTestVisible = false,
                        Stretch = Stretch.Uniform,
                    }
                };

                btn.Click += button_Click;
                toolboxVariousFrames.Items.Add(btn);
            }
            #endregion
        }
        /// <summary>
        /// Every effect button ends up here; the Tag must be a boxed int, as every button built in
        /// UserControl_Loaded sets it.
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn != null)
            {
                var effectId = (int)btn.Tag;
                switch (effectId)
                {
                    // Both branches apply the effect without a completion callback and then show
                    // the progress text. ApplyEffect hides that text first through
                    // SetProgressBarVisibility, so setting it visible afterwards is what keeps it
                    // on screen during the conversion.
                    case 1:
                    case 236:
                    case 239:
                    case 242:
                    case 245:
                    case 248:
                    case 251:
                    case 254:
                    case 257:
                    case 260:
                    case 263:
                    case 266:
                    case 269:
                    case 272:
                    case 275:
                    case 278:
                    case 281:
                    case 284:
                        {
                            ApplyEffect(effectId, null);
                            progressbartext.Visibility = Visibility.Visible;
                            break;
                        }
                    default:
                        ApplyEffect(effectId, null);
                        progressbartext.Visibility = Visibility.Visible;

                        break;

                }
            }
        }
        #endregion
        /// <summary>
        /// Lets the user pick a target file, then writes either the canvas as it is or, for an
        /// unregistered copy, the canvas after one more pass through effect -1.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new SaveFileDialog();
            var sb = new StringBuilder();
            sb.Append("JPG Files (*.jpg)|*.jpg|");
            sb.Append("JPEG Files (*.jpeg)|*.jpeg|");
            sb.Append("PNG Files (*.png)|*.png|");
            sb.Append("GIF Files (*.gif)|*.gif|");
            sb.Append("All picture files|*.jpg;*.png;*.jpeg;*.gif|");
            sb.Append("All files (*.*)|*.*");
            dlg.Filter = sb.ToString();
            // FilterIndex counts from 1, so 5 selects "All picture files".
            dlg.FilterIndex = 5;
            if (dlg.ShowDialog() == true)
            {
                // When not registered, the canvas is first baked into a temp JPEG that becomes
                // lastApply and the canvas background, so effect -1 runs on exactly what is on
                // screen.
                if (Secure.Instance.IsRegistered != ApplicationStat.Registered)
                {
                    // Save the image to a temp file
                    var bmp = drawingCanvas.ExportToImage();
                    var tempFileName = System.IO.Path.GetTempFileName();
                    // GetTempFileName creates an empty .tmp file; cutting its last three
                    // characters and adding "jpg" turns, say, "tmpAB12.tmp" into "tmpAB12.jpg", a
                    // new name beside it.
                    tempFileName = tempFileName.Substring(0, tempFileName.Length - 3) + "jpg";
                    bmp.Save(tempFileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                    lastApply = tempFileName;
                    drawingCanvas.DeleteAll();
                    drawingCanvas.SetBackground(lastApply);
                    ApplyEffectButton.Visibility = Visibility.Hidden;
                    Button_Undo.Visibility = Visibility.Hidden;
                    SetProgressBarVisibility(Visibility.Visible, "Done", false);

                    // The callback runs on the UI thread after the canvas shows the effect result,
                    // so SaveToFile exports the processed image rather than the baked one.
                    ApplyEffect(-1, () => SaveToFile(dlg.FileName));
                }
                else
                {
                    SaveToFile(dlg.FileName);
                }
            }
        }
        /// <summary>
        /// Exports the canvas to fileName at quality 80, choosing the encoder from the extension.
        /// </summary>
        private void SaveToFile(string fileName)
        {
            var extension = Path.GetExtension(fileName).ToLowerInvariant();
            // Only ".png" and ".gif" pick their own encoders; ".jpg", ".jpeg" and any other
            // extension are written as JPEG under the name the user gave.
            var encoder = GetEncoderInfo(extension == ".png" ? "image/png" : extension == ".gif" ? "image/gif" : "image/jpeg");
            var encoderParameters = new System.Drawing.Imaging.EncoderParameters(1);
            encoderParameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)80);
            drawingCanvas.ExportToImage().Save(fileName, encoder, encoderParameters);
        }
        /// <summary>
        /// Linear search of the installed GDI+ encoders for an exact MIME type match; returns the
        /// first match, or null when none matches.
        /// </summary>
        private static System.Drawing.Imaging.ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            var encoders = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();

            for (int j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                {
                    return encoders[j];
                }
            }

            return null;
        }
        /// <summary>
        /// Set once by InitCartoonizer to a new random folder under the temp path; the tools are
        /// copied there and the converter is given this folder.
        /// </summary>
        public static string MainExecutablesPath { get; set; }
        /// <summary>
        /// A fresh random path for each opened image; the folder actually created is this path with
        /// "tempfiles" appended, a sibling name rather than a subfolder, for example
        /// "...\Temp\abcd1234" gives "...\Temp\abcd1234tempfiles\".
        /// </summary>
        public static string ResizedImagesPath { get; set; }

        /// <summary>
        /// Called from the poller task, so the work is queued to the text block's dispatcher, where
        /// the UI can be touched.
        /// </summary>
        void UpdatePercentage()
        {
            progressbartext.Dispatcher.BeginInvoke((Action)(() =>
            {
                // Progress is estimated by counting the files in CartoonizeHelper.path against an
                // expected total of 11. With 4 files, 400 / 11 gives 36 percent in integer math;
                // with no files the text reads "Please wait"; at 11 or more files the result
                // reaches 100 and the text is left as it was.
                int fileCount = 0;
                if (System.IO.Directory.Exists(CartoonizeHelper.path))
                {
                    fileCount = Directory.GetFiles(CartoonizeHelper.path).Count();
                }
                int totalFiles = 11;
                int amountCartoonized = (fileCount * 100) / totalFiles;
                if (amountCartoonized == 0)
                {
                    progressbartext.Text = "\r\n Please wait...\r\n";
                }
                if (amountCartoonized > 0 && amountCartoonized < 100)
                {
                    progressbartext.Visibility = Visibility.Visible;
                    progressbartext.Text = "\r\n Conversion in progress...\r\n Please wait..." + amountCartoonized.ToString() + "%\r\n";
                }
            }));
        }

        /// <summary>
        /// Shared between the poller task, the fault continuation and the UI callback in
        /// ApplyEffect; the poller loops until it turns true.
        /// </summary>
        protected bool Completed { get; set; }

        /// <summary>
        /// Runs one numbered effect on a copy of lastApply and shows the result on the canvas;
        /// onCompleted, when given, runs on the UI thread after the canvas has been updated.
        /// </summary>
        public void ApplyEffect(int effectId, Action onCompleted)
        {
            SetProgressBarVisibility(Visibility.Visible, null, true);
            // Reset before the poller starts, so it does not see a true value left over from the
            // previous effect and quit at once.
            Completed = false;

            // Save the image to a temp file
            string tempFileName = Path.GetTempFileName();
            // Same name trick as in btnSave_Click. The canvas later loads the result from
            // tempFileName, so the converter works on this copy, and lastApply stays untouched for
            // undo.
            tempFileName = tempFileName.Substring(0, tempFileName.Length - 3) + "jpg";
            File.Copy(lastApply, tempFileName);

            // This poller refreshes the percentage every 50 ms until Completed is set, on the UI
            // thread after the result is shown or when the conversion fails, so it can never stop
            // before the converter finishes.
            Task.Factory.StartNew(() =>
            {
                while (!Completed)
                {
                    UpdatePercentage();
                    Thread.Sleep(50);
                }
            });
            // If InitCartoonizer or the conversion throws, the OnlyOnFaulted continuation sets
            // Completed so the poller stops; in that case the canvas, the buttons and onCompleted
            // are left unchanged.
            Task.Factory.StartNew(() =>
            {
                // Runs inside the task, so the first extraction of the tools happens off the UI
                // thread; its Synchronized attribute makes concurrent effects wait for it.
                InitCartoonizer();
                CartoonizeHelper.CartoonizeImage(MainExecutablesPath, tempFileName, effectId, GetImageMagickExecutablePath());
                // The two dispatcher items are queued at the same priority and run in order, so
                // the canvas shows the new image before the buttons change and onCompleted runs.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    drawingCanvas.DeleteAll();
                    drawingCanvas.SetBackground(tempFileName);
                }));

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Both branches restore the Apply and Undo buttons and hide the progress text;
                    // they differ only in the message passed on.
                    if (Secure.Instance.IsRegistered == ApplicationStat.Registered)
                    {
                        SetProgressBarVisibility(Visibility.Collapsed,"Converted Successfully", true);
                        ApplyEffectButton.Visibility = Visibility.Visible;
                        Button_Undo.Visibility = Visibility.Visible;
                        this.progressbartext.Visibility = Visibility.Hidden;
                        this.progressbartext_Update.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        SetProgressBarVisibility(Visibility.Collapsed, "Converted successfully!\r\n \r\nYou are using a Trial version, please note that this Trial version adds \r\nwatermerk to the cartoonized photo.", true);
                        ApplyEffectButton.Visibility = Visibility.Visible;
                        Button_Undo.Visibility = Visibility.Visible;
                        this.progressbartext.Visibility = Visibility.Hidden;
                        this.progressbartext_Update.Visibility = Visibility.Hidden;
                    }
                    if (onCompleted != null)
                    {
                        onCompleted();
                    }
                    // Setting the flag here, after onCompleted, keeps the poller running until the
                    // whole UI update is done.
                    this.Completed = true;
                }));

            }).ContinueWith(t => Completed = true, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Hides both progress text blocks; callers that want the text on screen set
        /// progressbartext.Visibility after calling it.
        /// </summary>
        private void SetProgressBarVisibility(Visibility visibility, string message, bool showRegWindow)
        {
            progressbartext.Visibility = Visibility.Hidden;
            progressbartext_Update.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Does nothing when registered; otherwise the control must sit inside a MainWindow, since
        /// the cast with "as" gives null for any other host and the call then throws.
        /// </summary>
        public void CheckForRegistration()
        {
            if (Secure.Instance.IsRegistered != ApplicationStat.Registered)
            {
                var window = VisualTreeHelperExtensions.FindAncestor<Window>(this) as MainWindow;
                window.CheckForRegistration();
            }
        }
     

        /// <summary>
        /// Synchronized on a static method locks on the type, so only one thread at a time runs it,
        /// and together with IS_INITIALIZED the copying happens once per process.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private static void InitCartoonizer()
        {
            if (!IS_INITIALIZED)
            {
                string gmic = GetGmicExecutablePath();
                string imageMagic = GetImageMagickExecutablePath();

                // The folder name comes from a random file name without its extension, for example
                // "abcd1234.xyz" gives "...\Temp\abcd1234".
                MainExecutablesPath = Path.Combine(Path.GetTempPath(),
                    Path.GetFileNameWithoutExtension(Path.GetRandomFileName()));

                Directory.CreateDirectory(MainExecutablesPath);

                // This folder under the user's application data outlives the process; the file in
                // it is copied only when absent, so an existing copy is kept as it is.
                string gmicLocPath =
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\gmic\\";
                if (!Directory.Exists(gmicLocPath))
                {
                    Directory.CreateDirectory(gmicLocPath);
                }
                string gmicLoc = gmicLocPath + "update179.gmic";
                if (!File.Exists(gmicLoc))
                {
                    File.Copy(gmic + "\\u179g", gmicLoc, true);
                }
                // Each tool file is copied from the C32 folder next to the assembly into the temp
                // folder under the name given here, overwriting any file of that name.
                File.Copy(gmic + "\\ca.deb", MainExecutablesPath + "\\ca.exe", true);
                File.Copy(gmic + "\\convert1.deb", MainExecutablesPath + "\\libcgmic.dll", true);
                File.Copy(gmic + "\\convert2.deb", MainExecutablesPath + "\\libcurl-4.dll", true);
                File.Copy(gmic + "\\convert3.deb", MainExecutablesPath + "\\libeay32_.dll", true);
                File.Copy(gmic + "\\convert4.deb", MainExecutablesPath + "\\libfftw3-3.dll", true);
                File.Copy(gmic + "\\convert5.deb", MainExecutablesPath + "\\libgcc_s_dw2-1.dll", true);
                File.Copy(gmic + "\\convert6.deb", MainExecutablesPath + "\\libgomp-1.dll", true);
                File.Copy(gmic + "\\convert7.deb", MainExecutablesPath + "\\libjpeg-9.dll", true);
                File.Copy(gmic + "\\convert8.deb", MainExecutablesPath + "\\liblzma-5.dll", true);
                File.Copy(gmic + "\\convert9.deb", MainExecutablesPath + "\\libpng16-16.dll", true);
                File.Copy(gmic + "\\convert10.deb", MainExecutablesPath + "\\libssh2-1_.dll", true);
                File.Copy(gmic + "\\convert11.deb", MainExecutablesPath + "\\libstdc++-6.dll", true);
                File.Copy(gmic + "\\convert12.deb", MainExecutablesPath + "\\libtiff-5.dll", true);
                File.Copy(gmic + "\\convert13.deb", MainExecutablesPath + "\\libwinpthread-1.dll", true);
                File.Copy(gmic + "\\convert14.deb", MainExecutablesPath + "\\msvcp120.dll", true);
                File.Copy(gmic + "\\convert15.deb", MainExecutablesPath + "\\msvcr120.dll", true);
                File.Copy(gmic + "\\convert16.deb", MainExecutablesPath + "\\opencv_core2410.dll", true);
                File.Copy(gmic + "\\convert17.deb", MainExecutablesPath + "\\opencv_ffmpeg2410.dll", true);
                File.Copy(gmic + "\\convert18.deb", MainExecutablesPath + "\\opencv_highgui2410.dll", true);
                File.Copy(gmic + "\\convert19.deb", MainExecutablesPath + "\\pthreadGC2-w32.dll", true);
                File.Copy(gmic + "\\convert20.deb", MainExecutablesPath + "\\zlib1.dll", true);
                File.Copy(gmic + "\\convert21.deb", MainExecutablesPath + "\\zlib1_.dll", true);
                File.Copy(gmic + "\\convert22.deb", MainExecutablesPath + "\\libcgmic.def", true);
                File.Copy(gmic + "\\convert23.deb", MainExecutablesPath + "\\libcgmic.exp", true);
                File.Copy(gmic + "\\convert24.deb", MainExecutablesPath + "\\libcgmic.lib", true);

                // These files come from the IM folder next to the assembly and are copied under
                // the names given here.
                File.Copy(imageMagic + "\\ct", MainExecutablesPath + "\\ct.exe", true);
                File.Copy(imageMagic + "\\cpst", MainExecutablesPath + "\\cpst.exe", true);
                File.Copy(imageMagic + "\\cartoonize1", MainExecutablesPath + "\\potrace.1", true);
                File.Copy(imageMagic + "\\cartoonize12589.tis", MainExecutablesPath + "\\colors.xml", true);
                File.Copy(imageMagic + "\\cartoonize13589.tis", MainExecutablesPath + "\\configure.xml", true);
                File.Copy(imageMagic + "\\cartoonize14589.tis", MainExecutablesPath + "\\delegates.xml", true);
                File.Copy(imageMagic + "\\cartoonize15589.tis", MainExecutablesPath + "\\english.xml", true);
                File.Copy(imageMagic + "\\cartoonize16589.tis", MainExecutablesPath + "\\locale.xml", true);
                File.Copy(imageMagic + "\\cartoonize17589.tis", MainExecutablesPath + "\\log.xml", true);
                File.Copy(imageMagic + "\\cartoonize18589.tis", MainExecutablesPath + "\\magic.xml", true);
                File.Copy(imageMagic + "\\cartoonize19589.tis", MainExecutablesPath + "\\mime.xml", true);
                File.Copy(imageMagic + "\\cartoonize20589.tis", MainExecutablesPath + "\\thresholds.xml", true);
                File.Copy(imageMagic + "\\cartoonize21589.tis", MainExecutablesPath + "\\type.xml", true);
                File.Copy(imageMagic + "\\cartoonize22589.tis", MainExecutablesPath + "\\type-ghostscript.xml", true);
                File.Copy(imageMagic + "\\cartoonize23589.tis", MainExecutablesPath + "\\sRGB.icm", true);
                // "..\" climbs out of the random folder, so the Watercolor images land in a folder
                // next to it, for example "...\Temp\abcd1234\..\Watercolor" is
                // "...\Temp\Watercolor", shared by every run and overwritten each time.
                Directory.CreateDirectory(MainExecutablesPath + "\\..//Watercolor");
                File.Copy(imageMagic + "\\Watercolor/1.jpg", MainExecutablesPath + "\\../Watercolor/1.jpg", true);
                File.Copy(imageMagic + "\\Watercolor/2.jpg", MainExecutablesPath + "\\../Watercolor/2.jpg", true);
                File.Copy(imageMagic + "\\Watercolor/3.jpg", MainExecutablesPath + "\\../Watercolor/3.jpg", true);
                File.Copy(imageMagic + "\\Watercolor/4.jpg", MainExecutablesPath + "\\../Watercolor/4.jpg", true);
                File.Copy(imageMagic + "\\Watercolor/5.jpg", MainExecutablesPath + "\\../Watercolor/5.jpg", true);
                File.Copy(imageMagic + "\\Watercolor/6.jpg", MainExecutablesPath + "\\../Watercolor/6.jpg", true);
                File.Copy(imageMagic + "\\Watercolor/7.jpg", MainExecutablesPath + "\\../Watercolor/7.jpg", true);
                File.Copy(imageMagic + "\\Watercolor/8.jpg", MainExecutablesPath + "\\../Watercolor/8.jpg", true);
                File.Copy(imageMagic + "\\Watercolor/9.jpg", MainExecutablesPath + "\\../Watercolor/9.jpg", true);
                File.Copy(imageMagic + "\\Watercolor/10.jpg", MainExecutablesPath + "\\../Watercolor/10.jpg", true);
                File.Copy(imageMagic + "\\Watercolor/11.jpg", MainExecutablesPath + "\\../Watercolor/11.jpg", true);
                File.Copy(imageMagic + "\\Watercolor/12.jpg", MainExecutablesPath + "\\../Watercolor/12.jpg", true);
                File.Copy(imageMagic + "\\Watercolor/13.jpg", MainExecutablesPath + "\\../Watercolor/13.jpg", true);
                File.Copy(imageMagic + "\\Watercolor/14.jpg", MainExecutablesPath + "\\../Watercolor/14.jpg", true);
                File.Copy(imageMagic + "\\Watercolor/15.jpg", MainExecutablesPath + "\\../Watercolor/15.jpg", true);
                File.Copy(imageMagic + "\\Watercolor/16.jpg", MainExecutablesPath + "\\../Watercolor/16.jpg", true);
                File.Copy(imageMagic + "\\Watercolor/17.jpg", MainExecutablesPath + "\\../Watercolor/17.jpg", true);
                File.Copy(imageMagic + "\\Watercolor/18.jpg", MainExecutablesPath + "\\../Watercolor/18.jpg", true);
                File.Copy(imageMagic + "\\Watercolor/19.jpg", MainExecutablesPath + "\\../Watercolor/19.jpg", true);
                File.Copy(imageMagic + "\\Watercolor/20.jpg", MainExecutablesPath + "\\../Watercolor/20.jpg", true);
                File.Copy(imageMagic + "\\Watercolor/21.jpg", MainExecutablesPath + "\\../Watercolor/21.jpg", true);
                File.Copy(imageMagic + "\\Watercolor/22.jpg", MainExecutablesPath + "\\../Watercolor/22.jpg", true);
                File.Copy(imageMagic + "\\Watercolor/23.jpg", MainExecutablesPath + "\\../Watercolor/23.jpg", true);
                File.Copy(imageMagic + "\\Watercolor/24.jpg", MainExecutablesPath + "\\../Watercolor/24.jpg", true);
                File.Copy(imageMagic + "\\Watercolor/25.jpg", MainExecutablesPath + "\\../Watercolor/25.jpg", true);
                File.Copy(imageMagic + "\\Watercolor/26.jpg", MainExecutablesPath + "\\../Watercolor/26.jpg", true);
                File.Copy(imageMagic + "\\Watercolor/mask1.png", MainExecutablesPath + "\\../Watercolor/mask1.png", true);
                File.Copy(imageMagic + "\\Watercolor/mask2.png", MainExecutablesPath + "\\../Watercolor/mask2.png", true);
                File.Copy(imageMagic + "\\Watercolor/mask3.png", MainExecutablesPath + "\\../Watercolor/mask3.png", true);
                File.Copy(imageMagic + "\\Watercolor/mask4.png", MainExecutablesPath + "\\../Watercolor/mask4.png", true);
                File.Copy(imageMagic + "\\Watercolor/mask5.png", MainExecutablesPath + "\\../Watercolor/mask5.png", true);
                File.Copy(imageMagic + "\\Watercolor/mask6.png", MainExecutablesPath + "\\../Watercolor/mask6.png", true);
                File.Copy(imageMagic + "\\Watercolor/mask7.png", MainExecutablesPath + "\\../Watercolor/mask7.png", true);
                File.Copy(imageMagic + "\\Watercolor/mask8.png", MainExecutablesPath + "\\../Watercolor/mask8.png", true);
                File.Copy(imageMagic + "\\Watercolor/mask9.png", MainExecutablesPath + "\\../Watercolor/mask9.png", true);

                IS_INITIALIZED = true;
            }
        }

        /// <summary>
        /// The C32 folder beside the assembly file that holds this control.
        /// </summary>
        private static string GetGmicExecutablePath()
        {
            var path = Path.GetDirectoryName(Assembly.GetAssembly(typeof(MainControl)).Location);
            return Path.Combine(path, "C32");
        }
        /// <summary>
        /// The IM folder beside the assembly file that holds this control.
        /// </summary>
        private static string GetImageMagickExecutablePath()
        {
            var path = Path.GetDirectoryName(Assembly.GetAssembly(typeof(MainControl)).Location);
            return Path.Combine(path, "IM");
        }

        /// <summary>
        /// Makes sure the tools are extracted, on the UI thread here, then queues clearing the
        /// canvas and trimming memory on the dispatcher; ShowAbout runs before those queued steps
        /// because BeginInvoke returns at once.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            InitializeComponent();
            InitCartoonizer();
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                drawingCanvas.DeleteAll();
                MemoryManage.minimizeMemory();
            }));
            ShowAbout();
        }
        /// <summary>
        /// Needs the control to be hosted in a MainWindow, because the cast with "as" gives null
        /// for any other window.
        /// </summary>
        private void ShowAbout()
        {
            var window = VisualTreeHelperExtensions.FindAncestor<Window>(this) as MainWindow;
            window.ShowAbout();
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(Settings.Default.HelpUrl);
        }

        /// <summary>
        /// Same computation as Slider_ValueChanged, so whichever slider fires, all five corrections
        /// are reapplied together.
        /// </summary>
        private void Slider_ValueChanged_1(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int redCorrection = (int)slider1.Value;
            int gammaCorrection = (int)slider2.Value;
            int greenCorrection = (int)slider3.Value;
            int brightnessCorrection = (int)sliderB.Value / 2;
            int saturation = (int)sliderC.Value;
            drawingCanvas.AdjustBrightness(brightnessCorrection, saturation, redCorrection, gammaCorrection, greenCorrection);
        }

        private void Slider2_ValueChanged_1(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int redCorrection = (int)slider1.Value;
            int gammaCorrection = (int)slider2.Value;
            int greenCorrection = (int)slider3.Value;
            int brightnessCorrection = (int)sliderB.Value / 2;
            int saturation = (int)sliderC.Value;
            drawingCanvas.AdjustBrightness(brightnessCorrection, saturation, redCorrection, gammaCorrection, greenCorrection);
        }

        /// <summary>
        /// Steps of 1.25 times; for example 200 becomes 250, shown as 125%. The slider clamps to
        /// its range, so zooming in at the top and then out lands below the starting value.
        /// </summary>
        private void btnZoomIn_Click(object sender, RoutedEventArgs e)
        {
            sliderZoom.Value = sliderZoom.Value * 1.25;
        }

        private void btnZoomOut_Click(object sender, RoutedEventArgs e)
        {
            sliderZoom.Value = sliderZoom.Value / 1.25;
        }

        /// <summary>
        /// Lets the user pick a picture, then loads it on a background task and shows it on the UI
        /// thread.
        /// </summary>
        internal void ShowOpenDialog()
        {

            var dlg = new Microsoft.Win32.OpenFileDialog();
            var sb = new StringBuilder();
            sb.Append("JPEG Files (*.jpeg)|*.jpeg|");
            sb.Append("PNG Files (*.png)|*.png|");
            sb.Append("JPG Files (*.jpg)|*.jpg|");
            sb.Append("GIF Files (*.gif)|*.gif|");
            sb.Append("All picture files|*.jpeg;*.png;*.jpg;*.gif|");
            sb.Append("All files (*.*)|*.*");
            dlg.Filter = sb.ToString();
            // Index 5 preselects "All picture files".
            dlg.FilterIndex = 5;
            if (dlg.ShowDialog() == true)
            {

                //Reset Images
                CartoonizeHelper.DeleteEffectImages();
                ApplyEffectButton1.Visibility = Visibility.Visible;
                Menu.Visibility = Visibility.Visible;
                effectsPanelPin.Visibility = Visibility.Visible;
                // Hides the progress text while the file loads.
                SetProgressBarVisibility(Visibility.Visible, null, true);
                Task.Factory.StartNew(() =>
                {
                    // If the file cannot be read as an image, FromFile throws inside the task and
                    // the canvas is left as it was.
                    var img = System.Drawing.Image.FromFile(dlg.FileName);

                    ResizedImagesPath = Path.Combine(Path.GetTempPath(),
                   Path.GetFileNameWithoutExtension(Path.GetRandomFileName()));
                    
                    if (!Directory.Exists(ResizedImagesPath+"tempfiles"))
                    {
                        Directory.CreateDirectory(ResizedImagesPath + "tempfiles");
                    }
                    // The name uses day, month and 12-hour time, for example "0503_021530.jpg", so
                    // two opens in the same second reuse one name.
                    string resizedFileName = ResizedImagesPath +"tempfiles\\"+ DateTime.Now.ToString("ddMM_hhmmss") + ".jpg";

                    // Only images wider than 1800 pixels are shrunk; the height keeps the ratio,
                    // for example 3600 x 2400 gives a factor of 0.5 and 1800 x 1200. Narrower
                    // images are used from their original path.
                    if (img.Width > 1800)
                    {
                        var res = (1800.0f / img.Width);
                        var ht = img.Height * res;
                        var original = img;
                        img = resizeImage(img, new System.Drawing.Size(1800, (int)ht));
                        original.Dispose();
                        img.Save(resizedFileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                        // From here on the resized copy stands in for the chosen file, for the
                        // canvas, lastOpened and lastApply.
                        dlg.FileName = resizedFileName;
                    }
                    // The image is disposed here (a replaced original already is), which releases the
                    // lock that FromFile holds on the file before the canvas loads it.
                    img.Dispose();


                    // Both fields point at the opened image, so the first effect starts from it
                    // and reset returns to it.
                    lastOpened = dlg.FileName;
                    lastApply = dlg.FileName;

                    // Canvas and icon updates must run on the UI thread, so they are queued to the
                    // dispatcher from the background task.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        drawingCanvas.DeleteAll();
                        drawingCanvas.SetBackground(dlg.FileName);
                        UpdateIcons(lastOpened);
                        MemoryManage.minimizeMemory();
                        SetProgressBarVisibility(Visibility.Collapsed, null, false);
                    }));
                });
            }
        }
        //return resized image to given size.
        public static System.Drawing.Image resizeImage(System.Drawing.Image imgToResize, System.Drawing.Size size)
        {
            // Draws the source stretched to exactly the given size, so keeping the aspect ratio is
            // the caller's job, as ShowOpenDialog does; the new Bitmap belongs to the caller to
            // dispose.
            var b = new System.Drawing.Bitmap(size.Width, size.Height);
            var g = System.Drawing.Graphics.FromImage(b);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            g.DrawImage(imgToResize, 0, 0, size.Width, size.Height);
            g.Dispose();

            return b;
        }
        /// <summary>
        /// The sender must be a StackPanel whose Tag is a ToggleButton, whose own Tag is a boxed
        /// Thickness; otherwise the casts fail.
        /// </summary>
        private void StackPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            var stackPanel = sender as StackPanel;
            var toggleButton = stackPanel.Tag as ToggleButton;
            var normalThickness = (Thickness)toggleButton.Tag;
            // Only when the toggle is checked, the panel's margin animates back to that Thickness
            // over 400 ms after a 600 ms delay. An AccelerationRatio of 1 starts it at rest and
            // speeds it up to the end, and HoldEnd keeps the final margin.
            if (toggleButton.IsChecked == true)
            {
                var thicknessAnimation = new ThicknessAnimation(normalThickness, new Duration(new TimeSpan(0, 0, 0, 0, 400)), System.Windows.Media.Animation.FillBehavior.HoldEnd);
                thicknessAnimation.BeginTime = new TimeSpan(0, 0, 0, 0, 600);
                thicknessAnimation.AccelerationRatio = 1;
                stackPanel.BeginAnimation(FrameworkElement.MarginProperty, thicknessAnimation);
            }
        }
       
        /// <summary>
        /// Drops every applied change by reloading the opened image and making it the base for the
        /// next effect.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            if (lastOpened != null)
            {
                drawingCanvas.DeleteAll();
                drawingCanvas.SetBackground(lastOpened);
                MemoryManage.minimizeMemory();
                lastApply = lastOpened;
            }
        }

        /// <summary>
        /// Goes back to lastApply, the image from before the last effect, and hides the Undo
        /// button, so only one step can be undone.
        /// </summary>
        private void Button_undo(object sender, RoutedEventArgs e)
        {
            if (lastOpened != null)
            {
                SetProgressBarVisibility(Visibility.Visible, null, true);
                drawingCanvas.DeleteAll();
                drawingCanvas.SetBackground(lastApply);
                MemoryManage.minimizeMemory();
                Button_Undo.Visibility = Visibility.Hidden;
                SetProgressBarVisibility(Visibility.Collapsed, null, false);
                this.progressbartext.Visibility = Visibility.Hidden;
                this.progressbartext_Update.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Builds an 80 x 60 thumbnail from CartoonizeHelper.GetImage on a background task and puts
        /// it on a button of the resize toolbox; any exception is swallowed, leaving the icon
        /// unchanged.
        /// </summary>
        private void UpdateIcons(string lastOpened)
        {
            Task.Factory.StartNew(() => //Resize
            {
                try
                {
                    ProcessImage(new System.Drawing.Bitmap(CartoonizeHelper.GetImage(lastOpened, 2000), 80, 60), toolboxResize, 2000);
                }
                catch { }
            });

            MemoryManage.minimizeMemory();
        }
        /// <summary>
        /// The bitmap goes through a JPEG in memory; the OnLoad cache option makes EndInit read the
        /// whole stream, so the stream can be disposed when the using block ends.
        /// </summary>
        private void ProcessImage(System.Drawing.Bitmap bitmap, Toolbox toolBox, int tVal)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
                stream.Position = 0;
                var image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = stream;
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                // Items[tVal] picks a button by its position in the toolbox, not by its Tag.
                var btn = toolBox.Items[tVal] as Button;
                var btnImage = btn.Content as Image;
                btnImage.Source = image;
            }
            MemoryManage.minimizeMemory();
        }

        /// <summary>
        /// Prints the canvas image centered on the printable area; both sizes are in
        /// device-independent units.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            var printDialog = new System.Windows.Controls.PrintDialog();
            if (printDialog.ShowDialog() == true)
            {
                BitmapSource bmpSource = drawingCanvas.GetImageSource();
                var dv = new DrawingVisual();
                var dc = dv.RenderOpen();
                // Max(0, ...) pins a large image to the top-left corner: with a printable width of
                // 816 and an image 600 wide, X is 108; with an image 1000 wide, X is 0.
                dc.DrawImage(bmpSource,
                             new Rect
                             {
                                 X = Math.Max(0, (printDialog.PrintableAreaWidth - bmpSource.Width) / 2),
                                 Y = Math.Max(0, (printDialog.PrintableAreaHeight - bmpSource.Height) / 2),
                                 Width = bmpSource.Width,
                                 Height = bmpSource.Height
                             });
                dc.Close();
                printDialog.PrintVisual(dv, "My Image");

            }
        }

        /// <summary>
        /// The login dialog is shown only when not logged in, and the state is checked again
        /// afterwards, so cancelling the dialog skips the share.
        /// </summary>
        private void btnShare_Click(object sender, RoutedEventArgs e)
        {
            if (!fbLogin.IsLoggedIn)
            {
                fbLogin.ShowDialog();
            }
            if (fbLogin.IsLoggedIn)
            {
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += worker_DoWork;
                worker.RunWorkerCompleted += worker_RunWorkerCompleted;
                SetProgressBarVisibility(Visibility.Visible, null, false);
                // The canvas is exported on the UI thread before the worker starts; the worker
                // then reads only the saved file path.
                var bmp = drawingCanvas.ExportToImage();
                uploadFileName = System.IO.Path.GetTempFileName();
                uploadFileName = uploadFileName.Substring(0, uploadFileName.Length - 3) + "jpg";
                bmp.Save(uploadFileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                worker.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Runs on the UI thread because the worker was started from it; e.Result is always a bool,
        /// since worker_DoWork catches every exception.
        /// </summary>
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            bool result = (bool)e.Result;
            SetProgressBarVisibility(Visibility.Hidden, null, true);
            if (!result)
            {
                MessageBox.Show("The picture could not be shared.");
            }
        }

        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Presetting false makes sure a bool is in the result even if PostImage throws
                // before returning.
                e.Result = false;
                e.Result = this.PostImage(fbLogin.AccessToken, "https://sharepage.example/page", uploadFileName);
            }
            catch
            {
                e.Result = false;
            }
        }
        /// <summary>
        /// <param name="AccessToken">access token you get after the login</param>
        /// <param name="Status">The message you want to share</param>
        /// <param name="ImagePath">path to you image on your hard disk</param>
        /// </summary>
        public bool PostImage(string AccessToken, string Status, string ImagePath)
        {
            // Any exception from creating the client, opening the file or posting is turned into
            // false, so callers see only success or failure.
            try
            {
                Facebook.FacebookClient fb = new Facebook.FacebookClient(AccessToken);
                using (var fileStream = File.OpenRead(ImagePath))
                {
                    // The post runs inside the using block, so the file stream stays open until
                    // Post returns; the photo goes to the "/me/photos" edge as a JPEG named after
                    // the temp file.
                    fb.Post("/me/photos", new
                    {
                        message = Status,
                        file = new Facebook.FacebookMediaStream
                        {
                            ContentType = "image/jpg",
                            FileName = Path.GetFileName(ImagePath)
                        }.SetValue(fileStream)
                    });
                }
                return true;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Applies the canvas: clears the effect images, bakes what is on screen into a new temp
        /// JPEG, makes it lastApply and reloads the canvas from it. Undo is hidden because the
        /// previous base is gone.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            CartoonizeHelper.DeleteEffectImages();
            SetProgressBarVisibility(Visibility.Visible, "Done", false);

            // Save the image to a temp file
            var bmp = drawingCanvas.ExportToImage();
            var tempFileName = System.IO.Path.GetTempFileName();
            tempFileName = tempFileName.Substring(0, tempFileName.Length - 3) + "jpg";
            bmp.Save(tempFileName, System.Drawing.Imaging.ImageFormat.Jpeg);
            lastApply = tempFileName;

            drawingCanvas.DeleteAll();
            drawingCanvas.SetBackground(lastApply);

            ApplyEffectButton.Visibility = Visibility.Hidden;
            Button_Undo.Visibility = Visibility.Hidden;
            MemoryManage.minimizeMemory();

            this.progressbartext.Visibility = Visibility.Hidden;
            this.progressbartext_Update.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Same baking as Button_Click_3, without clearing the effect images.
        /// </summary>
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            SetProgressBarVisibility(Visibility.Visible, "Done", false);
            // Save the image to a temp file
            var bmp = drawingCanvas.ExportToImage();
            var tempFileName = System.IO.Path.GetTempFileName();
            tempFileName = tempFileName.Substring(0, tempFileName.Length - 3) + "jpg";
            bmp.Save(tempFileName, System.Drawing.Imaging.ImageFormat.Jpeg);
            lastApply = tempFileName;
            drawingCanvas.DeleteAll();
            drawingCanvas.SetBackground(lastApply);
            ApplyEffectButton.Visibility = Visibility.Hidden;
            Button_Undo.Visibility = Visibility.Hidden;
            MemoryManage.minimizeMemory();
        }

        /// <summary>
        /// Overwrites a fixed text file under the user's application data with the effect name,
        /// creating the folder first when needed.
        /// </summary>
        public static void SaveDefaultEffect(string effectName)
        {
            var directory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\weldaTor\\";
            if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
            string fileName = directory + "CartoonizePainterEffect1.txt";
            using (StreamWriter sw = new StreamWriter(fileName, false))
            {
                sw.Write(effectName);
            }
        }

        /// <summary>
        /// Returns the first line of the file written by SaveDefaultEffect, or an empty string when
        /// the file is absent; ReadLine gives null for an empty file, so the result can be null.
        /// </summary>
        public static string ReadDefaultEffect()
        {
            string res = "";
            string cartoonizePainterPath =
                                            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\weldaTor\\";
            if (!System.IO.Directory.Exists(cartoonizePainterPath))
            {
                System.IO.Directory.CreateDirectory(cartoonizePainterPath);
            }
            if (Directory.Exists(cartoonizePainterPath))
            {
                var fileName = cartoonizePainterPath + "CartoonizePainterEffect1.txt";
                if (File.Exists(fileName))
                {

                    using (StreamReader sr = new StreamReader(fileName))
                    {
                        res = sr.ReadLine();
                    }
                }
            }
            return res;
        }
    }
}
