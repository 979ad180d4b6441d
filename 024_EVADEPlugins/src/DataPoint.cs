namespace EVADE.Plugins
{
    /// <summary>
    /// One sample of a log: X in seconds from the start of its segment, Y the measured value.
    /// </summary>
    public class DataPoint
    {
        public double X { get; set; }
        public double Y { get; set; }

        public DataPoint() { }

        public DataPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        // Shown where a point is an analysis result, such as Min or Max: the value and its time.
        public override string ToString() => Y + " at " + System.TimeSpan.FromSeconds(X);
    }
}
