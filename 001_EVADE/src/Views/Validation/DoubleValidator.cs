/*
 * A WPF validation rule that passes input only when it parses as a double. Parsing uses the
 * thread's current culture, not the cultureInfo argument.
 */
using System.Globalization;
using System.Windows.Controls;

namespace EVADE.Views.Validation;

public class DoubleValidator : ValidationRule
{
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        double temp;
        return double.TryParse((string)value, out temp) ? new ValidationResult(true, null) : new ValidationResult(false, "Must be a number");
    }
}
