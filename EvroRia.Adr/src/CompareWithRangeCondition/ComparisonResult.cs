/*
 * Labels where a value falls against a range: above it, below it, or within it.
 */
using EvroRia.Adr.CompareWithRangeCondition;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;
using EvroRia.UnitConversion;
using System.Xml.XPath;

namespace EvroRia.Adr.CompareWithRangeCondition
{
    enum ComparisonResult
    {
        Above,
        Below,
        Within
    }
}
