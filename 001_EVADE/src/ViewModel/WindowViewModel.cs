namespace EVADE.ViewModel;

/// <summary>
/// Base of every docked window: its title, its id (the dock's content id, also used in saved
/// layouts) and whether it is shown. The IsActive inherited from ObservableRecipient is not the
/// dock's active pane: setting it false unregisters the messages registered in a constructor.
/// </summary>
public abstract class WindowViewModel : EvadeObservableRecipient
{
    private string _title;
    private string _id;
    private bool _isVisible = true;

    public string Title
    {
        get => _title;
        set
        {
            _title = value;
            OnPropertyChanged();
        }
    }

    public string Id
    {
        get => _id;
        set
        {
            _id = value;
            OnPropertyChanged();
        }
    }

    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            _isVisible = value;
            OnPropertyChanged();
        }
    }
}
