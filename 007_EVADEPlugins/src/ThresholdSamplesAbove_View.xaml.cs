/*
 * Code-behind for the view that holds the threshold text box read by the analyzer; its constructor
 * loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace EVADE.Plugins
{
    /// <summary>
    /// Interaction logic for ThresholdSamplesAbove_View.xaml
    /// </summary>
    public partial class ThresholdSamplesAbove_View : UserControl
    {
        public ThresholdSamplesAbove_View()
        {
            InitializeComponent();
        }
    }
}
