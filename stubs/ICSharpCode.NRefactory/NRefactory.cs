// Stand-in for ICSharpCode.NRefactory, the outside C# parser with which PanelFile turns a panel's designer code
// into CodeDom: ParserFactory, IParser, SupportedLanguage, Ast.CompilationUnit, Visitors.CodeDomVisitor and
// IEnvironmentInformationProvider, the members that PanelFile and OurEnvironmentInformationProvider call.
// The parsing is Microsoft.CodeAnalysis.CSharp's; CodeDomVisitor turns the namespaces, types, fields, methods,
// statements and expressions of designer code into CodeDom, and keeps what CodeDom doesn't model as snippets
// of the source text. A dotted name is a static field of a type where the environment provider says so.
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace ICSharpCode.NRefactory
{
    /// <summary>
    /// Only CSharp exists here. The library also has VBNet.
    /// </summary>
    public enum SupportedLanguage
    {
        CSharp
    }

    public interface IEnvironmentInformationProvider
    {
        bool HasField(string fullTypeName, int typeParameterCount, string fieldName);
    }

    public interface IParser : IDisposable
    {
        Ast.CompilationUnit CompilationUnit { get; }

        void Parse();
    }

    public static class ParserFactory
    {
        /// <summary>
        /// The language argument is ignored and every parser reads C#. The library gives a VB.NET
        /// parser for VBNet.
        /// </summary>
        public static IParser CreateParser(SupportedLanguage language, TextReader textReader)
        {
            return new CSharpParser(textReader);
        }

        private sealed class CSharpParser : IParser
        {
            private TextReader reader;

            public CSharpParser(TextReader reader)
            {
                this.reader = reader;
            }

            public Ast.CompilationUnit CompilationUnit { get; private set; }

            public void Parse()
            {
                var tree = CSharpSyntaxTree.ParseText(reader.ReadToEnd());
                CompilationUnit = new Ast.CompilationUnit((CompilationUnitSyntax)tree.GetRoot());
            }

            public void Dispose()
            {
                reader.Dispose();
            }
        }
    }
}

namespace ICSharpCode.NRefactory.Ast
{
    public class CompilationUnit
    {
        internal CompilationUnit(CompilationUnitSyntax syntax)
        {
            Syntax = syntax;
        }

        internal CompilationUnitSyntax Syntax { get; private set; }
    }
}

namespace ICSharpCode.NRefactory.Visitors
{
    public class CodeDomVisitor
    {
        public CodeCompileUnit codeCompileUnit = new CodeCompileUnit();

        private readonly HashSet<string> locals = new HashSet<string>();
        private readonly HashSet<string> parameters = new HashSet<string>();
        private readonly Stack<HashSet<string>> typeFields = new Stack<HashSet<string>>();

        public IEnvironmentInformationProvider EnvironmentInformationProvider { get; set; }

        /// <summary>
        /// Adds the global namespace (top-level usings and types) and each declared namespace to codeCompileUnit;
        /// returns the global one.
        /// </summary>
        public object VisitCompilationUnit(Ast.CompilationUnit compilationUnit, object data)
        {
            var global = new CodeNamespace();
            codeCompileUnit.Namespaces.Add(global);
            AddMembers(global, compilationUnit.Syntax.Usings, compilationUnit.Syntax.Members, null);
            return global;
        }

        private void AddMembers(CodeNamespace ns, SyntaxList<UsingDirectiveSyntax> usings, SyntaxList<MemberDeclarationSyntax> members, string prefix)
        {
            foreach (var u in usings)
            {
                ns.Imports.Add(new CodeNamespaceImport(u.Name.ToString()));
            }

            foreach (var member in members)
            {
                var nsSyntax = member as NamespaceDeclarationSyntax;
                if (nsSyntax != null)
                {
                    string name = prefix == null ? nsSyntax.Name.ToString() : prefix + "." + nsSyntax.Name;
                    var inner = new CodeNamespace(name);
                    codeCompileUnit.Namespaces.Add(inner);
                    AddMembers(inner, nsSyntax.Usings, nsSyntax.Members, name);
                }
                else if (member is BaseTypeDeclarationSyntax)
                {
                    ns.Types.Add(ConvertType((BaseTypeDeclarationSyntax)member));
                }
            }
        }

        private CodeTypeDeclaration ConvertType(BaseTypeDeclarationSyntax syntax)
        {
            var type = new CodeTypeDeclaration(syntax.Identifier.Text);
            var modifiers = syntax.Modifiers.Select(m => m.Text).ToList();
            type.IsPartial = modifiers.Contains("partial");
            type.IsStruct = syntax is StructDeclarationSyntax;
            type.IsInterface = syntax is InterfaceDeclarationSyntax;
            type.IsEnum = syntax is EnumDeclarationSyntax;
            // A partial part without an access modifier takes its other part's; CodeDom can't leave it out, and the
            // user part of a panel is public.
            bool isPublic = modifiers.Contains("public") || (type.IsPartial && !modifiers.Contains("internal") && !modifiers.Contains("private"));
            type.TypeAttributes = (isPublic ? System.Reflection.TypeAttributes.Public : System.Reflection.TypeAttributes.NotPublic)
                | (modifiers.Contains("sealed") ? System.Reflection.TypeAttributes.Sealed : 0)
                | (modifiers.Contains("abstract") ? System.Reflection.TypeAttributes.Abstract : 0);

            if (syntax.BaseList != null)
            {
                foreach (var baseType in syntax.BaseList.Types)
                {
                    type.BaseTypes.Add(ConvertTypeReference(baseType.Type));
                }
            }

            var enumSyntax = syntax as EnumDeclarationSyntax;
            if (enumSyntax != null)
            {
                foreach (var value in enumSyntax.Members)
                {
                    var field = new CodeMemberField(type.Name, value.Identifier.Text);
                    if (value.EqualsValue != null)
                    {
                        field.InitExpression = ConvertExpression(value.EqualsValue.Value);
                    }
                    type.Members.Add(field);
                }
                return type;
            }

            var typeSyntax = (TypeDeclarationSyntax)syntax;
            typeFields.Push(new HashSet<string>(typeSyntax.Members.OfType<FieldDeclarationSyntax>()
                .SelectMany(f => f.Declaration.Variables).Select(v => v.Identifier.Text)));

            foreach (var member in typeSyntax.Members)
            {
                type.Members.Add(ConvertMember(member));
            }

            typeFields.Pop();
            return type;
        }

        private CodeTypeMember ConvertMember(MemberDeclarationSyntax member)
        {
            if (member is BaseTypeDeclarationSyntax)
            {
                return ConvertType((BaseTypeDeclarationSyntax)member);
            }

            var field = member as FieldDeclarationSyntax;
            if (field != null && field.Declaration.Variables.Count == 1)
            {
                var variable = field.Declaration.Variables[0];
                var result = new CodeMemberField(ConvertTypeReference(field.Declaration.Type), variable.Identifier.Text);
                result.Attributes = ConvertModifiers(field.Modifiers, false);
                if (variable.Initializer != null)
                {
                    result.InitExpression = ConvertExpression(variable.Initializer.Value);
                }
                return result;
            }

            var method = member as BaseMethodDeclarationSyntax;
            if (method != null && method.Body != null && (method is MethodDeclarationSyntax || method is ConstructorDeclarationSyntax))
            {
                CodeMemberMethod result;
                var ctor = method as ConstructorDeclarationSyntax;
                if (ctor != null)
                {
                    var codeCtor = new CodeConstructor();
                    if (ctor.Initializer != null)
                    {
                        var args = ctor.Initializer.IsKind(SyntaxKind.BaseConstructorInitializer) ? codeCtor.BaseConstructorArgs : codeCtor.ChainedConstructorArgs;
                        foreach (var argument in ctor.Initializer.ArgumentList.Arguments)
                        {
                            args.Add(ConvertExpression(argument.Expression));
                        }
                    }
                    result = codeCtor;
                }
                else
                {
                    var methodSyntax = (MethodDeclarationSyntax)method;
                    result = new CodeMemberMethod { Name = methodSyntax.Identifier.Text, ReturnType = ConvertTypeReference(methodSyntax.ReturnType) };
                }

                result.Attributes = ConvertModifiers(method.Modifiers, true);
                locals.Clear();
                parameters.Clear();
                foreach (var parameter in method.ParameterList.Parameters)
                {
                    var codeParameter = new CodeParameterDeclarationExpression(ConvertTypeReference(parameter.Type), parameter.Identifier.Text);
                    if (parameter.Modifiers.Any(SyntaxKind.RefKeyword))
                    {
                        codeParameter.Direction = FieldDirection.Ref;
                    }
                    else if (parameter.Modifiers.Any(SyntaxKind.OutKeyword))
                    {
                        codeParameter.Direction = FieldDirection.Out;
                    }
                    parameters.Add(parameter.Identifier.Text);
                    result.Parameters.Add(codeParameter);
                }

                AddStatements(result.Statements, method.Body.Statements);
                return result;
            }

            return new CodeSnippetTypeMember(member.ToFullString());
        }

        private static MemberAttributes ConvertModifiers(SyntaxTokenList modifiers, bool isMethod)
        {
            var names = modifiers.Select(m => m.Text).ToList();
            MemberAttributes access;
            if (names.Contains("public"))
            {
                access = MemberAttributes.Public;
            }
            else if (names.Contains("protected"))
            {
                access = names.Contains("internal") ? MemberAttributes.FamilyOrAssembly : MemberAttributes.Family;
            }
            else if (names.Contains("internal"))
            {
                access = MemberAttributes.Assembly;
            }
            else
            {
                access = MemberAttributes.Private;
            }

            MemberAttributes scope;
            if (names.Contains("const"))
            {
                scope = MemberAttributes.Const;
            }
            else if (names.Contains("static"))
            {
                scope = MemberAttributes.Static;
            }
            else if (names.Contains("override"))
            {
                scope = MemberAttributes.Override;
            }
            else if (names.Contains("abstract"))
            {
                scope = MemberAttributes.Abstract;
            }
            else if (names.Contains("virtual"))
            {
                scope = 0;
            }
            else
            {
                scope = MemberAttributes.Final;
            }

            return access | scope | (names.Contains("new") ? MemberAttributes.New : 0);
        }

        private void AddStatements(CodeStatementCollection target, IEnumerable<StatementSyntax> statements)
        {
            foreach (var statement in statements)
            {
                var block = statement as BlockSyntax;
                if (block != null)
                {
                    AddStatements(target, block.Statements);
                }
                else
                {
                    target.Add(ConvertStatement(statement));
                }
            }
        }

        private CodeStatement ConvertStatement(StatementSyntax statement)
        {
            var expressionStatement = statement as ExpressionStatementSyntax;
            if (expressionStatement != null)
            {
                var assignment = expressionStatement.Expression as AssignmentExpressionSyntax;
                if (assignment == null)
                {
                    return new CodeExpressionStatement(ConvertExpression(expressionStatement.Expression));
                }

                if (assignment.IsKind(SyntaxKind.SimpleAssignmentExpression))
                {
                    return new CodeAssignStatement(ConvertExpression(assignment.Left), ConvertExpression(assignment.Right));
                }

                var eventAccess = assignment.Left as MemberAccessExpressionSyntax;
                if (eventAccess != null && (assignment.IsKind(SyntaxKind.AddAssignmentExpression) || assignment.IsKind(SyntaxKind.SubtractAssignmentExpression)))
                {
                    var eventReference = new CodeEventReferenceExpression(ConvertExpression(eventAccess.Expression), eventAccess.Name.Identifier.Text);
                    var listener = ConvertExpression(assignment.Right);
                    return assignment.IsKind(SyntaxKind.AddAssignmentExpression)
                        ? (CodeStatement)new CodeAttachEventStatement(eventReference, listener)
                        : new CodeRemoveEventStatement(eventReference, listener);
                }
            }

            var declaration = statement as LocalDeclarationStatementSyntax;
            if (declaration != null && declaration.Declaration.Variables.Count == 1)
            {
                var variable = declaration.Declaration.Variables[0];
                locals.Add(variable.Identifier.Text);
                var result = new CodeVariableDeclarationStatement(ConvertTypeReference(declaration.Declaration.Type), variable.Identifier.Text);
                if (variable.Initializer != null)
                {
                    result.InitExpression = ConvertExpression(variable.Initializer.Value);
                }
                return result;
            }

            var ifStatement = statement as IfStatementSyntax;
            if (ifStatement != null)
            {
                var result = new CodeConditionStatement { Condition = ConvertExpression(ifStatement.Condition) };
                AddStatements(result.TrueStatements, new[] { ifStatement.Statement });
                if (ifStatement.Else != null)
                {
                    AddStatements(result.FalseStatements, new[] { ifStatement.Else.Statement });
                }
                return result;
            }

            var returnStatement = statement as ReturnStatementSyntax;
            if (returnStatement != null)
            {
                return new CodeMethodReturnStatement(returnStatement.Expression == null ? null : ConvertExpression(returnStatement.Expression));
            }

            return new CodeSnippetStatement(statement.ToFullString().TrimEnd());
        }

        private CodeExpression ConvertExpression(ExpressionSyntax expression)
        {
            switch (expression)
            {
                case ParenthesizedExpressionSyntax parenthesized:
                    return ConvertExpression(parenthesized.Expression);

                case LiteralExpressionSyntax literal:
                    return new CodePrimitiveExpression(literal.Token.Value);

                case ThisExpressionSyntax _:
                    return new CodeThisReferenceExpression();

                case BaseExpressionSyntax _:
                    return new CodeBaseReferenceExpression();

                case PrefixUnaryExpressionSyntax unary when unary.IsKind(SyntaxKind.UnaryMinusExpression) && unary.Operand is LiteralExpressionSyntax:
                    return new CodePrimitiveExpression(Negate(((LiteralExpressionSyntax)unary.Operand).Token.Value));

                case TypeOfExpressionSyntax typeOf:
                    return new CodeTypeOfExpression(ConvertTypeReference(typeOf.Type));

                case CastExpressionSyntax cast:
                    return new CodeCastExpression(ConvertTypeReference(cast.Type), ConvertExpression(cast.Expression));

                case ObjectCreationExpressionSyntax creation when creation.Initializer == null:
                    return new CodeObjectCreateExpression(ConvertTypeReference(creation.Type), ConvertArguments(creation.ArgumentList));

                case ArrayCreationExpressionSyntax array when array.Type.RankSpecifiers.Count == 1:
                    {
                        var elementType = ConvertTypeReference(array.Type.ElementType);
                        if (array.Initializer != null)
                        {
                            return new CodeArrayCreateExpression(elementType, array.Initializer.Expressions.Select(ConvertExpression).ToArray());
                        }
                        var size = array.Type.RankSpecifiers[0].Sizes[0];
                        if (!(size is OmittedArraySizeExpressionSyntax))
                        {
                            return new CodeArrayCreateExpression(elementType, ConvertExpression(size));
                        }
                        break;
                    }

                case BinaryExpressionSyntax binary when BinaryOperators.ContainsKey(binary.Kind()):
                    return new CodeBinaryOperatorExpression(ConvertExpression(binary.Left), BinaryOperators[binary.Kind()], ConvertExpression(binary.Right));

                case InvocationExpressionSyntax invocation:
                    {
                        var arguments = ConvertArguments(invocation.ArgumentList);
                        var access = invocation.Expression as MemberAccessExpressionSyntax;
                        if (access != null)
                        {
                            var reference = new CodeMethodReferenceExpression(ConvertTarget(access.Expression), access.Name.Identifier.Text,
                                TypeArguments(access.Name).ToArray());
                            return new CodeMethodInvokeExpression(reference, arguments);
                        }
                        var simple = invocation.Expression as SimpleNameSyntax;
                        if (simple != null)
                        {
                            return new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeThisReferenceExpression(),
                                simple.Identifier.Text, TypeArguments(simple).ToArray()), arguments);
                        }
                        break;
                    }

                case IdentifierNameSyntax identifier:
                    return ConvertName(identifier.Identifier.Text);

                case MemberAccessExpressionSyntax memberAccess:
                    return ConvertMemberAccess(memberAccess);
            }

            return new CodeSnippetExpression(expression.ToString());
        }

        private static readonly Dictionary<SyntaxKind, CodeBinaryOperatorType> BinaryOperators = new Dictionary<SyntaxKind, CodeBinaryOperatorType>
        {
            { SyntaxKind.AddExpression, CodeBinaryOperatorType.Add },
            { SyntaxKind.SubtractExpression, CodeBinaryOperatorType.Subtract },
            { SyntaxKind.MultiplyExpression, CodeBinaryOperatorType.Multiply },
            { SyntaxKind.DivideExpression, CodeBinaryOperatorType.Divide },
            { SyntaxKind.ModuloExpression, CodeBinaryOperatorType.Modulus },
            { SyntaxKind.BitwiseOrExpression, CodeBinaryOperatorType.BitwiseOr },
            { SyntaxKind.BitwiseAndExpression, CodeBinaryOperatorType.BitwiseAnd },
            { SyntaxKind.LogicalOrExpression, CodeBinaryOperatorType.BooleanOr },
            { SyntaxKind.LogicalAndExpression, CodeBinaryOperatorType.BooleanAnd },
            { SyntaxKind.EqualsExpression, CodeBinaryOperatorType.ValueEquality },
            { SyntaxKind.NotEqualsExpression, CodeBinaryOperatorType.IdentityInequality },
            { SyntaxKind.LessThanExpression, CodeBinaryOperatorType.LessThan },
            { SyntaxKind.LessThanOrEqualExpression, CodeBinaryOperatorType.LessThanOrEqual },
            { SyntaxKind.GreaterThanExpression, CodeBinaryOperatorType.GreaterThan },
            { SyntaxKind.GreaterThanOrEqualExpression, CodeBinaryOperatorType.GreaterThanOrEqual },
        };

        private static object Negate(object value)
        {
            switch (value)
            {
                case int i: return -i;
                case long l: return -l;
                case float f: return -f;
                case double d: return -d;
                case decimal m: return -m;
                default: return value;
            }
        }

        private CodeExpression[] ConvertArguments(ArgumentListSyntax arguments)
        {
            if (arguments == null)
            {
                return new CodeExpression[0];
            }

            return arguments.Arguments.Select(a =>
            {
                var value = ConvertExpression(a.Expression);
                if (a.RefKindKeyword.IsKind(SyntaxKind.RefKeyword))
                {
                    return new CodeDirectionExpression(FieldDirection.Ref, value);
                }
                if (a.RefKindKeyword.IsKind(SyntaxKind.OutKeyword))
                {
                    return new CodeDirectionExpression(FieldDirection.Out, value);
                }
                return value;
            }).ToArray();
        }

        private IEnumerable<CodeTypeReference> TypeArguments(SimpleNameSyntax name)
        {
            var generic = name as GenericNameSyntax;
            return generic == null ? Enumerable.Empty<CodeTypeReference>() : generic.TypeArgumentList.Arguments.Select(ConvertTypeReference);
        }

        /// <summary>
        /// A lone name is a local, a parameter, a field of the type being read, or else a type.
        /// </summary>
        private CodeExpression ConvertName(string name)
        {
            if (locals.Contains(name))
            {
                return new CodeVariableReferenceExpression(name);
            }
            if (parameters.Contains(name))
            {
                return new CodeArgumentReferenceExpression(name);
            }
            if (typeFields.Count > 0 && typeFields.Peek().Contains(name))
            {
                return new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), name);
            }
            return new CodeTypeReferenceExpression(name);
        }

        /// <summary>
        /// The target of a call: a dotted name that is no field chain is a type.
        /// </summary>
        private CodeExpression ConvertTarget(ExpressionSyntax target)
        {
            var parts = DottedName(target);
            if (parts != null && !IsVariable(parts[0]))
            {
                return ResolveDottedName(parts, parts.Count) ?? new CodeTypeReferenceExpression(string.Join(".", parts));
            }
            return ConvertExpression(target);
        }

        private CodeExpression ConvertMemberAccess(MemberAccessExpressionSyntax access)
        {
            var parts = DottedName(access);
            if (parts != null && !IsVariable(parts[0]))
            {
                return ResolveDottedName(parts, parts.Count)
                    ?? new CodePropertyReferenceExpression(new CodeTypeReferenceExpression(string.Join(".", parts.Take(parts.Count - 1))), parts[parts.Count - 1]);
            }

            var name = access.Name.Identifier.Text;
            var target = ConvertExpression(access.Expression);
            if (target is CodeThisReferenceExpression && typeFields.Count > 0 && typeFields.Peek().Contains(name))
            {
                return new CodeFieldReferenceExpression(target, name);
            }
            return new CodePropertyReferenceExpression(target, name);
        }

        /// <summary>
        /// In A.B.C.D the longest type prefix that the environment knows to have the next name as a field gives a
        /// field reference; the names after it are properties. Null when no prefix does.
        /// </summary>
        private CodeExpression ResolveDottedName(IList<string> parts, int count)
        {
            if (EnvironmentInformationProvider == null)
            {
                return null;
            }

            for (int i = count - 1; i >= 1; i--)
            {
                string typeName = string.Join(".", parts.Take(i));
                if (EnvironmentInformationProvider.HasField(typeName, 0, parts[i]))
                {
                    CodeExpression result = new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(typeName), parts[i]);
                    for (int j = i + 1; j < count; j++)
                    {
                        result = new CodePropertyReferenceExpression(result, parts[j]);
                    }
                    return result;
                }
            }

            return null;
        }

        private bool IsVariable(string name)
        {
            return locals.Contains(name) || parameters.Contains(name) || (typeFields.Count > 0 && typeFields.Peek().Contains(name));
        }

        private static List<string> DottedName(ExpressionSyntax expression)
        {
            switch (expression)
            {
                case IdentifierNameSyntax identifier:
                    return new List<string> { identifier.Identifier.Text };
                case AliasQualifiedNameSyntax alias:
                    return new List<string> { alias.Name.Identifier.Text };
                case MemberAccessExpressionSyntax access when access.Name is IdentifierNameSyntax:
                    var parts = DottedName(access.Expression);
                    parts?.Add(access.Name.Identifier.Text);
                    return parts;
                default:
                    return null;
            }
        }

        private static readonly Dictionary<string, Type> PredefinedTypes = new Dictionary<string, Type>
        {
            { "bool", typeof(bool) }, { "byte", typeof(byte) }, { "sbyte", typeof(sbyte) }, { "char", typeof(char) },
            { "short", typeof(short) }, { "ushort", typeof(ushort) }, { "int", typeof(int) }, { "uint", typeof(uint) },
            { "long", typeof(long) }, { "ulong", typeof(ulong) }, { "float", typeof(float) }, { "double", typeof(double) },
            { "decimal", typeof(decimal) }, { "string", typeof(string) }, { "object", typeof(object) }, { "void", typeof(void) },
        };

        private CodeTypeReference ConvertTypeReference(TypeSyntax type)
        {
            switch (type)
            {
                case PredefinedTypeSyntax predefined:
                    return new CodeTypeReference(PredefinedTypes[predefined.Keyword.Text]);

                case ArrayTypeSyntax array:
                    return new CodeTypeReference(ConvertTypeReference(array.ElementType), array.RankSpecifiers.Sum(r => r.Rank));

                case NullableTypeSyntax nullable:
                    var nullableReference = new CodeTypeReference("System.Nullable`1");
                    nullableReference.TypeArguments.Add(ConvertTypeReference(nullable.ElementType));
                    return nullableReference;

                case AliasQualifiedNameSyntax alias:
                    var aliased = ConvertTypeReference(alias.Name);
                    aliased.Options |= CodeTypeReferenceOptions.GlobalReference;
                    return aliased;
            }

            var names = new List<string>();
            var arguments = new List<CodeTypeReference>();
            CollectTypeName(type, names, arguments);
            var result = new CodeTypeReference(string.Join(".", names) + (arguments.Count > 0 ? "`" + arguments.Count : string.Empty));
            result.TypeArguments.AddRange(arguments.ToArray());
            return result;
        }

        private void CollectTypeName(TypeSyntax type, List<string> names, List<CodeTypeReference> arguments)
        {
            switch (type)
            {
                case QualifiedNameSyntax qualified:
                    CollectTypeName(qualified.Left, names, arguments);
                    CollectTypeName(qualified.Right, names, arguments);
                    break;
                case AliasQualifiedNameSyntax alias:
                    CollectTypeName(alias.Name, names, arguments);
                    break;
                case GenericNameSyntax generic:
                    names.Add(generic.Identifier.Text);
                    arguments.AddRange(generic.TypeArgumentList.Arguments.Select(ConvertTypeReference));
                    break;
                case SimpleNameSyntax simple:
                    names.Add(simple.Identifier.Text);
                    break;
                default:
                    names.Add(type.ToString());
                    break;
            }
        }
    }
}
