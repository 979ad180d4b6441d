// Stand-in for MvvmValidation's ValidationHelper: rules registered per target (a property name, given
// as a string or as a lambda such as () => Name), run on Validate/ValidateAll, results kept per target.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace MvvmValidation;

public class ValidationHelper
{
    private readonly List<KeyValuePair<object, Func<RuleResult>>> rules = new List<KeyValuePair<object, Func<RuleResult>>>();
    private readonly Dictionary<object, ValidationResult> results = new Dictionary<object, ValidationResult>();

    /// <summary>
    /// Raised for a target when its errors differ from the last ones stored (a target not validated
    /// yet counts as differing), and for each target whose result Reset clears.
    /// </summary>
    public event EventHandler<ValidationResultChangedEventArgs> ResultChanged;

    public void AddRule(object target, Func<RuleResult> validateDelegate)
    {
        rules.Add(new KeyValuePair<object, Func<RuleResult>>(target, validateDelegate));
    }

    public void AddRule(Expression<Func<object>> targetExpression, Func<RuleResult> validateDelegate)
    {
        AddRule(PropertyName(targetExpression), validateDelegate);
    }

    public ValidationResult Validate(object target)
    {
        return Validate(new[] { target });
    }

    public ValidationResult Validate(Expression<Func<object>> targetExpression)
    {
        return Validate(PropertyName(targetExpression));
    }

    public ValidationResult ValidateAll()
    {
        return Validate(rules.Select(r => r.Key).Distinct().ToList());
    }

    /// <summary>
    /// The errors stored for all targets since the last Reset.
    /// </summary>
    public ValidationResult GetResult()
    {
        return new ValidationResult(results.Values.SelectMany(r => r.ErrorList));
    }

    internal ValidationResult GetResult(object target)
    {
        return results.TryGetValue(target, out var result) ? result : new ValidationResult(Enumerable.Empty<string>());
    }

    public void Reset()
    {
        var cleared = results.Keys.ToList();
        results.Clear();
        foreach (var target in cleared)
        {
            ResultChanged?.Invoke(this, new ValidationResultChangedEventArgs(target));
        }
    }

    private ValidationResult Validate(IEnumerable<object> targets)
    {
        var errors = new List<string>();
        foreach (var target in targets)
        {
            // Every rule of the target runs, so several failing rules give several errors.
            var result = new ValidationResult(rules.Where(r => Equals(r.Key, target)).Select(r => r.Value())
                .Where(r => !r.IsValid).Select(r => r.Error));
            var changed = !results.TryGetValue(target, out var previous) || !previous.ErrorList.SequenceEqual(result.ErrorList);
            results[target] = result;
            if (changed)
            {
                ResultChanged?.Invoke(this, new ValidationResultChangedEventArgs(target));
            }
            errors.AddRange(result.ErrorList);
        }
        return new ValidationResult(errors);
    }

    private static string PropertyName(Expression<Func<object>> targetExpression)
    {
        var body = targetExpression.Body is UnaryExpression unary ? unary.Operand : targetExpression.Body;
        return ((MemberExpression)body).Member.Name;
    }
}
