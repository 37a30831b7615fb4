/*
 * Runs a named panel dialog through the global ActionsMenuProxy and turns its reply into a step
 * result. ShowDialog passes the dialog name and argument from the properties, then enables Next
 * with Yes or No according to the reply, and returns the reply's text.
 */
using System;

using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;

namespace EvroRia.Adr.PanelDialogCondition
{
    internal sealed class LogicClass : StatementLogic<PropertiesClass>
    {
        public override void Initialize(
            PropertiesClass    properties,
            StatementContainer container)
        {
            base.Initialize(properties, container);
        }

        public string ShowDialog()
        {
            try
            {
                object[] result =
                    (object[]) ActionsMenuProxy.
                                   GlobalInstance.
                                   ShowDialog(
                                       Properties.DialogName, null,
                                       Properties.Argument,
                                       true);

                // The reply must be an object array with a bool first and a string second; any
                // other shape raises a cast or index exception that is not caught here.
                if  ((bool) result[0])
                {
                    OnEnableNext(StatementResult.Yes);
                }
                else
                {
                    OnEnableNext(StatementResult.No);
                }

                return((string) result[1]);
            }
            catch (ArgumentException e)
            {
                // Only ArgumentException is wrapped, and the proxy's exception is kept as the
                // inner exception.
                throw new InvalidAdfException(
                    "Panel dialog is not supported with this engine type",
                    e);
            }
        }
    }
}
