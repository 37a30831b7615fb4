/*
 * Flags choosing which details accompany a fault code; FaultTextAndEcuName combines both.
 */
namespace EvroRia.Common
{
    public enum FaultCodeDisplayIncludeInfo
    {
        None,
        FaultText = 0x01,
        EcuName = 0x02,
        FaultTextAndEcuName = FaultText | EcuName
    }
}
