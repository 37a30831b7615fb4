namespace EvroRia.Adr.Verify
{
	using System.Windows.Forms;

	using EvroRia.Adr.Goto;

	/// <summary>The Logic class is responsible for the non-display function of the Statement.</summary>
	/// <remarks>
	/// The UI class inherits from Statement and is required to:
	/// <para>Provide a constructor with matching parameters.</para>
	/// </remarks>
	internal sealed class LogicClass : StatementLogic<Goto.PropertiesClass>
	{
        /// <summary>Perform one-time configuration of the logic. <seealso cref = "StatementLogic.Initialize">StatementLogic.Initialize</seealso></summary>
        /// <param name="properties">The properties needed by the verify statement.</param>
        /// <param name="container">The Statement that contains this instance.</param>
		public override void Initialize(Goto.PropertiesClass properties, StatementContainer container)
		{
			base.Initialize(properties, container);

			// Next is enabled at once with GotoVerify. The statement needs no input and always
			// moves on to verification.
			OnEnableNext(StatementResult.GotoVerify);
		}
	}
}
