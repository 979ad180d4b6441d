namespace EVADE.Messaging
{
    /// <summary>
    /// Volume of the videos relative to the system volume, 0.0 to 1.0.
    /// </summary>
    public class AudioInfo
    {
        public double Volume { get; set; }
    }
}
