using System.Windows;
using System.Windows.Controls;

namespace EVADE.Plugins
{
    /// <summary>
    /// Interaction logic for MinView.xaml
    /// </summary>
    public partial class MinView : UserControl
    {
        public MinView()
        {
            // Builds the control from MinView.xaml; without it the control stays empty.
            InitializeComponent();
        } //MinView
    } //class
} //namespace
