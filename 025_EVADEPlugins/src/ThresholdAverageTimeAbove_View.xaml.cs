/*
 * Code-behind of the analyzer's WPF view, where InitializeComponent loads the XAML that holds the
 * threshold text box the analyzer reads.
 */
using System.Windows;
using System.Windows.Controls;

namespace EVADE.Plugins
{
    /// <summary>
    /// Interaction logic for ThresholdAverageTimeAbove_View.xaml
    /// </summary>
    public partial class ThresholdAverageTimeAbove_View : UserControl
    {
        public ThresholdAverageTimeAbove_View()
        {
            InitializeComponent();
        }
    }
}
