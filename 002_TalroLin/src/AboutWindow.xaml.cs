/*
 * Shows an about window whose version label reads "Version " followed by the executing assembly's
 * version. CloseWindow has a routed-event handler signature and closes the window.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace TalroLin
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow
    {
        public AboutWindow()
        {
            InitializeComponent();

            var version = Assembly.GetExecutingAssembly().GetName().Version;
            lblVersion.Content = "Version " + version;
        }

        public void CloseWindow(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
       
    }
}
