/*
 * Shows an analysis result as its own log-style chart window. Its title follows the analysis name
 * and its units come from the analysis. ParentViewModel links it to the source channel window, so
 * ChannelEditorViewModel.DeleteChannel can remove it together with that channel.
 */
using System.ComponentModel;
using EVADE.Model;

namespace EVADE.ViewModel;

public class DerivedChannelViewModel : LogChannelViewModel
{
    private Analysis _analysis;
    private LogChannelViewModel _parentViewModel;

    public DerivedChannelViewModel()
    {
        // This assignment fires the base class PropertyChanged handler, which hooks the empty
        // channel's segments and fills Data.
        Channel = new LogChannel();
        AnalysesAreValid = true;
    }

    public Analysis Analysis
    {
        get => _analysis;
        set
        {
            // Detaching from the old analysis stops its later renames from overwriting this
            // window's title.
            if (_analysis != null)
            {
                _analysis.PropertyChanged -= updateTitle;
            }

            _analysis = value;

            if (_analysis != null)
            {
                Title = Analysis.Name;
                _analysis.PropertyChanged += updateTitle;
            }

            OnPropertyChanged();
        }
    }

    public LogChannelViewModel ParentViewModel
    {
        get => _parentViewModel;
        set
        {
            _parentViewModel = value;
            OnPropertyChanged();
        }
    }

    public override string Units => Analysis.Units;

    private void updateTitle(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "Name")
        {
            Title = Analysis.Name;
        }
    }
}
