/*
 * Lets the user edit the current channel's chart options on a working copy. The constructor copies
 * each setting from MainViewModel.CurrentChannel.Options into local fields, the bound properties
 * change only those fields, and Save writes them back. Close discards unsaved edits, while
 * SaveAndExit saves first. Each Y-axis limit also selects a mode: the two ChartScale auto-scale
 * values mean automatic scaling and any other value is a fixed limit. Three radio-style bool
 * properties per limit expose that mode.
 */
using EVADE.Messaging;
using EVADE.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

namespace EVADE.ViewModel
{
    public class LogOptionsViewModel : EvadeObservableRecipient
    {
        private bool _showGridlines;        
        private bool _showBookmarks;        
        private double _yMax;        
        private double _yMin;
        private ObservableCollection<Threshold> _thresholds;
        private Threshold _selectedThreshold;
        private int _fontSize;
        
        /// <summary>
        /// Re-read on every access, so the constructor and Save each use whichever channel is
        /// current at that moment.
        /// </summary>
        public LogOptions Options { get { return MainViewModel.CurrentChannel.Options; } }

        public bool ShowGridlines
        {
            get { return _showGridlines; }
            set
            {
                _showGridlines = value;
                OnPropertyChanged("ShowGridlines");
            }
        }

        public bool ShowBookmarks
        {
            get { return _showBookmarks; }
            set
            {
                _showBookmarks = value;
                OnPropertyChanged("ShowBookmarks");
            }
        }

        public double YMax
        {
            get { return _yMax; }
            set
            {
                _yMax = value;
                OnPropertyChanged("YMax");
            }
        }

        public double YMin
        {
            get { return _yMin; }
            set
            {
                _yMin = value;
                OnPropertyChanged("YMin");
            }
        }

        /// <summary>
        /// Radio-style flag that is true when YMin holds the visible-range auto-scale value.
        /// Setting it false does nothing. Setting it true stores that value and raises change
        /// notices for all three mode flags, because each of them is computed from YMin.
        /// </summary>
        public bool YMinScaleVisible
        {
            get { return YMin == ChartScale.AutoScaleVisible; }
            set
            {
                if (value)
                {
                    YMin = ChartScale.AutoScaleVisible;
                    OnPropertyChanged("YMinScaleVisible");
                    OnPropertyChanged("YMinScaleAll");
                    OnPropertyChanged("YMinScaleValue");
                    OnPropertyChanged("YMin");
                }
            }
        }

        public bool YMinScaleAll
        {
            get { return YMin == ChartScale.AutoScaleAll; }
            set
            {
                if (value)
                {
                    YMin = ChartScale.AutoScaleAll;
                    OnPropertyChanged("YMinScaleVisible");
                    OnPropertyChanged("YMinScaleAll");
                    OnPropertyChanged("YMinScaleValue");
                    OnPropertyChanged("YMin");
                }
            }
        }

        /// <summary>
        /// True for any YMin that is neither auto-scale value. Choosing it sets the fixed lower
        /// limit to 0, which the user can then edit through YMin.
        /// </summary>
        public bool YMinScaleValue
        {
            get { return YMin != ChartScale.AutoScaleAll && YMin != ChartScale.AutoScaleVisible; }
            set
            {
                if (value)
                {
                    YMin = 0;
                    OnPropertyChanged("YMinScaleVisible");
                    OnPropertyChanged("YMinScaleAll");
                    OnPropertyChanged("YMinScaleValue");
                    OnPropertyChanged("YMin");
                }
            }
        }

        public bool YMaxScaleVisible
        {
            get { return YMax == ChartScale.AutoScaleVisible; }
            set
            {
                if (value)
                {
                    YMax = ChartScale.AutoScaleVisible;
                    OnPropertyChanged("YMaxScaleVisible");
                    OnPropertyChanged("YMaxScaleAll");
                    OnPropertyChanged("YMaxScaleValue");
                    OnPropertyChanged("YMax");
                }
            }
        }

        public bool YMaxScaleAll
        {
            get { return YMax == ChartScale.AutoScaleAll; }
            set
            {
                if (value)
                {
                    YMax = ChartScale.AutoScaleAll;
                    OnPropertyChanged("YMaxScaleVisible");
                    OnPropertyChanged("YMaxScaleAll");
                    OnPropertyChanged("YMaxScaleValue");
                    OnPropertyChanged("YMax");
                }
            }
        }

        /// <summary>
        /// Same pattern as YMinScaleValue, except that a newly chosen fixed maximum is set to 100.
        /// </summary>
        public bool YMaxScaleValue
        {
            get { return YMax != ChartScale.AutoScaleAll && YMax != ChartScale.AutoScaleVisible; }
            set
            {
                if (value)
                {
                    YMax = 100;
                    OnPropertyChanged("YMaxScaleVisible");
                    OnPropertyChanged("YMaxScaleAll");
                    OnPropertyChanged("YMaxScaleValue");
                    OnPropertyChanged("YMax");
                }
            }
        }

        public int FontSize
        {
            get { return _fontSize; }
            set
            {
                _fontSize = value;
                OnPropertyChanged("FontSize");
            }
        }

        public ObservableCollection<Threshold> Thresholds
        {
            get { return _thresholds; }
            set
            {
                _thresholds = value;
                OnPropertyChanged("Thresholds");
            }
        }

        public Threshold SelectedThreshold
        {
            get { return _selectedThreshold; }
            set
            {
                _selectedThreshold = value;
                OnPropertyChanged("SelectedThreshold");
            }
        }

        #region Commands

        public RelayCommand SaveAndExitCommand { get; set; }
        public RelayCommand SaveCommand { get; set; }
        public RelayCommand CancelCommand { get; set; }
        public RelayCommand AddThresholdCommand { get; set; }
        public RelayCommand DeleteThresholdCommand { get; set; }
        
        #endregion

        /// <summary>
        /// The constructor writes the fields directly rather than through the properties, so
        /// construction raises no change notices.
        /// </summary>
        public LogOptionsViewModel()
        {
            _showGridlines = Options.ShowGridlines;
            _showBookmarks = Options.ShowBookmarks;
            _yMax = Options.MaxValue;
            _yMin = Options.MinValue;
            // A separate collection is built, so thresholds added or removed here leave
            // Options.Thresholds untouched until Save.
            _thresholds = new ObservableCollection<Threshold>(Options.Thresholds);
            _fontSize = Options.FontSize;

            SaveCommand = new RelayCommand(Save);
            SaveAndExitCommand = new RelayCommand(SaveAndExit);
            CancelCommand = new RelayCommand(Close);
            AddThresholdCommand = new RelayCommand(AddThreshold);
            DeleteThresholdCommand = new RelayCommand(DeleteThreshold);
        }

        /// <summary>
        /// The removal sits in the callback sent with the Confirm message, so the selected
        /// threshold is removed and deselected only if the receiver invokes that callback.
        /// </summary>
        private void DeleteThreshold()
        {
            DialogParameters parameters = new DialogParameters()
            {
                Title = "Delete Threshold?",
                Message = "Are you sure you want to delete this threshold?"
            };

            Messenger.Send(new NotificationMessageWithCallback<DialogParameters>(parameters, Messages.Confirm, () =>
            {
                // With nothing selected, Remove receives null and returns false, leaving the list
                // unchanged.
                Thresholds.Remove(SelectedThreshold);
                SelectedThreshold = null;
            }));
        }

        public void AddThreshold()
        {
            // Passes this view model as the message content; the threshold itself is not added
            // here.
            Messenger.Send(new NotificationMessage(this, Messages.AddThreshold));
        }

        public void Close()
        {
            Messenger.Send<string>(Messages.CloseLogOptions);
        }

        public void SaveAndExit()
        {
            // Save runs first, so the values are written before the window is told to close.
            Save();
            Close();
        }

        /// <summary>
        /// Copies every edited field back into the current channel's Options.
        /// </summary>
        public void Save()
        {
            Options.ShowGridlines = ShowGridlines;
            Options.ShowBookmarks = ShowBookmarks;
            Options.MaxValue = YMax;
            Options.MinValue = YMin;
            // The size is compared before the assignment below. If the assignment were moved above
            // this check, the metric could never fire.
            if (Options.FontSize != FontSize)
            {
                Metrics.TrackEvent("Chart font size changed");
            }
            Options.FontSize = FontSize;
            // Clears and refills the existing collection rather than replacing it, so Options
            // keeps the same Thresholds instance. An empty working list leaves Options with no
            // thresholds.
            Options.Thresholds.Clear();
            foreach (Threshold t in Thresholds)
            {
                Options.Thresholds.Add(t);
            }
        }
    }
}
