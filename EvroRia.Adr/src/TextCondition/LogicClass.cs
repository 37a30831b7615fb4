/*
 * Text condition statement logic that performs only the base initialization and adds no behavior
 * of its own.
 */
namespace EvroRia.Adr.TextCondition
{
    sealed class LogicClass : StatementLogic<PropertiesClass>
    {
        public override void Initialize(PropertiesClass properties, StatementContainer container)
        {
            base.Initialize(properties, container);
        }
    }
}
