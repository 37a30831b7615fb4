/*
 * Holds the state of a troubleshooting run: the reporter, the current connection requirement, an
 * auto-connect timer, a raised-engine-speed flag and a lazily built DataProvider. The constructor
 * subscribes to the global ConnectionManager's ConnectionChanged. When the ignition goes off while
 * a connection is required, the requirement is cleared and StopTroubleshooting is raised.
 * RequireConnection and CanDisconnect move the requirement level, and AutoConnect starts periodic
 * refreshes that stop once the ignition is on. FinishTroubleshooting validates the reporter, drops
 * the timer, unsubscribes, and disposes the global connection manager.
 */
namespace EvroRia.Adr
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Threading;
	using System.Timers;
	using System.Windows.Forms;

	using EvroRia.Adr.Properties;
	using EvroRia.Common;
	using SapiLayer1;
	using EvroRia.Net;
	using EvroRia.UnitConversion;
    using EvroRia.Windows.Forms;

	using Timer = System.Timers.Timer;

	internal class Executive : IExecutive, IDisposable
	{
		public Executive(Reporter reporter)
		{
			currentTroubleshootingData = new TroubleshootingData();
			
			ConnectionManager.GlobalInstance.ConnectionChanged += connectionManager_ConnectionChanged;
			this.reporter = reporter;
		}

		public void StopEngineRunningHigh(IEnumerable<string> ecus)
		{
			// The cancel services run only if the flag was set and both the service list and the
			// ECU's channel are found; the flag is cleared in every case.
			if (engineRunningHigh)
			{
				var list = Settings.GetCancelSetEngineSpeedServiceList(ecus);
				if (list != null)
				{
                    SapiLayer1.Channel channel = DataProvider.GetChannelOfEcu(list.Ecu);
				    if (channel != null)
				    {
				        channel.Services.Execute(list.List, false);
				    }
				}
			}
			engineRunningHigh = false;
		}

		public event EventHandler<UpdateEventArgs> StopTroubleshooting;

		private void timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			SapiManager.GlobalInstance.RefreshAutoConnect();
		}

		private void connectionManager_ConnectionChanged(object sender, IgnitionStatusEventArgs e)
		{
			// The requirement is reset before the event is raised, so a later Off notification
			// does not raise StopTroubleshooting again until a connection is required anew.
			if ((e.Status == IgnitionStatus.Off) && (abortOnDisconnect != NeedConnection.No))
			{
				abortOnDisconnect = NeedConnection.No;
				if (StopTroubleshooting != null)
				{
					const string msg = @"The ignition appears to have been turned off unexpectedly.  Troubleshooting has been abandoned.";
					UpdateEventArgs uea = new UpdateEventArgs(msg);
					StopTroubleshooting.Invoke(this, uea);
				}
			}
			else if ((e.Status == IgnitionStatus.On) && (timer != null))
			{
				// Once the ignition is on, the handler is detached, so the periodic auto-connect
				// refreshes end.
				timer.Elapsed -= timer_Elapsed;
				timer = null;
			}
		}

		public void FinishTroubleshooting()
		{
			// Validation happens once; afterwards Reporter returns null.
			if (reporter != null)
			{
				reporter.Validate();
				reporter = null;
			}

			if (timer != null)
			{
				timer.Elapsed -= timer_Elapsed;
				timer = null;
			}

			ConnectionManager.GlobalInstance.ConnectionChanged -= connectionManager_ConnectionChanged;
			ConnectionManager.GlobalInstance.Dispose();
		}

		public void RequireConnection(NeedConnection until)
		{
			// Only raises the level: an until at or above the current level replaces it, and a
			// lower one is ignored.
			if (abortOnDisconnect <= until)
			{
				abortOnDisconnect = until;
			}
		}

		public void CanDisconnect(NeedConnection because)
		{
			// Clears the requirement only when the reason is at or above the level currently held.
			if (abortOnDisconnect <= because)
			{
				abortOnDisconnect = NeedConnection.No;
			}
		}

		public Reporter Reporter { get { return reporter; } }

		public TroubleshootingData CurrentTroubleshootingData { get { return currentTroubleshootingData; } }

		public bool DesignerMode { get { return false; } }

		public DataProvider DataProvider
		{
			get 
			{ 
				// Built from the active channels at first access and reused after that.
				if (dataProvider == null)
				{
                    dataProvider = new DataProvider(ConnectionManager.GlobalInstance.ActiveChannels);
				}
				return dataProvider;
			}
		}

		public bool EngineRunningHigh
		{
			get { return engineRunningHigh; }
			set { engineRunningHigh = value; }
		}

		public void RestoreUnmarkedInstruments()
		{
			DataProvider.RestoreUnmarkedInstruments();
		}

		public void AutoConnect(ISynchronizeInvoke syncObject)
		{
			if (timer == null)
			{
				timer = new Timer();
				timer.Interval = 3000;
				// Elapsed is marshalled through syncObject every 3000 ms; repeated calls while a
				// timer exists do nothing.
				timer.SynchronizingObject = syncObject;
				timer.Elapsed += timer_Elapsed;
				timer.AutoReset = true;
				timer.Enabled = true;
			}
		}

		public IConnectionManager Connections { get { return ConnectionManager.GlobalInstance; } }

		public void Dispose()
		{
			if (timer != null)
			{
				timer.Dispose();
				timer = null;
			}
			GC.SuppressFinalize(this);
		}

		private bool engineRunningHigh;
		private Timer timer;
		private NeedConnection abortOnDisconnect;
		private Reporter reporter;
		private TroubleshootingData currentTroubleshootingData;
		private DataProvider dataProvider;
	}
}
