/*
 * Runs a list of shared procedures one after another as a single procedure. Each child's start and
 * stop completions drive the sequence: a finished child advances listIndex and starts the next
 * child, and the last child ends the sequence with StopComplete. When abortOnFailure is set, a
 * failure switches to a stopping pass that walks the children from the first, stopping each one
 * that can stop, and then reports Fail. Child progress and status messages are passed on with the
 * child's name as a prefix, and listIndex returns to 0 whenever the sequence stops.
 */
namespace EvroRia.Extensions.SharedProcedures
{
    #region using...

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using EvroRia.Common;
    using EvroRia.Extensions.Properties;

    #endregion using...

    public class LinearSequencedSharedProcedure : SharedProcedureBase
    {
        #region constructors

        /// <summary>
        /// This overload makes a failing child abort the sequence.
        /// </summary>
        public LinearSequencedSharedProcedure(string name, string qualifier,
                    IEnumerable<SharedProcedureBase> sharedProcedures,
                    IEnumerable<DataItemCondition> preconditions, bool reportProgress)
            : this(name, qualifier, sharedProcedures, preconditions, true, reportProgress)
        {
            // empty ctor
        }

        /// <summary>
        /// The children are copied into a private list, so later changes to the passed sequence
        /// have no effect; the device list is also fixed here as the distinct union of the
        /// children's lists.
        /// </summary>
        public LinearSequencedSharedProcedure(string name, string qualifier,
                    IEnumerable<SharedProcedureBase> sharedProcedures,
                    IEnumerable<DataItemCondition> preconditions, bool abortOnFailure, bool reportProgress)
            : base(name, qualifier, preconditions)
        {
            sharedProceduresList = new List<SharedProcedureBase>(sharedProcedures);
            sharedProceduresList.ForEach(sp => RegisterEvents(true, sp));

            this.supportedDevices = sharedProceduresList
                .SelectMany(x => x.SupportedDevices)
                .Distinct()
                .ToList()
                .AsReadOnly();

            this.reportProgress = reportProgress;

            if (this.reportProgress)
            {
                // With progress reporting on, each child has LoggingSilenced set, and its progress
                // is reported again below with its name in front.
                sharedProceduresList.ForEach(sp => sp.LoggingSilenced = true);
            }

            this.abortOnFailure = abortOnFailure;
        }

        #endregion constructors

        #region properties

        public override ICollection<string> SupportedDevices
        {
            get
            {
                return supportedDevices;
            }
        }

        public override bool CanStart
        {
            get
            {
                // The sequence can start only when it is stopped and every child, not just the
                // first, reports that it can start.
                return (base.CanStart && State == State.Stopped &&
                        sharedProceduresList.All(sp => sp.CanStart));
            }
        }

        public override bool CanStop
        {
            get
            {
                // Stopping is possible only while the sequence runs, and only if the child at
                // listIndex can stop right now.
                return (State != State.Stopped && CurrentProcedure.CanStop);
            }
        }

        public override ResultSource ResultSource
        {
            get
            {
                // The sequence's pass or fail result arrives with StopComplete; the StartComplete
                // raised in childProcedure_StartComplete carries no result.
                return ResultSource.FromStopComplete;
            }
        }

        private SharedProcedureBase CurrentProcedure
        {
            get
            {
                return sharedProceduresList[listIndex];
            }
        }

        #endregion properties

        #region methods

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Unsubscribing sits in the try and the base call in the finally, so base
                    // disposal runs even if unsubscribing throws.
                    sharedProceduresList.ForEach(sp => RegisterEvents(false, sp));
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private void RegisterEvents(bool register, SharedProcedureBase childProcedure)
        {
            if (register)
            {
                childProcedure.StartComplete += childProcedure_StartComplete;
                childProcedure.StopComplete += childProcedure_StopComplete;
                childProcedure.EnabledChanged	+= this.childProcedure_EnabledChanged;
                childProcedure.ProgressReport += childProcedure_ProgressReport;
                childProcedure.StatusReport += childProcedure_StatusReport;
            }
            else
            {
                childProcedure.StartComplete -= childProcedure_StartComplete;
                childProcedure.StopComplete -= childProcedure_StopComplete;
                childProcedure.EnabledChanged	-= this.childProcedure_EnabledChanged;
                childProcedure.ProgressReport -= childProcedure_ProgressReport;
                childProcedure.StatusReport -= childProcedure_StatusReport;
            }
        }

        protected override void UpdateReferences()
        {
            // empty
        }

        protected override void GetProcedureStatus()
        {
            // While the sequence runs, status comes from the active child.
            if (State != State.Stopped)
            {
                CurrentProcedure.UpdateProcedureStatus();
            }
            else
            {
                base.GetProcedureStatus();
            }
        }

        private void childProcedure_ProgressReport(object sender, ProgressReportEventArgs e)
        {
            if (reportProgress)
            {
                // The message format is "[child name] message".
                ReportProgress(string.Format(CultureInfo.InvariantCulture,
                                                "[{0}] {1}", ((SharedProcedureBase)sender).Name, e.Message),
                                                true);
            }
        }

        private void childProcedure_StatusReport(object sender, StatusReportEventArgs e)
        {
            // Status reports are passed on whether or not progress reporting is on, with the same
            // "[child name] message" prefix and the child's checkmark state.
            StatusReportEventArgs args = new StatusReportEventArgs(string.Format(CultureInfo.InvariantCulture,
                                                                                "[{0}] {1}",
                                                                                ((SharedProcedureBase)sender).Name,
                                                                                e.Message),
                                                                        e.CheckmarkState);
            OnStatusReport(args);
        }

        private void childProcedure_EnabledChanged(object sender, EventArgs e)
        {
        	OnEnabledChanged(e);
        }

        protected override void StartInternal()
        {
            // Starting stays set until the first child's StartComplete, which moves the sequence
            // to Started and raises this procedure's own StartComplete once.
            State = State.Starting;

            StartNextProcedure();
        }

        private void StartNextProcedure()
        {
            if (reportProgress)
            {
                ReportProgress(string.Format(CultureInfo.InvariantCulture, "[{0}]", CurrentProcedure.Name), true);
            }
            // EnabledChanged is raised on each step, because CanStart and CanStop depend on the
            // child at listIndex.
            OnEnabledChanged(new EventArgs());
            try
            {
                CurrentProcedure.Start();
            }
            catch (Exception ex)
            {
                // An exception from a child's Start is wrapped with that child's name and passed
                // up to the caller.
                throw new SharedProcedureException(string.Format(CultureInfo.InvariantCulture, "Unable to start shared procedure: " +
                        "{0}", CurrentProcedure.Name), ex);
            }
        }

        protected override void StopInternal()
        {
            State = State.Stopping;

            StopNextProcedure();
        }

        /// <summary>
        /// Stops the child at listIndex if it can stop, then waits for its StopComplete. Otherwise
        /// it moves on at once through HandleProcedureStop, so children that can't stop are passed
        /// over recursively.
        /// </summary>
        private void StopNextProcedure()
        {
            OnEnabledChanged(new EventArgs());
            if (CurrentProcedure.CanStop)
            {
                try
                {
                    CurrentProcedure.Stop();
                }
                catch (Exception ex)
                {
                    throw new SharedProcedureException(string.Format(CultureInfo.InvariantCulture, "Unable to stop shared procedure: " +
                            "{0}", CurrentProcedure.Name), ex);
                }
            }
            else
            {
                HandleProcedureStop();
            }
        }

        private void HandleProcedureStop()
        {
            // Example with three children: a stopping pass from index 0 visits 0, 1 and 2, then
            // resets to 0, sets Stopped and raises StopComplete with the current Result.
            if (listIndex < (sharedProceduresList.Count - 1))
            {
                ++listIndex;

                StopNextProcedure();
            }
            else
            {
                listIndex = 0;
                State = State.Stopped;
                if(reportProgress)
                {
                    ReportProgress(Resources.SharedProc_Stopped, true);
                }
                OnStopComplete(new PassFailResultEventArgs(Result, null));
            }
        }

        /// <summary>
        /// Moves on after a Pass, or after a Fail when failures don't abort. After the last child
        /// the sequence sets Result to Pass, so with abortOnFailure off an earlier child's Fail
        /// does not change the outcome. With abortOnFailure on, a Fail records Fail, rewinds to the
        /// first child and starts the stopping pass.
        /// </summary>
        void HandleProcedureCompletion(Result result)
        {
            if(result == Result.Pass || !abortOnFailure)
            {
                if (listIndex < (sharedProceduresList.Count-1))
                {
                    ++listIndex;

                    StartNextProcedure();
                }
                else
                {
                    listIndex = 0;
                    Result = Result.Pass;
                    State = State.Stopped;
                    if (reportProgress)
                    {
                        ReportProgress(Resources.SharedProc_CompletePass, true);
                    }
                    OnStopComplete(new PassFailResultEventArgs(Result, null));
                }
            }
            else
            {
                Result = Result.Fail;
                listIndex = 0;
                StopInternal();
            }
        }

        void childProcedure_StartComplete(object sender, PassFailResultEventArgs e)
        {
            // Events from any child other than the active one are ignored, including late events
            // from children already passed.
            if (sender == CurrentProcedure)
            {
                if (State == State.Starting)
                {
                    State = State.Started;
                    OnStartComplete(new PassFailResultEventArgs(null));
                }

                // A FromStartComplete child completes here on both Pass and Fail. Any other (not FromStopComplete)
                // child completes here only on Fail. In every other case completion waits for the
                // child's StopComplete.
                if ((e.Result == Result.Pass && CurrentProcedure.ResultSource == ResultSource.FromStartComplete) ||
                    (e.Result == Result.Fail && CurrentProcedure.ResultSource != ResultSource.FromStopComplete))
                {
                    HandleProcedureCompletion(e.Result);
                }
            }
        }

        void childProcedure_StopComplete(object sender, PassFailResultEventArgs e)
        {
            if (sender == CurrentProcedure)
            {
                // StopComplete while Started means the child finished on its own. While Stopping
                // it means a requested stop has ended, and the stopping pass goes on. In any other
                // state it is ignored.
                switch (State)
                {
                    case State.Started:
                        // FromStartComplete children were already handled in StartComplete, so their
                        // StopComplete is not counted a second time.
                        if (CurrentProcedure.ResultSource != ResultSource.FromStartComplete)
                        {
                            HandleProcedureCompletion(e.Result);
                        }
                        break;
                    case State.Stopping:
                        HandleProcedureStop();
                        break;
                    default:
                        break;
                }
            }
        }

        #endregion methods

        #region fields

        readonly List<SharedProcedureBase> sharedProceduresList;

        /// <summary>
        /// Position of the active child; it is set back to 0 each time the sequence ends.
        /// </summary>
        int listIndex;
        bool reportProgress;
        bool abortOnFailure;

        readonly ICollection<string> supportedDevices;	// to save unnecessary computation

        #endregion fields
    }
}
