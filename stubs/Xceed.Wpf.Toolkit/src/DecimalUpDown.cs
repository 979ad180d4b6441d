// Stands in for Xceed.Wpf.Toolkit.DecimalUpDown: a number box holding a decimal? Value.
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
    public class DecimalUpDown : UpDownBase<decimal>
    {
    }
}
