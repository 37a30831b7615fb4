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

/// <summary>
/// Fake instruments computed from the vehicle's values: how much warmer the transmission oil is than the coolant, and the
/// engine's catalyst monitor readiness.
/// </summary>
public class EstimatedInstrumentFactory : IFakeInstrumentFactory
{
    public string[] GetQualifiers()
    {
        return new string[] { "Oil_Coolant_Temperature_Difference", "Readiness_MCM21T_Catalyst" };
    }

    public FakeInstrument Create(string qualifier, ChannelBaseCollection channels)
    {
        if (qualifier == "Readiness_MCM21T_Catalyst")
        {
            return ReadinessFakeInstrument.Create("Readiness MCM21T: Catalyst", qualifier,
                new Qualifier(QualifierTypes.EcuInformation, "MCM21T", "CO_Catalyst_Monitor_Supported"),
                new Qualifier(QualifierTypes.EcuInformation, "MCM21T", "CO_Catalyst_Monitor_Incomplete"),
                new Qualifier(QualifierTypes.EcuInformation, "MCM21T", "CO_Catalyst_Monitor_Enabled"),
                new Qualifier(QualifierTypes.EcuInformation, "MCM21T", "CO_Catalyst_Monitor_Incomplete_This_Cycle"), channels);
        }

        return OffsetFakeInstrument.Create("Oil-Coolant Temperature Difference", qualifier, OffsetMethod.Subtraction,
            new Qualifier(QualifierTypes.Instrument, "TCM01T", "DT_Transmission_Oil_Temperature"),
            new Qualifier(QualifierTypes.Instrument, "MCM21T", "DT_AS014_Coolant_Temperature"), channels);
    }
}
