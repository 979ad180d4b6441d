/*
 * Code-behind for the analyzer's view, which only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace EVADE.Plugins
{
    public partial class TWA_View : UserControl
    {
        public TWA_View()
        {
            InitializeComponent();
        }
    }
}
