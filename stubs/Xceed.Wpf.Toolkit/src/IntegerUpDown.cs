// Stands in for Xceed.Wpf.Toolkit.IntegerUpDown: a number box holding an int? Value.
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : UpDownBase<int>
    {
    }
}
