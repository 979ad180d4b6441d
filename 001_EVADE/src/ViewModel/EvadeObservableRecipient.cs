/*
 * Base for view models that validate their own properties. A MvvmValidation ValidationHelper holds
 * the rules, and an adapter exposes its results through INotifyDataErrorInfo. Every change in a
 * rule result refreshes IsValid and a readable error summary. Derived classes add rules through
 * Validator and trigger them, and results reach bindings through ErrorsChanged and
 * PropertyChanged.
 */
using System;
using System.Collections;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using EVADE.Services;
using MvvmValidation;

namespace EVADE.ViewModel;

public class EvadeObservableRecipient : ObservableRecipient, INotifyDataErrorInfo
{
    private bool? isValid;
    private string validationErrorsString;

    public EvadeObservableRecipient()
    {
        Validator = new ValidationHelper();
        DataErrorInfoAdapter = new NotifyDataErrorInfoAdapter(Validator);
        // The event is re-raised with this object as sender, the source that bindings observe.
        DataErrorInfoAdapter.ErrorsChanged += (o, e) => ErrorsChanged?.Invoke(this, e);
        Validator.ResultChanged += (o, e) =>
        {
            var target = e.Target as string;
            if (!string.IsNullOrEmpty(target))
            {
                // Raising PropertyChanged for the validated property makes bindings on it query
                // GetErrors again.
                OnPropertyChanged(target);
            }

            UpdateValidationSummary(Validator.GetResult());
        };
    }

    /// <summary>
    /// Services are resolved from the global container on every access, not cached.
    /// </summary>
    public ILogger Logger => Ioc.Default.GetService<ILogger>();
    public IMetrics Metrics => Ioc.Default.GetService<IMetrics>();

    public MainViewModel MainViewModel => Ioc.Default.GetService<MainViewModel>();

    /// <summary>
    /// Null until the first validation result arrives.
    /// </summary>
    public bool? IsValid
    {
        get => isValid;
        private set
        {
            isValid = value;
            OnPropertyChanged();
        }
    }

    public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

    public string ValidationErrorsString
    {
        get => validationErrorsString;
        private set
        {
            validationErrorsString = value;
            OnPropertyChanged();
        }
    }

    protected ValidationHelper Validator { get; private set; }
    private NotifyDataErrorInfoAdapter DataErrorInfoAdapter { get; set; }

    public bool HasErrors => DataErrorInfoAdapter.HasErrors;

    protected void UpdateValidationSummary(ValidationResult result)
    {
        IsValid = result.IsValid;

        var summary = "Please correct the following error";

        // The wording follows the error count. Two errors give "Please correct the following
        // errors:", a new line, then the result's text; one error keeps the singular. The summary
        // is rebuilt even when the result is valid.
        if (result.ErrorList.Count > 1)
        {
            summary += "s";
        }

        summary += ":" + Environment.NewLine + result;
        ValidationErrorsString = summary;
    }

    public IEnumerable GetErrors(string propertyName)
    {
        return DataErrorInfoAdapter.GetErrors(propertyName);
    }
}
