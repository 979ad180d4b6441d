namespace EVADE.Plugins;

/// <summary>
/// Interaction logic for MaxView.xaml
/// </summary>
public partial class MaxView 
{
    public MaxView()
    {
        // Loads the markup from MaxView.xaml, which declares no content.
        InitializeComponent();
    }
}
