/*
 * Every change to the analyses collection, whether adding or removing an analysis, marks the
 * project dirty through SendEdited. The units string counts as an edit too.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace EVADE.Model
{
    /// <summary>
    /// A channel of data logs, drawn as a graph, with the analyses run on it.
    /// </summary>
    public class LogChannel : Channel
    {
        private string _units;
        private ObservableCollection<Analysis> _analyses;

        public LogChannel()
        {
            _analyses = new ObservableCollection<Analysis>();
            _analyses.CollectionChanged += Analyses_CollectionChanged;
        }

        public string Units
        {
            get => _units;
            set => SetEdited(ref _units, value);
        }

        public ObservableCollection<Analysis> Analyses
        {
            get => _analyses;
            // A replacement collection gets the same handler, so its later changes also mark the
            // project dirty. The swap itself raises PropertyChanged but sends no edit.
            set
            {
                _analyses = value;
                _analyses.CollectionChanged += Analyses_CollectionChanged;
                OnPropertyChanged();
            }
        }

        private void Analyses_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SendEdited();
        }
    }
}
