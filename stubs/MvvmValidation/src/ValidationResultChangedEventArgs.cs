// Stand-in for MvvmValidation's ValidationResultChangedEventArgs: names the target whose result changed.
using System;

namespace MvvmValidation;

public class ValidationResultChangedEventArgs : EventArgs
{
    public ValidationResultChangedEventArgs(object target)
    {
        Target = target;
    }

    public object Target { get; }
}
