namespace EvroRia.Adr.Description
{
    /// <summary>
    /// This is the statement logic class for the
    /// <see cref="EvroRia.Adr.ADRServices">ADR</see>
    /// Description statement.
    /// </summary>
    internal sealed class LogicClass : StatementLogic<PropertiesClass>
    {
        /// <summary>
        /// Called at the beginning of a statement to load properties and perform
        /// any task that should be taken at the beginning of the screen.
        /// </summary>
        /// <param name="properties">The properties associated with the statement.
        /// In this case PropertiesClass.</param>
        /// <param name="container">The object in which the UserControlStatement is contained.</param>
        public override void Initialize(PropertiesClass properties, StatementContainer container)
        {
            // The Description statement adds no setup of its own; everything comes from the base
            // StatementLogic initialization.
            base.Initialize(properties, container);
        }

        /// <summary>
        /// LogicClass constructor to initialize class.
        /// </summary>
        public LogicClass()
        {
        }
    }
}
