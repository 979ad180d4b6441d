// Stand-in for MvvmValidation's ValidationResult: the error messages of one or more targets.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MvvmValidation;

public class ValidationResult
{
    internal ValidationResult(IEnumerable<string> errors)
    {
        ErrorList = errors.ToList().AsReadOnly();
    }

    public bool IsValid => ErrorList.Count == 0;

    public ReadOnlyCollection<string> ErrorList { get; }

    /// <summary>
    /// The error messages, one a line.
    /// </summary>
    public override string ToString()
    {
        return string.Join(Environment.NewLine, ErrorList);
    }
}
