/*
 * Statement logic whose SetNext enables Next with a FixCode result, which StatementContainer maps
 * to a FixCode stage result that ends its stage loop.
 */
using EvroRia.Adr.FixCode;


namespace EvroRia.Adr.FixCode
{
    internal sealed class LogicClass : StatementLogic<PropertiesClass>
    {
        #region IStatementLogic Members

        public override void Initialize(PropertiesClass properties, StatementContainer container)
        {
            base.Initialize(properties, container);
        }

        public void SetNext()
        {
            OnEnableNext(StatementResult.FixCode);
        }
        #endregion
    }
}
