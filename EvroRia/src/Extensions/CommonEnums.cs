using System.Diagnostics.CodeAnalysis;

namespace EvroRia.Extensions
{
    /// <summary>
    /// Used to specify the language compiler to use.
    /// </summary>
    public enum Language
    {
        CSharp,
        VisualBasic
    }

    /// <summary>
    /// Used to specify the framework version of the compiler to use.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1027:MarkEnumsWithFlags", Justification = "Not a misuse of FlagsAttribute.")]
    public enum CompilerVersion
    {
        Version20,
        Version35,
        Version40,
        /// <summary>
        /// Alias, not a new value: Latest equals Version40 (2). ToString on that value may return
        /// either name.
        /// </summary>
        Latest = Version40
    }
}
