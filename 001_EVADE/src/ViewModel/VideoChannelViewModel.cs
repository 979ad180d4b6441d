using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using EVADE.Messaging;
using EVADE.Model;

namespace EVADE.ViewModel;

/// <summary>
/// The window of a video channel. FileLocation is the file of the segment under the playhead,
/// which playback keeps up to date.
/// </summary>
public class VideoChannelViewModel : ChannelViewModel
{
    private string _fileLocation;

    public VideoChannelViewModel()
    {
        OpenOptionsCommand = new RelayCommand(() =>
        {
            MainViewModel.CurrentChannel = Channel;
            // The channel's view opens its options window on this message.
            Messenger.Send(new NotificationMessage<VideoChannelViewModel>(this, Messages.OpenVideoOptions));
        });
    }

    public RelayCommand OpenOptionsCommand { get; set; }

    public string FileLocation
    {
        get => _fileLocation;
        set
        {
            _fileLocation = value;
            OnPropertyChanged();
        }
    }

    public VideoChannel VideoChannel => (VideoChannel)Channel;
}
