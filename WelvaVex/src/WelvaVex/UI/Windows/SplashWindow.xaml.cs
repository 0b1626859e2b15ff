using System.Windows;

namespace WelvaVex.UI.Windows
{
    /// <summary>
    /// Interaction logic for SplashWindow.xaml
    /// </summary>
    public partial class SplashWindow : Window
    {
        /// <summary>
        /// Transparency is allowed so that App.OnStartup can fade the window in and out.
        /// </summary>
        public SplashWindow()
        {
            InitializeComponent();
        }
    }
}
