/*
 * Backs the add-threshold dialog. The user enters a value and a colour, and Save builds a
 * Threshold on the current LogChannel, adds it to the OptionsViewModel's Thresholds and closes
 * through a message. The colour default and the dash style both come from how many thresholds
 * already exist, cycling every five.
 */
using System.Windows.Media;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using EVADE.Messaging;
using EVADE.Model;

namespace EVADE.ViewModel;

public class AddThresholdViewModel : EvadeObservableRecipient
{
    private LogOptionsViewModel _optionsViewModel;
    private double _value;
    private Color _color;

    public AddThresholdViewModel()
    {
        _color = Colors.Red;
        SaveCommand = new RelayCommand(Save);
        CancelCommand = new RelayCommand(Close);
    }

    public LogOptionsViewModel OptionsViewModel
    {
        get => _optionsViewModel;
        set
        {
            _optionsViewModel = value;
            OnPropertyChanged(nameof(OptionsViewModel));
            // The default colour depends on the existing threshold count, so OptionsViewModel must
            // be set before the dialog is used; each assignment overwrites any colour already
            // chosen.
            Color = getDefaultColor();
        }
    }

    public double Value
    {
        get => _value;
        set
        {
            _value = value;
            OnPropertyChanged(nameof(Value));
        }
    }

    public Color Color
    {
        get => _color;
        set
        {
            _color = value;
            OnPropertyChanged(nameof(Color));
        }
    }

    /// <summary>
    /// Shows the active derived channel's units when that window is a DerivedChannelViewModel,
    /// otherwise the current log channel's units, or null when there is no channel.
    /// </summary>
    public string Units => MainViewModel.ActiveWindow is DerivedChannelViewModel ? ((DerivedChannelViewModel)MainViewModel.ActiveWindow)?.Units : ((LogChannel)MainViewModel.CurrentChannel)?.Units;

    public RelayCommand SaveCommand { get; set; }

    public RelayCommand CancelCommand { get; set; }

    public void Close()
    {
        Messenger.Send(Messages.CloseAddThreshold);
    }

    private DashStyle getDashStyle()
    {
        // Uses the count before the new threshold is added; e.g. 0 existing gives Solid and 6
        // gives Dash, since 6 % 5 = 1.
        switch (OptionsViewModel.Thresholds.Count % 5)
        {
            case 1:
                return DashStyles.Dash;
            case 2:
                return DashStyles.DashDot;
            case 3:
                return DashStyles.DashDotDot;
            case 4:
                return DashStyles.Dot;
            default:
                return DashStyles.Solid;
        }
    }

    private Color getDefaultColor()
    {
        // Pairs index for index with getDashStyle: 0 red/solid, 1 green/dash, 2 blue/dash-dot, 3
        // orange/dash-dot-dot, 4 purple/dot.
        switch (OptionsViewModel.Thresholds.Count % 5)
        {
            case 1:
                return Colors.Green;
            case 2:
                return Colors.Blue;
            case 3:
                return Colors.Orange;
            case 4:
                return Colors.Purple;
            default:
                return Colors.Red;
        }
    }

    public void Save()
    {
        var threshold = new Threshold();
        threshold.Color = Color;
        threshold.Channel = (LogChannel)MainViewModel.CurrentChannel;
        threshold.Value = Value;
        // The style is computed before Add, so it matches the colour default picked for the same
        // count.
        threshold.DashStyle = getDashStyle();
        OptionsViewModel.Thresholds.Add(threshold);
        Close();
    }
}
