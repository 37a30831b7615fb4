/*
 * Changes the designer code generated for SharedProcedureCreatorComponent. The statements produced
 * by the serializer found for the component's base type are wrapped, so that a Suspend call on the
 * component runs first and a Resume call runs last. Values that are not this component, and
 * results that are not a statement collection, are returned unchanged.
 */
namespace EvroRia.Extensions.SharedProcedures.Design
{
    using System.CodeDom;
    using System.ComponentModel.Design.Serialization;

    class SharedProcedureCreatorComponentCodeDomSerializer : CodeDomSerializer
    {
        public override object Serialize(IDesignerSerializationManager manager, object value)
        {

            CodeDomSerializer baseSerializer = (CodeDomSerializer)manager.GetSerializer(typeof(SharedProcedureCreatorComponent).BaseType, typeof(CodeDomSerializer));

            SharedProcedureCreatorComponent procedureCreator = value as SharedProcedureCreatorComponent;

            object result = baseSerializer.Serialize(manager, value);

            if (procedureCreator != null)
            {
                CodeStatementCollection code = result as CodeStatementCollection;
                if (code != null)
                {
                    CodeExpression containerRef = GetExpression(manager, procedureCreator);

                    // Suspend goes right after the last comment statement, so the leading comment
                    // block stays on top. With no comments it goes first. Example: comment,
                    // comment, assignment, assignment puts it at index 2.
                    int insertPos = 0;

                    for (int i = code.Count - 1; i >= 0; i--)
                    {
                        if (code[i] is CodeCommentStatement)
                        {
                            insertPos = (i + 1);
                            break;
                        }
                    }

                    code.Insert(insertPos, new CodeExpressionStatement(
                        new CodeMethodInvokeExpression(containerRef, "Suspend")));

                    code.Add(new CodeMethodInvokeExpression(containerRef, "Resume"));
                }
            }

            return result;
        }
    }
}
