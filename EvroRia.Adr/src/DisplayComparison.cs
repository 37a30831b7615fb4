/*
 * Builds the readable text that explains why a statement with several conditions came out Yes or
 * No. GetResultString uses the overall result and the And/Or combination to choose which
 * comparisons to show, then joins them after a resource prefix. GetComparisonString turns one
 * comparison into text. GetComparisonType maps the operator string and inverts it when the result
 * is No, so the text states the relation that actually held. GetFormatString picks a resource
 * format by comparison type and expression kind, and because the format arguments are positional,
 * the resource strings must match the argument order used here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using EvroRia.Adr.Properties;

namespace EvroRia.Adr
{
    /// <summary>
    /// Used to generate results string output to summary logger.
    /// Example: "Interior Cab Temperature Sensor &lt; 15.56 C"
    /// </summary>
    internal static class DisplayComparison
    {
        /// <summary>
        /// With inverse set this returns the logical negation, so "&lt;" becomes GreaterEqual and a
        /// failed "x &lt; 15" reads as x &gt;= 15. Any other operator string, including null or one
        /// padded with spaces, falls to the default case and throws InvalidAdfException.
        /// </summary>
        private static ComparisonType GetComparisonType(string operatorAsString, Boolean inverse)
        {
            switch (operatorAsString)
            {
                case "<":
                    return (!inverse) ? ComparisonType.Less : ComparisonType.GreaterEqual;
                case ">":
                    return (!inverse) ? ComparisonType.Greater : ComparisonType.LessEqual;
                case ">=":
                    return (!inverse) ? ComparisonType.GreaterEqual : ComparisonType.Less;
                case "<=":
                    return (!inverse) ? ComparisonType.LessEqual : ComparisonType.Greater;
                case "=":
                    return (!inverse) ? ComparisonType.Equal : ComparisonType.NotEqual;
                case "!=":
                    return (!inverse) ? ComparisonType.NotEqual : ComparisonType.Equal;
                default:
                    throw new InvalidAdfException("Unsupported comparison");
            }
        }

        /// <summary>
        /// Create a string of comparison statements of logic
        /// </summary>
        /// <param name="comparisons">List of comparisons that we are generating strings for</param>
        /// <param name="type">How the conditions of the statement are combined.</param>
        /// <param name="result">The overall result of the expression</param>
        /// <returns></returns>
        public static string GetResultString(IList<Comparison> comparisons, OperationType type, StatementResult result)
        {
            // startLength marks where the first shown comparison begins, so no separator is ever
            // placed directly after the prefix.
            StringBuilder stringBuilder = new StringBuilder(Resources.DisplayComparison_ConditionStart);
            int startLength = stringBuilder.Length;

            for (int i = 0; i < comparisons.Count; i++)
            {
                Comparison comparison = comparisons[i];
                int lengthBefore = stringBuilder.Length;

                // For Yes under And, every comparison held and all are listed; under Or, only
                // those whose Result is true explain the outcome. For No it is the reverse: under
                // Or all are listed inverted, and under And only the failed ones are. Example: And
                // of A true and B false with result No lists only B, with its operator negated.
                // Any other result value throws InvalidOperationException.
                switch (result)
                {
                    case StatementResult.Yes:
                        if (type == OperationType.And || comparison.Result)
                        {
                            stringBuilder.Append(GetComparisonString(comparison, false));
                        }

                        break;
                    case StatementResult.No:
                        if (type == OperationType.Or || !comparison.Result)
                        {
                            stringBuilder.Append(GetComparisonString(comparison, true));
                        }

                        break;
                    default:
                        throw new InvalidOperationException("Unknown enumeration");
                }

                // A separator goes in only when this comparison added text and something was
                // already appended after the prefix. Example: A shown, B skipped, C shown gives
                // prefix, A, separator, C, with no doubled separator.
                if (stringBuilder.Length != lengthBefore && lengthBefore != startLength)
                {
                    stringBuilder.Insert(lengthBefore, Resources.DisplayComparison_ConditionSeparator);
                }
            }

            // With an empty list, or when no comparison qualifies, only the prefix is returned.
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Returns the text for one comparison, and inverse asks for the negated operator.
        /// </summary>
        private static string GetComparisonString(Comparison comparison, Boolean inverse)
        {
            String formatString;

            // Choice-type instruments use the constant format filled with only the instrument name
            // and the raw constant string, so here argument 1 is the constant text rather than the
            // instrument's numeric value.
            if (comparison.InstrumentData1.IsChoiceType)
            {
                formatString = GetFormatString(GetComparisonType(comparison.Operator, inverse), ExpressionType.Constant);

                return String.Format(CultureInfo.CurrentCulture,
                                     formatString,
                                     comparison.InstrumentData1.InstrumentName,
                                     comparison.ConstantValue);
            }


            // The operator is resolved before the constant is parsed, so an unsupported operator
            // throws even when the constant is malformed.
            ComparisonType comparisonType = GetComparisonType(comparison.Operator, inverse);
            Double offset;

            // The constant is written in the invariant culture. If it does not parse, TryParse leaves offset at
            // 0. A second instrument is then shown as a plain instrument comparison, and a
            // constant comparison shows 0.
            Double.TryParse(comparison.ConstantValue, NumberStyles.Float, CultureInfo.InvariantCulture, out offset);

            String instrument2Name = String.Empty;
            // With no second instrument, value1 stays 0 and value2 holds the parsed constant.
            Double value1 = 0;
            Double value2 = offset;

            ExpressionType expressionType;

            // With a second instrument, the sign of the constant decides the wording: positive
            // gives a sum, negative gives a difference shown as its absolute value, and zero gives
            // a plain instrument comparison. Example: an offset of -2.5 with the second instrument
            // at 20 gives value2 2.5, Difference, and a computed total of 17.5.
            if (comparison.InstrumentData2 != null)
            {
                instrument2Name = comparison.InstrumentData2.InstrumentName;
                value1 = comparison.InstrumentData2.ValueAsDouble;


                if (offset > 0)
                {
                    expressionType = ExpressionType.Sum;
                }
                else if (offset < 0)
                {
                    value2 = Math.Abs(offset);
                    expressionType = ExpressionType.Difference;
                }
                else
                {
                    expressionType = ExpressionType.Instrument;
                }
            }
            else
            {
                // A constant comparison shows value2, the parsed constant, or 0 when parsing
                // failed.
                expressionType = ExpressionType.Constant;
            }

            // Equal and NotEqual accept only Constant, so "=" or "!=" against a second instrument
            // throws InvalidAdfException.
            formatString = GetFormatString(comparisonType, expressionType);

            // Positions for the resource formats: 0 is the first name, 1 its value, 2 its unit, 3
            // the second name, 4 the second value, 5 the offset magnitude, and 6 the second value
            // plus the signed offset. Numbers are written in the current culture, although the
            // constant was parsed in the invariant culture.
            return String.Format(CultureInfo.CurrentCulture,
                formatString,
                comparison.InstrumentData1.InstrumentName,
                comparison.InstrumentData1.ValueAsDouble,
                comparison.InstrumentData1.Unit,
                instrument2Name,
                value1,
                value2,
                value1 + offset);
        }

        /// <summary>
        /// This is a two-level switch on comparison type and then expression type. Unknown enum
        /// values at either level throw InvalidOperationException rather than InvalidAdfException.
        /// </summary>
        private static String GetFormatString(ComparisonType comparisonType, ExpressionType expressionType)
        {
            switch (comparisonType)
            {
                case ComparisonType.Equal:
                    switch (expressionType)
                    {
                        case ExpressionType.Constant:
                            return Resources.DisplayComparison_Format_IsEqual;
                        case ExpressionType.Instrument:
                        case ExpressionType.Sum:
                        case ExpressionType.Difference:
                            throw new InvalidAdfException();
                        default:
                            throw new InvalidOperationException("Unknown expression type");
                    }
                case ComparisonType.NotEqual:
                    switch (expressionType)
                    {
                        case ExpressionType.Constant:
                            return Resources.DisplayComparison_Format_IsNotEqual;
                        case ExpressionType.Instrument:
                        case ExpressionType.Sum:
                        case ExpressionType.Difference:
                            throw new InvalidAdfException();
                        default:
                            throw new InvalidOperationException("Unknown expression type");
                    }
                // Each ordered comparison type maps all four expression types to its own resource,
                // so a new expression type needs a resource in each of these four blocks.
                case ComparisonType.Greater:
                    switch (expressionType)
                    {
                        case ExpressionType.Constant:
                            return Resources.DisplayComparison_Format_Greater_Constant;
                        case ExpressionType.Difference:
                            return Resources.DisplayComparison_Format_Greater_Difference;
                        case ExpressionType.Instrument:
                            return Resources.DisplayComparison_Format_Greater_Instrument;
                        case ExpressionType.Sum:
                            return Resources.DisplayComparison_Format_Greater_Sum;
                        default:
                            throw new InvalidOperationException("Unknown expression type");
                    }
                case ComparisonType.GreaterEqual:
                    switch (expressionType)
                    {
                        case ExpressionType.Constant:
                            return Resources.DisplayComparison_Format_GreaterEqual_Constant;
                        case ExpressionType.Difference:
                            return Resources.DisplayComparison_Format_GreaterEqual_Difference;
                        case ExpressionType.Instrument:
                            return Resources.DisplayComparison_Format_GreaterEqual_Instrument;
                        case ExpressionType.Sum:
                            return Resources.DisplayComparison_Format_GreaterEqual_Sum;
                        default:
                            throw new InvalidOperationException("Unknown expression type");
                    }
                case ComparisonType.Less:
                    switch (expressionType)
                    {
                        case ExpressionType.Constant:
                            return Resources.DisplayComparison_Format_Less_Constant;
                        case ExpressionType.Difference:
                            return Resources.DisplayComparison_Format_Less_Difference;
                        case ExpressionType.Instrument:
                            return Resources.DisplayComparison_Format_Less_Instrument;
                        case ExpressionType.Sum:
                            return Resources.DisplayComparison_Format_Less_Sum;
                        default:
                            throw new InvalidOperationException("Unknown expression type");
                    }
                case ComparisonType.LessEqual:
                    switch (expressionType)
                    {
                        case ExpressionType.Constant:
                            return Resources.DisplayComparison_Format_LessEqual_Constant;
                        case ExpressionType.Difference:
                            return Resources.DisplayComparison_Format_LessEqual_Difference;
                        case ExpressionType.Instrument:
                            return Resources.DisplayComparison_Format_LessEqual_Instrument;
                        case ExpressionType.Sum:
                            return Resources.DisplayComparison_Format_LessEqual_Sum;
                        default:
                            throw new InvalidOperationException("Unknown expression type");
                    }
                default:
                    throw new InvalidOperationException("Unknown comparison type");
            }
        }
    }
}
