/*
 * The main window: once loaded it passes the registration check to mainControl, and it shows the
 * about and trial messages as boxes owned by itself.
 */
using System.Reflection;
using System.Windows;

namespace CartoonizePainter
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            mainControl.CheckForRegistration();
        }

        public void ShowAbout()
        {
            // The version shown is the running assembly's own.
            MessageBox.Show(this, "CartoonizePainter " + Assembly.GetExecutingAssembly().GetName().Version,
                "About CartoonizePainter");
        }

        public void CheckForRegistration()
        {
            MessageBox.Show(this, "This copy is an unregistered trial version: the pictures it saves carry a watermark.",
                "Trial version");
        }
    }
}
