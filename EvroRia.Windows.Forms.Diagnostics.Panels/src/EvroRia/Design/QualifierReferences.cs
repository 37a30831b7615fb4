/*
 * Finds references to diagnostic qualifiers, either in source text or in a CodeDOM compile unit,
 * and works out each name's qualifier type and ECU by opening offline SAPI connections. For text,
 * a singleton holds three regexes. Quoted ECU names in the text narrow which ECUs are searched.
 * Prefixed names feed the widget pass, and the varcode pattern feeds the Parameter pass. Each
 * distinct match is then tested per ECU and diagnosis variant through MatchQualifier. For compile
 * units, GetCreateExpressions walks method statements for object creations, which become Qualifier
 * or ServiceCall values and, when their type is None, are typed the same way.
 */
using System;
using System.Collections.Generic;
using System.CodeDom;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Linq;
using EvroRia.Common;
using SapiLayer1;

namespace EvroRia.Design
{
    public sealed class QualifierReferences
    {
        /// <summary>
        /// Read-only wrapper, so callers of QualifierPrefixes cannot cast back to List and change
        /// the prefixes the regex is built from.
        /// </summary>
        private static readonly IEnumerable<string> qualifierPrefixes = new List<string>
        {
            "DT", "RT", "FN", "DJ", "DNU", "DL"
        }.AsReadOnly();
        
        /// <summary>
        /// Holds the singleton, which is built no later than the first use of Instance and then
        /// reused. The constructor reads the ECU list from SapiManager.GlobalInstance, so SAPI must
        /// be ready before the first text search, and the cached regex does not see ECUs added
        /// afterwards.
        /// </summary>
        private static class Instantiator
        {
            public static QualifierReferences Instance { get { return instance; } }
            
            private static readonly QualifierReferences instance = new QualifierReferences();
        }
        
        /// <summary>
        /// regexEcuNames and regexQualifiers are built in the constructor; only the varcode pattern
        /// is set here. It takes the word in the quoted slot that follows an ECU word after
        /// QualifierTypes.Parameter: in QualifierTypes.Parameter, "ECU1", "Speed" the lookbehind
        /// consumes everything up to the opening quote of Speed, so the match value is Speed.
        /// </summary>
        private Regex regexEcuNames,
                      regexQualifiers,
                      regexVarcodeQualifiers = new Regex(@"(?<=QualifierTypes\.Parameter[, ""]+[\w]+[, ""]+"")[\w]+",
                                                                  RegexOptions.Multiline | RegexOptions.Compiled);

        private QualifierReferences()
        {
            var ecuNames = from ecu in SapiManager.GlobalInstance.Sapi.Ecus
                           select ecu.Name;
                           
            // Builds one alternation with one lookaround per ECU, so a name matches only when it
            // stands between double quotes, and the quotes stay out of the match value.
            var sb = new StringBuilder();
            foreach (string ecuName in ecuNames)
            {
                sb.AppendFormat(@"(?<=""){0}(?="")", ecuName);
                sb.Append("|");
            }
            // Drops the separator after the last alternative; this needs the ECU list to be
            // non-empty.
            sb.Remove(sb.Length - 1, 1); //Remove last "|"
            
            regexEcuNames = new Regex(sb.ToString(),
                                      RegexOptions.Multiline | RegexOptions.Compiled);
                                      
            
            regexQualifiers = CompileQualifierPrefixes(QualifierPrefixes);
        }
        
        public static IEnumerable<string> QualifierPrefixes { get { return qualifierPrefixes; } }
        
        /// <summary>
        /// For prefix DT the alternative is (?&lt;=[;"])DT_\w*(?=[;"\(]). In "DT_Speed" or
        /// ;DT_Speed( the value DT_Speed matches, but DT_Speed preceded by a space or a letter, or
        /// followed by a space, does not match.
        /// </summary>
        private static Regex CompileQualifierPrefixes(IEnumerable<string> prefixes)
        {
            var sb = new StringBuilder();
            foreach (string prefix in prefixes)
            {
                sb.AppendFormat(@"(?<=[;""]){0}_\w*(?=[;""\(])", prefix);
                sb.Append("|");
            }
            sb.Remove(sb.Length - 1, 1); //Remove last "|"
            return new Regex(sb.ToString(), RegexOptions.Multiline | RegexOptions.Compiled);
        }

        /// <summary>
        /// Treats two matches as equal when their text is equal, whatever their index. Distinct
        /// therefore keeps only the first occurrence of each name, and later positions of the same
        /// name get no reference.
        /// </summary>
        sealed class MatchComparer : IEqualityComparer<Match>
        {
            private MatchComparer() {}
            
            public static MatchComparer Instance { get { return Instantiator.Instance; } }
            
            private static class Instantiator
            {
                public static MatchComparer Instance { get { return instance; } }
            
                private static readonly MatchComparer instance = new MatchComparer();
            }
            
            public bool Equals(Match x, Match y)
            {
                return x.Value == y.Value;
            }

            public int GetHashCode(Match obj)
            {
                return obj.Value.GetHashCode();
            }
        }
        
        /// <summary>
        /// The checks run in a fixed order, and the first hit wins. A name that is both an
        /// instrument and a service comes back as Instrument. Returns None when no allowed type knows
        /// the name.
        /// </summary>
        internal static EvroRia.Common.QualifierTypes MatchQualifier(
            Channel channel, string name, EvroRia.Common.QualifierTypes possibleTypes)
        {
            if ((possibleTypes & EvroRia.Common.QualifierTypes.Instrument) != 0
                && channel.Instruments[name] != null)
            {
                return EvroRia.Common.QualifierTypes.Instrument;
            }
            if ((possibleTypes & EvroRia.Common.QualifierTypes.EcuInformation) != 0)
            {
                // For EcuInformation, GetItemContaining is tried as well as the exact key, which
                // no other type gets.
                if (channel.EcuInfos[name] != null || channel.EcuInfos.GetItemContaining(name) != null)
                    return EvroRia.Common.QualifierTypes.EcuInformation;
            }
            if ((possibleTypes & EvroRia.Common.QualifierTypes.ServiceRoutine) != 0
                     && channel.Services[name] != null)
            {
                return EvroRia.Common.QualifierTypes.ServiceRoutine;
            }
            if ((possibleTypes & EvroRia.Common.QualifierTypes.Parameter) != 0
                     && channel.Parameters[name] != null)
            {
                return EvroRia.Common.QualifierTypes.Parameter;
            }
            if ((possibleTypes & EvroRia.Common.QualifierTypes.FaultCode) != 0
                     && channel.FaultCodes[name] != null)
            {
                return EvroRia.Common.QualifierTypes.FaultCode;
            }
            
            return QualifierTypes.None;
        }
        
        /// <summary>
        /// Lazy iterator: channels are opened only while the caller enumerates, and each
        /// enumeration repeats the lookups. For each distinct match it walks every ECU and that
        /// ECU's variants, and yields a reference at the match's index for the first variant whose
        /// channel knows the name.
        /// </summary>
        private static IEnumerable<QualifierReference> GetQualifierReferencesOfType
            (QualifierTypes possibleTypes, IEnumerable<string> ecuNames, bool searchAllVariants,
             MatchCollection matches)
        {
            IEnumerable<Match> successfulMatches = from Match x in matches
                                                   where x.Success
                                                   select x;
                                                         
            successfulMatches = successfulMatches.Distinct(MatchComparer.Instance);
                                                
            foreach (Match match in successfulMatches)
            {
                bool foundAtLeastOne = false;
                
                foreach (string ecuName in ecuNames)
                {
                    IEnumerable<DiagnosisVariant> variants;
                    
                    // By default only the ECU's current diagnosis variants are tried;
                    // searchAllVariants widens this to every valid variant, which opens more
                    // offline channels.
                    if (!searchAllVariants)
                    {
                        var vars = SapiManager.GetCurrentDiagnosisVariants(ecuName);
                        variants = from vp in vars
                                   select vp.Value;
                    }
                    else
                    {
                        variants = SapiManager.GlobalInstance.Sapi.Ecus[ecuName].GetValidDiagnosisVariants();
                    }
                    
                    foreach (DiagnosisVariant variant in variants)
                    {
                        // A null channel only skips that variant; it does not mark the name as
                        // unknown.
                        Channel channel = SapiManager.GlobalInstance.OpenOfflineConnection(variant);
                        
                        if (channel != null)
                        {
                            // Each match is tested against this pass's flags only, so the prefix
                            // pass can type a name as Instrument, EcuInformation or ServiceRoutine
                            // but never as Parameter.
                            QualifierTypes qualifierType = MatchQualifier(channel, match.Value, possibleTypes);
                            if (qualifierType != QualifierTypes.None)
                            {
                                foundAtLeastOne = true;
                                
                                var qualifier = new Qualifier(qualifierType, ecuName, match.Value);
                                yield return new QualifierReference(qualifier, match.Index);
                                
                                // This leaves only the variant loop. The ECU loop goes on, so the
                                // same match can yield one more reference for each further ECU
                                // that knows it.
                                break; //This match is accounted for, go to the next match
                            }
                        }
                    } //foreach variant
                } //foreach ecu
                
                //If this name matched but not with any of the rest of the modules, return an unknown
                //qualifier type. We do this just in case there's one that's not accounted for after
                //decompiling. Parsing project outputs is an imperfect science. 
                
                if (!foundAtLeastOne)
                {
                    // The fallback carries all of possibleTypes, which may be several flags, and
                    // an empty ECU, so the reference names no single type or ECU.
                    yield return new QualifierReference(new Qualifier(possibleTypes, String.Empty, match.Value),
                                                        match.Index);
                }
            } //foreach match
        }
        
        public static IEnumerable<QualifierReference> GetQualifierReferences(string text, QualifierTypes types)
        {
            return GetQualifierReferences(text, types, false);
        }
        
        /// <summary>
        /// Only Instrument, ServiceRoutine and EcuInformation (by prefix) and Parameter (by the varcode pattern) are
        /// searched. Other bits in types are ignored. With Instrument|Parameter the prefix pass gets
        /// Instrument only, and the varcode pass gets Parameter.
        /// </summary>
        public static IEnumerable<QualifierReference> GetQualifierReferences(string text, QualifierTypes types,
                                                                             bool searchAllVariants)
        {
            // The list is materialised, so Any and the later per-match loops see one fixed set of
            // quoted ECU names.
            var ecuNameMatches = from Match match in Instantiator.Instance.regexEcuNames.Matches(text)
                                 select match.Value;
                                               
            IEnumerable<string> ecuNames = new List<string>(ecuNameMatches.Distinct())
                           .AsReadOnly();
                           
            //If no ecu names were found, search them all.
            if (!ecuNames.Any())
            {
                ecuNames = from ecu in SapiManager.GlobalInstance.Sapi.Ecus
                           select ecu.Name;
            }
            
            // The empty defaults let Union run when a pass is not requested; if neither flag group
            // is set, the result is empty.
            IEnumerable<QualifierReference> widgets = new List<QualifierReference>();
            IEnumerable<QualifierReference> varcodes = new List<QualifierReference>();
            
            if ((types & (QualifierTypes.Instrument | QualifierTypes.ServiceRoutine | QualifierTypes.EcuInformation)) != 0)
            {
                widgets = GetQualifierReferencesOfType(types & (QualifierTypes.Instrument |
                                                                QualifierTypes.ServiceRoutine |
                                                                QualifierTypes.EcuInformation),
                                                       ecuNames, searchAllVariants,
                                                       Instantiator.Instance.regexQualifiers.Matches(text));
            }
            
            if ((types & QualifierTypes.Parameter) != 0)
            {
                varcodes = GetQualifierReferencesOfType(QualifierTypes.Parameter, ecuNames,
                                                        searchAllVariants,
                                                        Instantiator.Instance.regexVarcodeQualifiers.Matches(text));
            }
            
            // Union is deferred, so no name is looked up in SAPI until the result is enumerated.
            // It also drops references that QualifierReference's default equality treats as the
            // same.
            return widgets.Union(varcodes);
        }
        
        /// <summary>
        /// Only creations whose type name is exactly EvroRia.Common.Qualifier or
        /// EvroRia.Common.ServiceCall are added. Any other creation leaves qual as Qualifier.Empty
        /// and is dropped.
        /// </summary>
        private static void TryResolveQualifierType(CodeObjectCreateExpression source,
                                                    List<Qualifier> result)
        {
            var qual = Qualifier.Empty;

            switch (source.CreateType.BaseType)
            {
                case "EvroRia.Common.Qualifier":
                    qual = Qualifier.FromCreateExpression(source);
                    break;
                case "EvroRia.Common.ServiceCall":
                    var serviceCall = ServiceCall.FromCreateExpression(source);
                    // A ServiceCall is recorded as a ServiceRoutine qualifier of its ECU.
                    qual = new Qualifier(QualifierTypes.ServiceRoutine, serviceCall.Ecu, serviceCall.Qualifier);
                    break;
            }

            if (qual != Qualifier.Empty)
            {
                // A qualifier written without a type is typed from the current variants of its
                // ECU. With an empty ECU or the "virtual" ECU it stays None, and FaultCode is not
                // among the types tried.
                if (qual.Type == QualifierTypes.None && !String.IsNullOrEmpty(qual.Ecu) && qual.Ecu != "virtual")
                {
                    var variants = SapiManager.GetCurrentDiagnosisVariants(qual.Ecu);
                    
                    foreach (var vp in variants)
                    {
                        var ddDvVariant = vp.Value;
                        var channel = SapiManager.GlobalInstance.OpenOfflineConnection(ddDvVariant);
                        
                        if (channel != null)
                        {
                            QualifierTypes type = MatchQualifier(channel, qual.Name,
                                                                 QualifierTypes.Instrument | QualifierTypes.ServiceRoutine |
                                                                 QualifierTypes.Parameter | QualifierTypes.EcuInformation);
                            // The loop does not stop on a hit, so when several variants know the
                            // name, the last one that resolves sets the type.
                            if (type != QualifierTypes.None)
                            {
                                qual = new Qualifier(type, qual.Ecu, qual.Name);
                            }
                        }
                    }
                }
                
                // Added even when still untyped, so GetQualifiers can return qualifiers of type
                // None.
                result.Add(qual);
            }
        }

        /// <summary>
        /// Unlike GetServiceCalls, this resolves every creation eagerly into a list, so channels
        /// for untyped qualifiers are opened during the call.
        /// </summary>
        public static IEnumerable<Qualifier> GetQualifiers(CodeCompileUnit unit)
        {
            var result = new List<Qualifier>();
            
            foreach (CodeObjectCreateExpression createExpr in GetCreateExpressions(unit))
            {
                TryResolveQualifierType(createExpr, result);
            }
            
            return result;
        }

        /// <summary>
        /// Yields raw ServiceCall values without the ECU-based typing that GetQualifiers applies.
        /// It is lazy, so the unit is walked only on enumeration.
        /// </summary>
        public static IEnumerable<ServiceCall> GetServiceCalls(CodeCompileUnit unit)
        {
            foreach (CodeObjectCreateExpression createExpr in GetCreateExpressions(unit))
            {
                if (createExpr.CreateType.BaseType == "EvroRia.Common.ServiceCall")
                {
                    yield return ServiceCall.FromCreateExpression(createExpr);
                }
            }
        }
        
        /// <summary>
        /// Reads only the top-level statements of method members. Statements nested inside blocks,
        /// field initialisers, properties and nested types are not visited.
        /// </summary>
        private static IEnumerable<CodeObjectCreateExpression> GetCreateExpressions(CodeCompileUnit unit)
        {
            foreach (CodeNamespace nameSpace in unit.Namespaces)
            {
                foreach (CodeTypeDeclaration type in nameSpace.Types)
                {
                    foreach (CodeTypeMember typeMember in type.Members)
                    {
                        CodeMemberMethod method = typeMember as CodeMemberMethod;
                        
                        if (method != null)
                        {
                            foreach (CodeStatement codeStatement in method.Statements)
                            {
                                CodeAssignStatement assignStatement = codeStatement as CodeAssignStatement;                    
                                
                                if (assignStatement != null)
                                {
                                    var createExpr = assignStatement.Right as CodeObjectCreateExpression;
                                    
                                    if (createExpr != null)
                                    {
                                        yield return createExpr;
                                    }
                                }
                                else
                                {
                                    // For a method call, only its first argument is examined, and
                                    // only when it is an object creation with at least two
                                    // arguments; creations with fewer arguments are skipped.
                                    var expressionStatement = codeStatement as CodeExpressionStatement;
                                    
                                    if (expressionStatement != null)
                                    {
                                        var refCallExpression = expressionStatement.Expression
                                                                    as CodeMethodInvokeExpression;
                                                           
                                        if (refCallExpression != null)
                                        {
                                            if (refCallExpression.Parameters.Count > 0)
                                            {
                                                var createExpr = refCallExpression.Parameters[0]
                                                                 as CodeObjectCreateExpression;
                                            
                                                if (createExpr != null)
                                                {
                                                    if (createExpr.Parameters.Count > 1)
                                                    {
                                                        var initializerExpr = createExpr.Parameters[1]
                                                                              as CodeArrayCreateExpression;
                                                                              
                                                        // When the second argument is an array, as in M(new
                                                        // T(a, new U[] { new U(...), new U(...) })), each
                                                        // element is yielded and T itself is not. Each
                                                        // element must be an object creation, since the
                                                        // foreach casts it.
                                                        if (initializerExpr != null)
                                                        {
                                                            foreach (CodeObjectCreateExpression initializer
                                                                     in initializerExpr.Initializers)
                                                            {
                                                                yield return initializer;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // With any other second argument, the creation in
                                                            // the first argument is yielded itself.
                                                            yield return createExpr;
                                                        }
                                                    }                                                    
                                                }
                                            }
                                        }
                                    }
                                }
                            } //foreach codeStatement
                        } //if method != null
                    } //foreach member
                } //foreach type
            } //foreach namespace
        }
    }
}
