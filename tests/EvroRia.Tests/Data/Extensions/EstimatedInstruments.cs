//<ExtensionLibrary>
//  <FileInfo>
//    <Version>1</Version>
//  </FileInfo>
//  <References>
//    <Reference>System.dll</Reference>
//    <Reference>EvroRia.dll</Reference>
//    <Reference>SapiLayer1.dll</Reference>
//  </References>
//</ExtensionLibrary>
using EvroRia.Common;
using EvroRia.Extensions.FakeInstruments;
using SapiLayer1;

/// <summary>A fake instrument computed from the vehicle's instruments: how much warmer the transmission oil is than the coolant.</summary>
public class EstimatedInstrumentFactory : IFakeInstrumentFactory
{
    public string[] GetQualifiers()
    {
        return new string[] { "Oil_Coolant_Temperature_Difference" };
    }

    public FakeInstrument Create(string qualifier, ChannelBaseCollection channels)
    {
        return OffsetFakeInstrument.Create("Oil-Coolant Temperature Difference", qualifier, OffsetMethod.Subtraction,
            new Qualifier(QualifierTypes.Instrument, "TCM01T", "DT_Transmission_Oil_Temperature"),
            new Qualifier(QualifierTypes.Instrument, "MCM21T", "DT_AS014_Coolant_Temperature"), channels);
    }
}
