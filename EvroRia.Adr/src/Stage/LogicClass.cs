/*
 * Statement logic that enables Next with the Next result as soon as it is initialized, needing no
 * data or input of its own.
 */
using System; using SapiLayer1;
using EvroRia.Common;
using EvroRia.Adr.Stage;

namespace EvroRia.Adr
{
    namespace Stage
    {
        internal sealed class LogicClass : StatementLogic<PropertiesClass>
        {
            public override void Initialize(PropertiesClass properties, StatementContainer container)
            {
                base.Initialize(properties, container);
                OnEnableNext(StatementResult.Next);
            }
        }
    }
}
