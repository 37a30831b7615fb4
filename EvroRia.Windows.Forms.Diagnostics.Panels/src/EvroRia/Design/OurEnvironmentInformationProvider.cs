/*
 * Answers whether a type named by its full name has a public field with a given name. It looks the
 * type up through the runtime first and then through the global type resolution provider. If both
 * fail, it turns dots into nested-type plus signs, working from the right, until a lookup succeeds
 * or no dot is left.
 */
using System;
using System.Reflection;
using System.Security.Permissions;
using EvroRia.Common;

namespace EvroRia.Design
{
    sealed class OurEnvironmentInformationProvider : ICSharpCode.NRefactory.IEnvironmentInformationProvider
    {
        public bool HasField(string fullTypeName, int typeParameterCount, string fieldName)
        {
            Type type = null;

            while (type == null)
            {

                type = Type.GetType(fullTypeName);

                if (type == null)
                {
                    type = TypeResolutionProvider.GlobalInstance.GetType(fullTypeName, true);
                }

                if (type == null)
                {
                    // Opinionated: we retry with nested type names in an attempt to find enums declared inside classes
                    int otherIndex = fullTypeName.LastIndexOf('.');
                    if (otherIndex > -1)
                    {
                        // For example A.B.C becomes A.B+C and then A+B+C; after that no dot
                        // remains, so the loop breaks with type still null and the method returns
                        // false.
                        fullTypeName = fullTypeName.Substring(0, otherIndex) + '+' + fullTypeName.Substring(otherIndex + 1);
                    }
                    else
                    {
                        break;
                    }
                }
            }

            if (type != null && type.GetField(fieldName) != null)
            {
                return true;
            }

            return false;
        }
    }
}
