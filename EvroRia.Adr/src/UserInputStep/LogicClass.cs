namespace EvroRia.Adr.UserInputStep
{
    /// <summary>
    /// This is the statement logic class for the
    /// <see cref="EvroRia.Adr.ADRServices">ADR</see>
    /// UserInputStep statement.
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
            // The UserInputStep statement has no setup of its own; NEXT stays disabled until
            // SetNext is called.
            base.Initialize(properties, container);
        }

        /// <summary>
        /// Enables the NEXT button.
        /// </summary>
        public void SetNext()
        {
            // This is the only place this logic enables NEXT, and it reports a plain Next result.
            OnEnableNext(StatementResult.Next);
        }
    }
}
