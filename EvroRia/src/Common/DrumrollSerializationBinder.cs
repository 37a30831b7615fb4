/*
 * Resolves type names during deserialization. Before resolving, it rewrites any embedded strong
 * name that carries one of two specific public key tokens so that it names this assembly's own
 * version and public key token. BindToType runs both the assembly name and the type name through
 * UpdateStrongNames, because assembly-qualified generic arguments inside a type name carry their
 * own strong names. It then joins the two and hands the result to Type.GetType.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using EvroRia.Text.HexEncoding;

namespace EvroRia.Common
{
    public class DrumrollSerializationBinder : System.Runtime.Serialization.SerializationBinder
    {
        private static readonly Version assemblyVersion = typeof(DrumrollSerializationBinder).Assembly.GetName().Version;
        private static readonly string currentDrumrollVersion = string.Format(CultureInfo.InvariantCulture, " Version={0}.{1}.{2}.{3}", assemblyVersion.Major, assemblyVersion.Minor, assemblyVersion.Build, assemblyVersion.Revision);
        private static readonly byte[] assemblyPublicKeyToken = typeof(DrumrollSerializationBinder).Assembly.GetName().GetPublicKeyToken();
        /// <summary>
        /// EncodeHex yields uppercase digits without dashes, so the token is lowered to the
        /// lowercase form the regex below matches.
        /// </summary>
        private static readonly string currentDrumrollPublicKeyToken = string.Format(CultureInfo.InvariantCulture, " PublicKeyToken={0}", HexEncoder.EncodeHex(assemblyPublicKeyToken, false).ToLowerInvariant()); 

        public override Type BindToType(string assemblyName, string typeName)
        {
            assemblyName = DrumrollSerializationBinder.UpdateStrongNames(assemblyName);
            typeName = DrumrollSerializationBinder.UpdateStrongNames(typeName);

            if (!string.IsNullOrEmpty(assemblyName))
            {
                typeName = string.Format(CultureInfo.InvariantCulture, "{0}, {1}", typeName, assemblyName);
            }
            return Type.GetType(typeName);
        }

        private static Regex GALMEREXStrongNameMatch = new Regex(@"\b\w+,\s?Version=(\d{1,10}\.){3}\d{1,10},\s?Culture=(\w+),\s?PublicKeyToken=(392b26b760d48103|1d4aea3187b835fe)\b", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);

        private static string UpdateStrongNames(string strongNames)
        {
            if (!string.IsNullOrEmpty(strongNames))
            {
                List<string> replacedStrongNames = new List<string>();
                MatchCollection galmerexStrongNameMatches = GALMEREXStrongNameMatch.Matches(strongNames);
                foreach (Match match in galmerexStrongNameMatches)
                {
                    // Matches come from the unmodified string, so a strong name that occurs
                    // several times matches several times; the list lets each distinct value run
                    // one Replace pass, which rewrites all its occurrences while the evaluator
                    // leaves other matches unchanged.
                    if (!replacedStrongNames.Contains(match.Value))
                    {
                        string matchValue = match.Value;
                        strongNames = GALMEREXStrongNameMatch.Replace(strongNames, found => found.Value == matchValue ? DrumrollSerializationBinder.GetNewStrongName(found.Value) : found.Value);
                        replacedStrongNames.Add(match.Value);
                    }
                }
            }

            return strongNames;
        }

        private static string GetNewStrongName(string oldStrongName)
        {
            string[] components = oldStrongName.Split(',');
            return string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}", components[0], currentDrumrollVersion, components[2], currentDrumrollPublicKeyToken);
        }
    }
}
