namespace EvroRia.Adr.TextStep
{
    /// <summary>
    /// Logic for <see cref="StatementUIControl"/> <see cref="TextStep"/>.
    /// </summary>
    internal sealed class LogicClass : StatementLogic<PropertiesClass>
    {
        /// <summary>
        /// Initializes the <see cref="StatementUIControl"/> <see cref="TextStep"/> logic.
        /// </summary>
        /// <param name="properties">The properties to use while running the logic with.</param>
        /// <param name="container">The container used for executive related code.</param>
        public override void Initialize(PropertiesClass properties, StatementContainer container)
        {
            // Next is enabled at once with result Next, so a text step never waits. The event
            // fires during FirstDisplay, before Display.
            base.Initialize(properties, container);
            this.OnEnableNext(StatementResult.Next);
        }
    }
}
