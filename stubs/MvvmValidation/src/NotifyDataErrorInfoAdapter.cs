// Stand-in for MvvmValidation's NotifyDataErrorInfoAdapter: a ValidationHelper's results seen through
// INotifyDataErrorInfo, one property name per target.
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;

namespace MvvmValidation;

public class NotifyDataErrorInfoAdapter : INotifyDataErrorInfo
{
    private readonly ValidationHelper validator;

    public NotifyDataErrorInfoAdapter(ValidationHelper validator)
    {
        this.validator = validator;
        validator.ResultChanged += (o, e) => ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(e.Target as string));
    }

    public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

    public bool HasErrors => !validator.GetResult().IsValid;

    /// <summary>
    /// The errors of the named property; a null or empty name (the object as a whole) has none.
    /// </summary>
    public IEnumerable GetErrors(string propertyName)
    {
        return string.IsNullOrEmpty(propertyName) ? Enumerable.Empty<string>() : validator.GetResult(propertyName).ErrorList;
    }
}
