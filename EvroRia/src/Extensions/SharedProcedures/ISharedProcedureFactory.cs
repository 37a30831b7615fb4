namespace EvroRia.Extensions.SharedProcedures
{
    /// <summary>
    /// Defines the public members expected for a Shared Procedure Factory.
    /// </summary>
    public interface ISharedProcedureFactory
    {
        /// <summary>
        /// Gets an array of Qualifiers supported by the SharedProcedure Factory.
        /// </summary>
        /// <returns>An array of Shared Procedure Qualifiers.</returns>
        string[] GetQualifiers();
        /// <summary>
        /// Creates a SharedProcedureBase object based on the supplied Qualifier.
        /// </summary>
        /// <param name="qualifier">The string value of the Qualifier that the user wants to execute.</param>
        /// <returns>A SharedProcedureBase object or an object that can be cast to a SharedProcedureBase object.</returns>
        SharedProcedureBase Create(string qualifier);
    }

    /// <summary>
    /// Defines additional public members for a Shared Procedure Factory that supports passing Inputs to a SharedProcedureBase object.
    /// </summary>
    public interface ISharedProcedureFactoryWithInputs : ISharedProcedureFactory
    {
        /// <summary>
        /// Overload that also takes input arguments. The inherited Create(string) must still be
        /// implemented.
        /// </summary>
        SharedProcedureBase Create(string qualifier, SharedProcedureInputCollection inputArguments);
        /// <summary>
        /// Returns input definitions for one qualifier, as the same collection type that the
        /// two-argument Create accepts, so a caller can learn what inputs a qualifier expects
        /// before creating the procedure.
        /// </summary>
        SharedProcedureInputCollection GetInputDefinitions(string qualifier);
    }
}
