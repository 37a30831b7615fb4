/*
 * Customizes design-time code generation for Gradient by building on the serializer registered for
 * Gradient's base type, then appending statements that rebuild the gradient's cells. Deserialize
 * simply hands the code to that base serializer. Serialize adds one Initialize call built from the
 * first cell, the number of remaining cells and the units, then one Modify call per later cell.
 * Statements are appended in that order, so Initialize precedes every Modify call in the generated
 * code.
 */
using System.CodeDom;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Design
{
    /// <summary>Performs serialization operations unique to <see cref="Gradient"/>.</summary>
    internal class GradientCodeDomSerializer : CodeDomSerializer
    {
        /// <summary>Serializes the object to a source code representation.</summary>
        /// <param name="manager">Service container for components.</param>
        /// <param name="codeObject">Item to serialize.</param>
        /// <returns>Expression containing serialized information.</returns>
        public override object Deserialize(IDesignerSerializationManager manager, object codeObject)
        {
            // The serializer is looked up for Gradient's base type, so reading adds nothing beyond
            // what that serializer already handles.
            CodeDomSerializer serializer =
                (CodeDomSerializer)manager.GetSerializer(typeof(Gradient).BaseType, typeof(CodeDomSerializer));
            return serializer.Deserialize(manager, codeObject);
        }

        /// <summary>Serializes the object to a source code representation.</summary>
        /// <param name="manager">Service container for components.</param>
        /// <param name="value">Item to serialize.</param>
        /// <returns>Expression containing serialized information.</returns>
        public override object Serialize(IDesignerSerializationManager manager, object value)
        {
            // obtain the base class
            CodeDomSerializer serializer =
                (CodeDomSerializer)manager.GetSerializer(typeof(Gradient).BaseType, typeof(CodeDomSerializer));
            Gradient gradient = value as Gradient;
            // The base output comes first; if value is not a Gradient or the result is not a
            // statement collection, it is returned unchanged.
            object result = serializer.Serialize(manager, value);
            if (gradient != null)
            {
                CodeStatementCollection statements = result as CodeStatementCollection;
                if (statements != null)
                {
                    // The expression naming this gradient in generated code is the target of both
                    // the Initialize and the Modify calls.
                    CodeExpression expression = GetExpression(manager, gradient);
                    // At least one cell is required here; cell 0 is described through Initialize
                    // rather than a Modify call.
                    GradientCell gc = gradient.Cells[0];
                    List<CodeExpression> items = new List<CodeExpression>();
                    items.Add(SerializeToExpression(manager, gc.State));
                    if (gc.DisplayText != null)
                    {
                        items.Add(SerializeToExpression(manager, gc.DisplayText));
                    }
                    // Example: a gradient with 4 cells passes 3, and the loop below then emits
                    // Modify for indexes 1 to 3.
                    items.Add(new CodePrimitiveExpression(gradient.Cells.Count - 1));
                    // Units are left out when null or empty, so Initialize gets two to four
                    // arguments; with no display text and no units it receives only the state and
                    // the count.
                    if (!string.IsNullOrEmpty(gradient.Units))
                    {
                        items.Add(new CodePrimitiveExpression(gradient.Units));
                    }
                    CodeExpression invoker = new CodeMethodInvokeExpression(
                        expression, "Initialize", items.ToArray());
                    statements.Add(invoker);
                    for (int index = 1; index < gradient.Cells.Count; index++)
                    {
                        GradientCell item = gradient.Cells[index];
                        CodeExpression cell;
                        // The branches differ only in whether DisplayText goes to the GradientCell
                        // constructor; null text selects the two-argument form.
                        if (item.DisplayText != null)
                        {
                            cell = new CodeMethodInvokeExpression(expression, "Modify", new CodeExpression[]
                            {
                                new CodePrimitiveExpression(index),
                                new CodeObjectCreateExpression(new CodeTypeReference(typeof(GradientCell)), new CodeExpression[]
                                {
                                    new CodePrimitiveExpression(item.LowerBoundary),
                                    SerializeToExpression(manager, item.State),
                                    SerializeToExpression(manager, item.DisplayText),
                                }),
                            });
                        }
                        else
                        {
                            cell = new CodeMethodInvokeExpression(expression, "Modify", new CodeExpression[]
                            {
                                new CodePrimitiveExpression(index),
                                new CodeObjectCreateExpression(new CodeTypeReference(typeof(GradientCell)), new CodeExpression[]
                                {
                                    new CodePrimitiveExpression(item.LowerBoundary),
                                    SerializeToExpression(manager, item.State),
                                }),
                            });
                        }
                        // Each cell after the first adds exactly one Modify statement, placed
                        // after Initialize.
                        statements.Add(cell);
                    }
                }
            }
            return result;
        }
    }
}
