/*
 * Immutable pair of one sample's time and pressure, as built by the history record parser.
 */
namespace DordeRo.ToolInterface
{
    public readonly struct CycleDataPoint
    {
        public CycleDataPoint(float time, float pressure)
        {
            Time = time;
            Pressure = pressure;
        }

        public float Time { get; }
        public float Pressure { get; }
    }
}
