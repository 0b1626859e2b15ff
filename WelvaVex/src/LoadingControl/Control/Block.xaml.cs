/*
 * Loads the Block control's XAML-defined content through InitializeComponent; the constructor does
 * nothing else.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;

namespace LoadingControl.Control
{
    public partial class Block
    {
        public Block()
        {
            InitializeComponent();
        }
    }
}
