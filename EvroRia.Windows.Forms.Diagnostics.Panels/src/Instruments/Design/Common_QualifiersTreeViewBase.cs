using System.ComponentModel;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.Windows.Forms;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Design
{
    /// <summary>
    /// This is the base class for <see cref="QualifiersTreeView"/>.
    /// </summary>
    /// <sourcefile name="DiagnosticPanels/Instruments/Design/BaseClasses/Common_QualifiersTreeViewBase.cs"/>
    public class QualifiersTreeViewBase : SelectionTreeView<Qualifier>
    {
        /// <summary>
        /// Internal constructors stop code outside this assembly from creating or deriving from
        /// this base.
        /// </summary>
        internal QualifiersTreeViewBase() { }
        internal QualifiersTreeViewBase(IContainer container) : base(container) { }
    }
}
