namespace EVADE.Plugins
{
    /// <summary>
    /// Generic is the first member, so it is the default value.
    /// </summary>
    public enum DataType
    {
        Generic,
        Concentration,
        Light,
        Noise,
    }
}
