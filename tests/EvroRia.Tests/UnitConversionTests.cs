using System.Globalization;
using EvroRia.UnitConversion;
using SapiLayer1;
using Xunit;

namespace EvroRia.Tests
{
    public class UnitConversionTests
    {
        [Fact]
        public void UnitTableValidatesAgainstItsSchema()
        {
            // The converter reports every load and validation error of its unit table on the console.
            System.IO.TextWriter console = System.Console.Out;
            System.IO.StringWriter output = new System.IO.StringWriter();
            // Console.Out is process-wide. The finally block puts it back even if the constructor
            // throws, so other tests are unaffected.
            System.Console.SetOut(output);
            try
            {
                // A new instance, created through the non-public constructor, loads the table
                // again while output is captured. GlobalInstance would already have loaded it.
                System.Activator.CreateInstance(typeof(Converter), true);
            }
            finally
            {
                System.Console.SetOut(console);
            }
            Assert.Equal("", output.ToString());
        }

        [Fact]
        public void EnglishToMetricAndBack()
        {
            Conversion conversion = Converter.GlobalInstance.GetConversion("degF", UnitsSystemSelection.Metric);
            Assert.Equal("degC", conversion.OutputUnit);
            // 212 degF is 100 degC, checked to 6 decimal places in both directions.
            Assert.Equal(100.0, conversion.Convert(212.0), 6);
            Assert.Equal(212.0, conversion.ReverseConvert(100.0), 6);

            Conversion back = Converter.GlobalInstance.GetConversion("kg", UnitsSystemSelection.English);
            Assert.Equal("lbs", back.OutputUnit);
            // 10 kg is about 22.0462 lbs, which becomes "22.046" at 3 decimals.
            Assert.Equal("22.046", Converter.ConvertToString(CultureInfo.InvariantCulture, 10.0, back, 3));
        }

        [Fact]
        public void NamedUnitSystemsMapToEnglishAndMetric()
        {
            // Standard and BSII map to English, and SI maps to metric.
            Assert.Equal("degF", Converter.GlobalInstance.GetConversion("degC", UnitsSystemSelection.Standard).OutputUnit);
            Assert.Equal("lbs", Converter.GlobalInstance.GetConversion("kg", UnitsSystemSelection.BSII).OutputUnit);
            Assert.Equal("kg", Converter.GlobalInstance.GetConversion("lbs", UnitsSystemSelection.SI).OutputUnit);
            // Already in the output unit, or a universal unit: nothing to convert.
            Assert.Null(Converter.GlobalInstance.GetConversion("degC", UnitsSystemSelection.SI));
            Assert.Null(Converter.GlobalInstance.GetConversion("rpm", UnitsSystemSelection.Standard));
            Assert.Null(Converter.GlobalInstance.GetConversion("degC", UnitsSystemSelection.Universal));
        }

        [Fact]
        public void UnknownUnitIsNotConvertedAndPassesThrough()
        {
            Assert.False(Converter.GlobalInstance.UnitExists("furlong"));
            Assert.Null(Converter.GlobalInstance.GetConversion("furlong", UnitsSystemSelection.Metric));
            // The unit-to-unit form also gives null for an unknown unit rather than throwing as it
            // does at 169.
            Assert.Null(Converter.GlobalInstance.GetConversion("furlong", "km"));
            Assert.Equal("furlong", Converter.GlobalInstance.DimensionType("furlong"));
            // An unknown unit counts as its own dimension with scale 1.
            Assert.Equal(1.0, Converter.GlobalInstance.GetScaleForUnit("furlong"));
            Assert.Equal("3", Converter.ConvertToString(CultureInfo.InvariantCulture, 3.0, (Conversion)null));
            Assert.Equal("text", Converter.ConvertToString(CultureInfo.InvariantCulture, "text", (Conversion)null));
        }

        [Fact]
        public void DissimilarUnitsCannotBePaired()
        {
            Assert.Throws<System.InvalidOperationException>(() => Converter.GlobalInstance.GetConversion("kg", "km"));
        }

        [Fact]
        public void PartNumberFormatAndParse()
        {
            // An 11-character number is grouped 4-3-2-2.
            Assert.Equal("A000 123 45 67", Converter.ParsePartNumber("A0001234567"));
            // The version is written after "ZGS", padded to three digits.
            Assert.Equal("A000 123 45 67 ZGS 007", Converter.FormatPartNumber(new Part("A0001234567", "7")));
            Part parsed = new Part("A000 123 45 67 ZGS 007");
            Assert.Equal("A0001234567", parsed.Number);
            Assert.Equal((uint?)7, parsed.Version as uint?);
            // Numbers of another length are left as they are.
            Assert.Equal("12345", Converter.ParsePartNumber("12345"));
            // Passing false returns the number without grouping.
            Assert.Equal("A0001234567", Converter.ParsePartNumber("A0001234567", false));
        }

        [Fact]
        public void SelectingAUnitSystemRaisesItsEventOnlyOnChange()
        {
            Converter converter = Converter.GlobalInstance;
            UnitsSystemSelection before = converter.SelectedUnitSystem;
            int raised = 0;
            System.EventHandler handler = (s, e) => raised++;
            converter.UnitsSelectionChanged += handler;
            try
            {
                converter.SelectedUnitSystem = UnitsSystemSelection.SI;
                // Setting the same system again raises nothing, so the count stays at 1.
                converter.SelectedUnitSystem = UnitsSystemSelection.SI;
                Assert.Equal(1, raised);
                // Without a system argument, the selected one is used.
                Assert.Equal("kg", converter.GetConversion("lbs").OutputUnit);
            }
            finally
            {
                // GlobalInstance is shared by all tests, so the selection it had before is
                // restored.
                converter.SelectedUnitSystem = before;
                converter.UnitsSelectionChanged -= handler;
            }
        }
    }
}
