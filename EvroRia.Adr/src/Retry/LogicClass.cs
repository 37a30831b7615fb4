/*
 * Retry statement logic. Initialize only defers to the base class and adds no behaviour of its
 * own.
 */
namespace EvroRia.Adr.Retry
{
    internal sealed class LogicClass : StatementLogic<PropertiesClass>
    {
        public override void Initialize(PropertiesClass properties, StatementContainer container)
        {
            base.Initialize(properties, container);
        }
    }
}
