namespace EVADE.Model
{
    /// <summary>
    /// Markers for a chart's Y limit that is not a fixed value; no chart limit can equal them.
    /// </summary>
    public static class ChartScale
    {
        /// <summary>
        /// Scale to all of the channel's data.
        /// </summary>
        public const double AutoScaleAll = double.MaxValue;

        /// <summary>
        /// Scale to the data in view.
        /// </summary>
        public const double AutoScaleVisible = double.MinValue;
    }
}
