using System.Windows;
using System.Windows.Controls;

namespace EVADE.Views
{
    /// <summary>
    /// Interaction logic for NORBETORLogo.xaml
    /// </summary>
    public partial class NORBETORLogo : UserControl
    {
        /// <summary>
        /// Loads the XAML, which declares no content, so the control is empty.
        /// </summary>
        public NORBETORLogo()
        {
            InitializeComponent();
        }
    }
}
