/*
 * Code-behind of a plugin control that only loads its XAML content.
 */
using System.Windows.Controls;

namespace EVADE.Plugins
{
    public partial class DerivativeView : UserControl
    {
        public DerivativeView()
        {
            InitializeComponent();
        }
    }
}
