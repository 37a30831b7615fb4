namespace EvroRia.Adr.StopEngineStep
{
	using System.Xml;

	/// <summary>Binds the properties and logic of the Statement to its UI.</summary>
	internal class Base : StatementUI<StartEngineStep.PropertiesClass, StartEngineStep.LogicClass>
	{
		/// <summary>Initializes a new instance of the Base class.</summary>
		/// <param name="container">The Statement that contains this instance.</param>
		/// <param name="node">The node from the file that contains the serialization data.</param>
		public Base(StatementContainer container, XmlNode node)
			: base(container, node)
		{
		}
	}
}
