/*
 * Code-behind for a user control whose constructor only loads its XAML markup and adds no behavior
 * of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace LoadingControl.Control
{
    /// <summary>
    /// Interaction logic for LoadingAnimation.xaml
    /// </summary>
    public partial class LoadingAnimation : UserControl
    {
        public LoadingAnimation()
        {
            InitializeComponent();
        }
    }
}
