/*
 * Ends the statement flow by enabling the next step with a Finish result as soon as the statement
 * is initialized.
 */
namespace EvroRia.Adr.Finished
{
    internal sealed class LogicClass : StatementLogic<PropertiesClass>
    {
        public override void Initialize(PropertiesClass properties, StatementContainer container)
        {
            base.Initialize(properties, container);

            OnEnableNext(StatementResult.Finish);
        }
    }
}
