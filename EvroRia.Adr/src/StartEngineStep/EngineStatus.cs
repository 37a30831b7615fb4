/*
 * Start and stop values used by the start-engine step.
 */
using EvroRia.Common;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;
using System.Windows.Forms;
using System.Xml.XPath;

namespace EvroRia.Adr.StartEngineStep
{
    enum EngineStatus
    {
        Start,
        Stop
    }
}
