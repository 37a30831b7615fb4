/*
 * Lists twenty-one display states for an instrument value, numbered from 0 in declared order.
 * Default comes first, so an unset field holds Default.
 */
namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    public enum ValueState
    {
        Default,
        Ok,
        Warning,
        Fault,
        SevereWarning,
        Cool,
        NotSupported,
        NotReadyNotEnabled,
        NotReadyEnabled,
        NotReadyCompleted,
        ReadyNotEnabled,
        ReadyEnabled,
        ReadyCompleted,
        Missing,
        Disabled,
        WarningDisabled,
        SevereWarningOff,
        FaultOff,
        OKOn,
        OKOff,
        CoolOff
    }
}
