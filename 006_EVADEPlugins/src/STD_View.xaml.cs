/*
 * Code-behind for a WPF user control whose constructor loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace EVADE.Plugins
{
    public partial class STD_View : UserControl
    {
        public STD_View()
        {
            InitializeComponent();
        }
    }
}
