using System.Windows.Forms;
using System.Xml.XPath;
using EvroRia.Common;
using EvroRia.Diagnostic;
using EvroRia.Common.Third_Party_Library_Miscellaneous.IXMLFM;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;
using DataBindingHelper = EvroRia.Common.DataBindingHelper;


namespace EvroRia.Adr.CycleInputStep
{
    /// <summary>
    /// Steps of the cycle input check, taken in declaration order: first value, second value, first
    /// value again, then Done.
    /// </summary>
    enum CurrentState
    {
        WaitForFirstValue,
        WaitForSecondValue,
        WaitForFirstValueAgain,
        Done
    }
}
