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
using EvroRia.Extensions.SharedProcedures;

/// <summary>Shared procedures of the engine: a fast idle (set engine speed, then cancel it) and a fan test (the fan clutch on for ten seconds).</summary>
public class EngineProcedureFactory : ISharedProcedureFactory
{
    public string[] GetQualifiers()
    {
        return new string[] { "SP_FastIdle", "SP_FanTest" };
    }

    public SharedProcedureBase Create(string qualifier)
    {
        if (qualifier == "SP_FanTest")
        {
            return new SingleServiceSharedProcedure("Fan Test", qualifier,
                new ServiceCall("MCM21T", "IO_Relay_Control", new string[] { "Relay=1", "State=1", "Period=10000" }), false);
        }

        return new StartStopServiceSharedProcedure("Fast Idle", qualifier,
            new ServiceCall("MCM21T", "RT_Set_Engine_Speed", new string[] { "Speed=1200", "Hold=1" }),
            new ServiceCall("MCM21T", "RT_Cancel_Engine_Speed"));
    }
}
