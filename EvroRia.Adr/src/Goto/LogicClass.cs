/*
 * Goto statement logic that enables moving on with the Goto result as soon as it is initialized.
 */
namespace EvroRia.Adr.Goto
{
    sealed class LogicClass : StatementLogic<PropertiesClass>
    {
        public override void Initialize(PropertiesClass properties, StatementContainer container)
        {
            base.Initialize(properties, container);
            OnEnableNext(StatementResult.Goto);
        }
    }
}
