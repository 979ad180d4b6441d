using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using EVADE.Messaging;
using EVADE.Model;

namespace EVADE.ViewModel;

/// <summary>
/// Edits a copy of the current video channel's options; Save writes it back, Cancel drops it.
/// One instance serves every options window, so Initialize reads the channel each time one opens.
/// </summary>
public class VideoChannelOptionsViewModel : EvadeObservableRecipient
{
    private bool _isAudioOn;

    public VideoChannelOptionsViewModel()
    {
        SaveCommand = new RelayCommand(Save);
        CancelCommand = new RelayCommand(Close);
    }

    public bool IsAudioOn
    {
        get => _isAudioOn;
        set
        {
            _isAudioOn = value;
            OnPropertyChanged();
        }
    }

    public RelayCommand SaveCommand { get; set; }

    public RelayCommand CancelCommand { get; set; }

    public void Initialize()
    {
        IsAudioOn = ((VideoChannel)MainViewModel.CurrentChannel).IsAudioOn;
    }

    public void Save()
    {
        ((VideoChannel)MainViewModel.CurrentChannel).IsAudioOn = IsAudioOn;
        Close();
    }

    public void Close()
    {
        Messenger.Send<string>(Messages.CloseVideoOptions);
    }
}
