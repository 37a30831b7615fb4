using EvroRia.Reflection;
using EvroRia.Windows.Forms.Diagnostics.Panels.Troubleshooting;

// The troubleshooting view as a place of the container application.
[assembly: Panel(PanelIdentifier.Troubleshooting, 0, typeof(TroubleshootingView),
    typeof(EvroRia.Windows.Forms.Diagnostics.Panels.Troubleshooting.Properties.Resources), "PanelTitle", "PanelDescription", "PanelImage",
    MenuProxy = typeof(TroubleshootingMenuProxy))]
