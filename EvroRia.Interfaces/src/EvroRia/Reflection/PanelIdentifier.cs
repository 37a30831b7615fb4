/*
 * Names the fixed panels that IContainerApplication.SelectPlace can load, together with a location
 * string.
 */
namespace EvroRia.Reflection
{
    public enum PanelIdentifier
    {
        Identification,
        Faults,
        Troubleshooting,
        Instruments,
        ServiceRoutines,
        InputOutputControl,
        Parameters,
        ProgramDevice,
        Flash,
        ApplicationStatus
    }
}
