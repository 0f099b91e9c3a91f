/*
 * Two simulation kinds, Waves and TimeSimulation.
 */
namespace DorvaRel
{
    public enum SimulationType
    {
        Waves,
        TimeSimulation
    }
}
