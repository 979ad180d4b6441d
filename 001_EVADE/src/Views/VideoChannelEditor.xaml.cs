/*
 * Moves keyboard focus to the name field each time it becomes visible, so typing goes straight
 * into it.
 */
using System.Windows.Controls;

namespace EVADE.Views
{
    /// <summary>
    /// Interaction logic for VideoChannelEditor.xaml
    /// </summary>
    public partial class VideoChannelEditor : UserControl
    {
        public VideoChannelEditor()
        {
            InitializeComponent();
            name.IsVisibleChanged += (sender, args) =>
            {
                if (name.IsVisible)
                {
                    name.Focus();
                }
            };
        }
    }
}
