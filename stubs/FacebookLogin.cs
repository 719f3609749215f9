// Stand-in for the Facebook sign-in, a service that is not rebuilt here: a small window that takes
// an access token typed into it.
using System.Windows;
using System.Windows.Controls;

namespace CartoonizePainter
{
    public class FacebookLogin
    {
        public bool IsLoggedIn { get; private set; }

        public string AccessToken { get; private set; }

        /// <summary>
        /// Shows a new login window each time, because a closed window cannot be shown again.
        /// </summary>
        public bool? ShowDialog()
        {
            var token = new TextBox { Margin = new Thickness(0, 5, 0, 5) };
            var ok = new Button { Content = "OK", IsDefault = true, Width = 80, HorizontalAlignment = HorizontalAlignment.Right };
            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = "Access token:" });
            panel.Children.Add(token);
            panel.Children.Add(ok);
            var window = new Window
            {
                Title = "Login",
                Width = 360,
                SizeToContent = SizeToContent.Height,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = panel
            };
            ok.Click += (sender, e) =>
            {
                if (token.Text.Trim().Length > 0)
                {
                    window.DialogResult = true;
                }
            };
            if (window.ShowDialog() == true)
            {
                AccessToken = token.Text.Trim();
                IsLoggedIn = true;
            }
            return IsLoggedIn;
        }
    }
}
