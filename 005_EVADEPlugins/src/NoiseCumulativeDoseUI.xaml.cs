/*
 * Parameter panel for the noise dose analyzer, offering named presets plus a Custom mode that
 * remembers the user's own values. Picking a preset fills the four boxes with fixed numbers, while
 * picking Custom restores the last values the user typed. Typing in any box stores all four texts
 * as the custom set and switches the dropdown to Custom. The skipUpdate flag lets each handler
 * make its own programmatic changes without the other handler reacting to them.
 */
using System.Windows;
using System.Windows.Controls;

namespace EVADE.Plugins
{
    /// <summary>
    /// Interaction logic for NoiseCumulativeDoseUI.xaml
    /// </summary>
    public partial class NoiseCumulativeDoseUI : UserControl
    {
        /// <summary>
        /// The last user-entered texts, restored when Custom is selected.
        /// </summary>
        string customExchangeRate = null;
        string customThreshold = null;
        string customCriterion = null;
        string customCriterionDuration = null;

        /// <summary>
        /// Starts true so that events raised while InitializeComponent builds the controls are
        /// ignored.
        /// </summary>
        bool skipUpdate = true;


        /// <summary>
        /// Defaults are assigned before skipUpdate is cleared, and the resulting texts become the
        /// initial custom set.
        /// </summary>
        public NoiseCumulativeDoseUI()
        {
            InitializeComponent();
            txtExchangeRate.DefaultValue = 5;
            txtThreshold.DefaultValue = 80;
            txtCriterion.DefaultValue = 90;
            txtCriterionDuration.DefaultValue = 8;

            skipUpdate = false;
            customExchangeRate = txtExchangeRate.Text;
            customThreshold = txtThreshold.Text;
            customCriterion = txtCriterion.Text;
            customCriterionDuration = txtCriterionDuration.Text;

        }

        private void ddlMethod_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The null check covers a selection event that arrives before the text boxes are
            // created.
            if (txtExchangeRate == null || skipUpdate) return;

            // Set while presets are written so that param_TextChanged does not save them as custom
            // values or switch the selection back to Custom.
            skipUpdate = true;

            // A selection that matches no branch leaves the boxes unchanged.
            if (ddlMethod.SelectedValue.ToString() == "MSHA AL")
            {
                txtExchangeRate.Text = "5";
                txtThreshold.Text = "80";
                txtCriterion.Text = "90";
                txtCriterionDuration.Text = "8";
            }
            else if (ddlMethod.SelectedValue.ToString() == "MSHA PEL")
            {
                txtExchangeRate.Text = "5";
                txtThreshold.Text = "90";
                txtCriterion.Text = "90";
                txtCriterionDuration.Text = "8";
            }
            else if (ddlMethod.SelectedValue.ToString() == "NORBETOR REL")
            {
                txtExchangeRate.Text = "3";
                txtThreshold.Text = "80";
                txtCriterion.Text = "85";
                txtCriterionDuration.Text = "8";
            }
            else if (ddlMethod.SelectedValue.ToString() == "NORBETOR wide-open")
            {
                txtExchangeRate.Text = "3";
                txtThreshold.Text = "40";
                txtCriterion.Text = "85";
                txtCriterionDuration.Text = "8";
            }
            else if (ddlMethod.SelectedValue.ToString() == "OSHA PEL")
            {
                txtExchangeRate.Text = "5";
                txtThreshold.Text = "90";
                txtCriterion.Text = "90";
                txtCriterionDuration.Text = "8";
            }
            else if (ddlMethod.SelectedValue.ToString() == "Custom")
            {
                // Puts back the texts saved by the constructor or by the last user edit.
                txtExchangeRate.Text = customExchangeRate;
                txtThreshold.Text = customThreshold;
                txtCriterion.Text = customCriterion;
                txtCriterionDuration.Text = customCriterionDuration;
            }

            skipUpdate = false;
        }

        /// <summary>
        /// Any edit to one box saves all four texts, so the custom set always matches what is
        /// shown.
        /// </summary>
        private void param_TextChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (skipUpdate) return;

            customExchangeRate = txtExchangeRate.Text;
            customThreshold = txtThreshold.Text;
            customCriterion = txtCriterion.Text;
            customCriterionDuration = txtCriterionDuration.Text;

            // Guarded so that changing the selection does not trigger the Custom branch, which
            // would rewrite the boxes with the texts that were just saved.
            skipUpdate = true;
            ddlMethod.SelectedValue = "Custom";
            skipUpdate = false;
        }
    }
}
