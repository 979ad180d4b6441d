/*
 * Editor view that moves keyboard focus to its name field each time that field becomes visible.
 */
using System.Windows;
using System.Windows.Controls;

namespace EVADE.Views;

public partial class LogChannelEditor : UserControl
{
    public LogChannelEditor()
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
