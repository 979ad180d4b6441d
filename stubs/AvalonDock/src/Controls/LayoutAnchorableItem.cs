// Stand-in for AvalonDock's LayoutAnchorableItem: stands for one anchorable towards the program. Its
// DataContext is the anchorable's content, so DockingManager.LayoutItemContainerStyle can bind Title,
// ContentId and Visibility to the view model. It also holds the tab that shows the content.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AvalonDock.Layout;

namespace AvalonDock.Controls;

public class LayoutAnchorableItem : FrameworkElement
{
    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(nameof(Title), typeof(string), typeof(LayoutAnchorableItem));

    public static readonly DependencyProperty ContentIdProperty =
        DependencyProperty.Register(nameof(ContentId), typeof(string), typeof(LayoutAnchorableItem));

    private readonly DockingManager manager;
    private readonly TextBlock header = new TextBlock();

    internal LayoutAnchorableItem(DockingManager manager, LayoutAnchorable anchorable)
    {
        this.manager = manager;
        // Hiding sets Visibility, which a two-way binding hands back to the view model.
        var hide = new Button { Content = "\u00d7", Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(2, 0, 2, 0),
            BorderThickness = new Thickness(0), Background = Brushes.Transparent, ToolTip = "Hide" };
        hide.Click += (s, e) => SetCurrentValue(VisibilityProperty, Visibility.Hidden);
        Presenter = new ContentPresenter { Content = anchorable.Content };
        Tab = new TabItem { Header = new StackPanel { Orientation = Orientation.Horizontal, Children = { header, hide } }, Content = Presenter };
        Tab.PreviewMouseDown += (s, e) => manager.Activate(Anchorable.Content);
        Presenter.PreviewMouseDown += (s, e) => manager.Activate(Anchorable.Content);
        Attach(anchorable);
        DataContext = anchorable.Content;
        Style = manager.LayoutItemContainerStyle;
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string ContentId
    {
        get => (string)GetValue(ContentIdProperty);
        set => SetValue(ContentIdProperty, value);
    }

    internal LayoutAnchorable Anchorable { get; private set; }

    internal TabItem Tab { get; }

    internal ContentPresenter Presenter { get; }

    /// <summary>
    /// Whether the tab was the one chosen in its pane, so a rebuilt pane shows the same tab.
    /// </summary>
    internal bool WasSelected { get; set; }

    /// <summary>
    /// Takes over the anchorable now holding the content (a new one after a layout is loaded).
    /// </summary>
    internal void Attach(LayoutAnchorable anchorable)
    {
        Anchorable = anchorable;
        anchorable.Title = Title ?? anchorable.Title;
        anchorable.ContentId = ContentId ?? anchorable.ContentId;
        header.Text = anchorable.Title;
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        if (Anchorable == null)
        {
            return;
        }
        if (e.Property == TitleProperty)
        {
            Anchorable.Title = Title;
            header.Text = Title;
        }
        else if (e.Property == ContentIdProperty)
        {
            Anchorable.ContentId = ContentId;
        }
        else if (e.Property == VisibilityProperty)
        {
            if (Visibility != Visibility.Visible && Equals(manager.ActiveContent, Anchorable.Content))
            {
                manager.Activate(null);
            }
            manager.RequestRender();
        }
    }
}
