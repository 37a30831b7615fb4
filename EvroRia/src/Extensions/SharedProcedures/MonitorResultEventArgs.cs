/*
 * Carries a monitor step's outcome: an optional exception plus the MonitorAction to take next.
 */
using System;
using SapiLayer1;

namespace EvroRia.Extensions.SharedProcedures
{
  public class MonitorResultEventArgs : ResultEventArgs
  {
    public MonitorAction Action { get; set; }

    public MonitorResultEventArgs(Exception exception)
      : base(exception)
    {
      // With no explicit action, the base class's Succeeded picks it: Complete on success, Fail
      // otherwise.
      this.Action = (this.Succeeded ? MonitorAction.Complete : MonitorAction.Fail);
    }

    public MonitorResultEventArgs(MonitorAction action, Exception exception)
      : base(exception)
    {
      this.Action = action;
    }
  }
}
