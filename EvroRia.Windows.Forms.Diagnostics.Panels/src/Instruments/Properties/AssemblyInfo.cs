using EvroRia.Reflection;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;

// The instruments, service routines and input/output control views as places of the container application.
[assembly: Panel(PanelIdentifier.Instruments, 0, typeof(InstrumentsView),
    typeof(EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties.Resources), "PanelTitle_Instruments", "PanelDescription_Instruments", "PanelImage_Instruments",
    MenuProxy = typeof(ActionsMenuProxy))]
[assembly: Panel(PanelIdentifier.ServiceRoutines, 0, typeof(ServiceRoutinesView),
    typeof(EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties.Resources), "PanelTitle_ServiceRoutines", "PanelDescription_ServiceRoutines", "PanelImage_ServiceRoutines",
    MenuProxy = typeof(ActionsMenuProxy))]
[assembly: Panel(PanelIdentifier.InputOutputControl, 0, typeof(InputOutputControlView),
    typeof(EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties.Resources), "PanelTitle_InputOutputControl", "PanelDescription_InputOutputControl", "PanelImage_InputOutputControl",
    MenuProxy = typeof(ActionsMenuProxy))]
