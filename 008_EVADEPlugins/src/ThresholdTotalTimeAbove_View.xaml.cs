/*
 * Holds the analyzer's input controls; the constructor loads the XAML layout that supplies the
 * threshold text box read by the analyzer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace EVADE.Plugins
{
	/// <summary>
	/// Interaction logic for ThresholdTotalTimeAbove_View.xaml
	/// </summary>
	public partial class ThresholdTotalTimeAbove_View : UserControl
	{

		public ThresholdTotalTimeAbove_View()
		{
			InitializeComponent();
		}

	}
}
