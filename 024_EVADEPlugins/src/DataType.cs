/*
 * Lists the measurement kinds that an importer declares through IDataImporter.DataTypes. Members
 * use default numbering, so Generic is zero and each later member is one higher.
 */
namespace EVADE.Plugins
{
    public enum DataType
    {
        Generic,
        Concentration,
        Light,
        Noise,
        Longitudinal,
        Plot,
        Rho,
        Pressure,
        Thrust,
        Temperature,
        Voltage,
        Dissolved_Oxygen,
        RelativeHumidity,
        O2,
        Raw,
        Illuminance,
        Float,
        LogZeroMax,
    }
}
