/*
 * Edits one project channel in a dialog: the Channel setter copies the channel's name and data
 * type into editable properties, validation rules check those copies, and SaveChannel writes them
 * back only when every rule passes. When no channel is given, the view offers a choice between log
 * and video mode, and picking one assigns a fresh channel through the same setter. Every exit goes
 * through CloseWindow, which only sends a message. Saving a new channel also sends AddChannel, and
 * deleting removes the channel from its project inside one or two dialog callbacks.
 */
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using EVADE.Messaging;
using EVADE.Model;
using EVADE.Plugins;
using MvvmValidation;

namespace EVADE.ViewModel;

public class ChannelEditorViewModel : EvadeObservableRecipient
{
    private Channel _channel;
    private string _channelName;
    private DataType _channelType;
    private bool _isNewChannel;
    private bool _logEditorVisible;
    private bool _modeSelectionVisible;
    private bool _saveButtonVisible;
    private bool _videoEditorVisible;

    public ChannelEditorViewModel()
    {
        SaveCommand = new RelayCommand(SaveChannel);
        DeleteCommand = new RelayCommand(DeleteChannel);
        CancelCommand = new RelayCommand(CloseWindow);
        // Choosing a mode replaces Channel, so the setter resets the name, flips the editor
        // visibility flags and clears validation.
        SelectLogModeCommand = new RelayCommand(() => { Channel = new LogChannel(); });
        SelectVideoModeCommand = new RelayCommand(() => { Channel = new VideoChannel(); });
        // Runs before any channel is assigned, so the dialog starts with mode selection shown and
        // the save button and both editors hidden.
        SetInitialMode();
        Validator.AddRule(() => ChannelName, () =>
            RuleResult.Assert(!string.IsNullOrEmpty(ChannelName), "You must enter a name for the channel."));
        // The comparison is exact and case-sensitive, and the edited channel itself is excluded.
        // Saving an existing channel under its unchanged name therefore passes, while renaming it
        // to "Speed" fails only if another channel is already named "Speed".
        Validator.AddRule(() => ChannelName, () =>
            RuleResult.Assert(
                !MainViewModel.CurrentProject.Channels.Any(q => q.ChannelName == ChannelName && q != Channel),
                "A channel with the same name already exists."));
    }

    public RelayCommand CancelCommand { get; set; }
    public RelayCommand DeleteCommand { get; set; }
    public RelayCommand SaveCommand { get; set; }
    public RelayCommand SelectLogModeCommand { get; set; }
    public RelayCommand SelectVideoModeCommand { get; set; }

    /// <summary>
    /// True only for a log channel with no segments yet; a video channel or a log channel with
    /// segments yields false. It is re-announced only when Channel is replaced.
    /// </summary>
    public bool CanEditChannelType => Channel is LogChannel && !Channel.Segments.Any();

    public Channel Channel
    {
        get => _channel;
        set
        {
            _channel = value;

            // A null channel resets the fields to an empty name and Float. A video channel keeps
            // whatever ChannelType was last set, because only log channels carry a data type.
            if (Channel == null)
            {
                ChannelName = "";
                ChannelType = DataType.Float;
            }
            else
            {
                ChannelName = _channel.ChannelName;

                if (_channel is LogChannel)
                {
                    ChannelType = (_channel as LogChannel).DataType;
                }
            }

            OnPropertyChanged();
            OnPropertyChanged(nameof(CanEditChannelType));
            // UpdateMode must come last: its Validator.Reset discards the result that assigning
            // ChannelName just produced, so a freshly loaded or selected channel opens without an
            // empty-name error.
            UpdateMode();
        }
    }

    public string ChannelName
    {
        get => _channelName;
        set
        {
            _channelName = value;
            OnPropertyChanged();
            // Each edit re-runs both name rules and republishes IsValid so the view can react at
            // once.
            Validator.Validate(() => ChannelName);
            OnPropertyChanged(nameof(IsValid));
        }
    }

    public DataType ChannelType
    {
        get => _channelType;
        set
        {
            _channelType = value;
            OnPropertyChanged();
        }
    }

    public bool IsNewChannel
    {
        get => _isNewChannel;
        set
        {
            _isNewChannel = value;
            OnPropertyChanged();
        }
    }

    public bool LogEditorVisible
    {
        get => _logEditorVisible;
        set
        {
            _logEditorVisible = value;
            OnPropertyChanged();
        }
    }

    public bool ModeSelectionVisible
    {
        get => _modeSelectionVisible;
        set
        {
            _modeSelectionVisible = value;
            OnPropertyChanged();
        }
    }

    public bool SaveButtonVisible
    {
        get => _saveButtonVisible;
        set
        {
            _saveButtonVisible = value;
            OnPropertyChanged();
        }
    }

    public bool VideoEditorVisible
    {
        get => _videoEditorVisible;
        set
        {
            _videoEditorVisible = value;
            OnPropertyChanged();
        }
    }

    public void CloseWindow()
    {
        Messenger.Send(Messages.CloseChannelEditor);
    }

    public void DeleteChannel()
    {
        var dp = new DialogParameters
        {
            Title = "Delete Channel?", Message = "Are you sure you want to delete this channel?"
        };
        Messenger.Send(new NotificationMessageWithCallback<DialogParameters>(dp, Messages.Confirm, () =>
        {
            // Derived channel windows are reached through the log channel window that shows this
            // channel, using their ParentViewModel link.
            var channelVM = MainViewModel.WindowViewModels.OfType<LogChannelViewModel>().FirstOrDefault(q =>
                q.Channel == Channel);
            IEnumerable<DerivedChannelViewModel>
                derivedChannels = MainViewModel.WindowViewModels.OfType<DerivedChannelViewModel>()
                    .Where(q => q.ParentViewModel == channelVM);

            if (derivedChannels.Any()) // derivedChannels are derivedViewModels that are related to the channel being deleted currently. This block handles the deletion of related DerivedChannelViewModels.
            {
                var ps = new DialogParameters
                {
                    Title = "Remove Derived Channels",
                    Message = "Removing this channel will also remove channels derived from it."
                };
                Messenger.Send(new NotificationMessageWithCallback<DialogParameters>(ps, Messages.Acknowledge, () =>
                {
                    Channel.Project.Channels.Remove(Channel);

                    // derivedChannels is a deferred query over WindowViewModels, and ToList
                    // snapshots it so removing items in the loop does not change the collection
                    // being enumerated. Each removal also announces the derived analysis.
                    foreach (DerivedChannelViewModel derived in derivedChannels.ToList())
                    {
                        MainViewModel.WindowViewModels.Remove(derived);
                        Messenger.Send(new NotificationMessage<Analysis>(derived.Analysis,
                            Messages.DerivedAnalysisRemoved));
                    }

                    CloseWindow();
                }));
            }
            else
            {
                Channel.Project.Channels.Remove(Channel);
                CloseWindow();
            }

            Messenger.Send(new NotificationMessage<Channel>(Channel, Messages.ChannelDeleted));
        }));
    }

    public void SaveChannel()
    {
        // On failure it returns with the window still open and the channel untouched.
        if (!Validator.ValidateAll().IsValid) return;
        Channel.ChannelName = ChannelName;

        if (Channel is LogChannel channel)
        {
            channel.DataType = ChannelType;
        }

        CloseWindow();

        // An existing channel was already changed in place above, so only a new one is announced.
        if (IsNewChannel)
        {
            Messenger.Send(new NotificationMessage<Channel>(Channel, Messages.AddChannel));
        }
    }

    private void SetInitialMode()
    {
        // Writes the backing fields directly, so no change notifications are raised during
        // construction.
        _modeSelectionVisible = Channel == null;
        _saveButtonVisible = !ModeSelectionVisible;
        _videoEditorVisible = Channel is VideoChannel;
        _logEditorVisible = Channel is LogChannel;
    }

    private void UpdateMode()
    {
        ModeSelectionVisible = Channel == null;
        SaveButtonVisible = !ModeSelectionVisible;
        VideoEditorVisible = Channel is VideoChannel;
        LogEditorVisible = Channel is LogChannel;
        Validator.Reset();
    }
}
