/*
 * Marks progress through waiting for a first value, then a second, then the first again, until
 * done.
 */
using System.Windows.Forms;
using System.Xml.XPath;
using EvroRia.Common;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;


namespace EvroRia.Adr.CycleInputStep
{
    enum CurrentState
    {
        WaitForFirstValue,
        WaitForSecondValue,
        WaitForFirstValueAgain,
        Done
    }
}
