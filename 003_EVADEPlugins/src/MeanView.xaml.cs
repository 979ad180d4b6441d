/*
 * Code-behind for the view that the Mean analyzer creates; the constructor loads its XAML-defined
 * content.
 */
using System.Windows;
using System.Windows.Controls;

namespace EVADE.Plugins;

public partial class MeanView : UserControl
{
  public MeanView()
  {
    this.InitializeComponent();
  }
}
