/*
 * Creates CodeDom providers for C# or Visual Basic tied to a chosen compiler version, passed as
 * the "CompilerVersion" option to the provider's constructor. A MissingMemberException raised
 * while building the provider is wrapped in CompilerVersionNotFoundException, with the version
 * named in its message. An unknown language gives null.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.CSharp;
using Microsoft.VisualBasic;

namespace EvroRia.Extensions
{
    /// <summary>
    /// Exception raised when the requested compiler version cannot be used. The protected
    /// constructor lets it be deserialized.
    /// </summary>
    [Serializable]
    public class CompilerVersionNotFoundException : Exception
    {
        public CompilerVersionNotFoundException()
        {
        }

        public CompilerVersionNotFoundException(string message)
            : base(message)
        {
        }

        public CompilerVersionNotFoundException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected CompilerVersionNotFoundException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }

    public static class CodeProvider
    {
        /// <summary>
        /// Maps the enum to the version text the providers take, for example Version35 to "v3.5".
        /// Any other value throws an ArgumentException.
        /// </summary>
        private static string GetCompilerVersionString(CompilerVersion version)
        {
            switch (version)
            {
                case CompilerVersion.Version20:
                    return "v2.0";
                case CompilerVersion.Version35:
                    return "v3.5";
                case CompilerVersion.Version40:
                    return "v4.0";
                default:
                    throw new ArgumentException("Unknown enumeration value", "version");
            }
        }

        /// <summary>
        /// The same dictionary serves both languages because the option key is shared.
        /// </summary>
        private static CodeDomProvider InternalCreate(Language language, CompilerVersion version)
        {
            // CompilerVersion is the same in both C# and VB
            var compilerInfo = new Dictionary<string, string>{ { "CompilerVersion", GetCompilerVersionString(version) } };
            switch (language)
            {
                case Language.CSharp:
                    return new CSharpCodeProvider(compilerInfo);
                case Language.VisualBasic:
                    return new VBCodeProvider(compilerInfo);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Callers must check for null, which is returned for a language other than C# or Visual
        /// Basic.
        /// </summary>
        public static CodeDomProvider Create(Language language,
            CompilerVersion version)
        {
            CodeDomProvider provider = null;
            try
            {
                provider = InternalCreate(language, version);
            }
            catch (MissingMemberException ex)
            {
                string message = String.Format(CultureInfo.InvariantCulture,
                    "Compiler version {0} not found",
                    version.ToString());
                // The original exception is kept as the inner exception.
                throw new CompilerVersionNotFoundException(message, ex);
            }
            return provider;
        }
    }
}
