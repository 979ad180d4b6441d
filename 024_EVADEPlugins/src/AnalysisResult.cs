/*
 * Holds one analysis outcome: an untyped value together with its units label.
 */
namespace EVADE.Plugins
{
    public class AnalysisResult
    {
        public object Value { get; set; }
        public string Units { get; set; }
    }
}
