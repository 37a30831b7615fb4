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

/// <summary>Shared procedures of the engine: a fast idle (set engine speed, then cancel it).</summary>
public class EngineProcedureFactory : ISharedProcedureFactory
{
    public string[] GetQualifiers()
    {
        return new string[] { "SP_FastIdle" };
    }

    public SharedProcedureBase Create(string qualifier)
    {
        return new StartStopServiceSharedProcedure("Fast Idle", qualifier,
            new ServiceCall("MCM21T", "RT_Set_Engine_Speed", new string[] { "Speed=1200", "Hold=1" }),
            new ServiceCall("MCM21T", "RT_Cancel_Engine_Speed"));
    }
}
