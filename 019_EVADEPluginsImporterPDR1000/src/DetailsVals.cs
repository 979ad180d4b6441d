/*
 * Holds values pulled from a PDR-1000 log header: model, point count, start date, log period,
 * display maximum and units.
 */
namespace EVADE.Plugins.Importer.PDR1000
{
    public struct DetailsVals
    {
        public int LogInterval { get; set; }
        public decimal MaxYValue { get; set; }
        public string Model { get; set; }
        public int PointCount { get; set; }
        public string StartDate { get; set; }
        public string Units { get; set; }
    }
}
