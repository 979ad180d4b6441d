/*
 * Dialog that lets the user turn usage metrics on or off. The radio buttons only update a local
 * flag. OK saves that flag to user settings and applies it to the IMetrics service, while Cancel
 * or the Enter key close the dialog without saving. On any close, a setting that was never chosen
 * is stored as false.
 */
using CommunityToolkit.Mvvm.DependencyInjection;

using EVADE.Services;
using EVADE.ViewModel;

using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace EVADE.Views
{
    /// <summary>
    /// Interaction logic for Metrics.xaml
    /// </summary>
    public partial class Metrics : Window
    {
        /// <summary>
        /// Pending choice, which only btnOK_Click commits.
        /// </summary>
        private bool _metricsEnabled;
        public Metrics()
        {
            InitializeComponent();
            // The setting is nullable, and an unset value is shown as No.
            _metricsEnabled =   Properties.Settings.Default.MetricsEnabled ?? false;
            yesChk.IsChecked = _metricsEnabled;
            noChk.IsChecked= !_metricsEnabled;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.MetricsEnabled = _metricsEnabled;
            Properties.Settings.Default.Save();
            // The new value is pushed to the running service so it takes effect at once, as well
            // as being saved for later sessions.
            var metrics = Ioc.Default.GetService<IMetrics>();
            metrics.MetricsEnabled = _metricsEnabled;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void RadioButton_Yes_Checked(object sender, RoutedEventArgs e)
        {
            _metricsEnabled= true;
        }

        private void RadioButton_No_Checked(object sender, RoutedEventArgs e)
        {
            _metricsEnabled = false;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Once a value has been saved, this does nothing. It only acts when the dialog closes
            // before any choice was ever saved, and it records an explicit false.
            if (!Properties.Settings.Default.MetricsEnabled.HasValue)
            {
                Properties.Settings.Default.MetricsEnabled = false;
                Properties.Settings.Default.Save();
            }
            base.OnClosing(e);
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Ioc.Default.GetService<MainViewModel>().OpenContextualHelpCommand.Execute("35");
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Enter closes the dialog like Cancel does, so the pending choice is not saved.
            if (e.Key == Key.Enter)
            {
                Close();
            }
            base.OnKeyDown(e);
        }
    }
}
