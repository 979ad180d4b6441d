// Stand-in for MvvmValidation's RuleResult: the outcome of one validation rule.
namespace MvvmValidation;

public class RuleResult
{
    private RuleResult(bool isValid, string error)
    {
        IsValid = isValid;
        Error = error;
    }

    internal bool IsValid { get; }

    internal string Error { get; }

    public static RuleResult Assert(bool condition, string errorMessage)
    {
        return new RuleResult(condition, condition ? null : errorMessage);
    }
}
