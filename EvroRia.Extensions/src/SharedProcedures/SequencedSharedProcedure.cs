/*
 * Runs a list of child shared procedures as a single procedure. When callElementsAsynchronously is
 * true, the children run one at a time: listIndex points at the current child, and each passing
 * StartComplete or StopComplete moves to the next one. When it is false, every child is started or
 * stopped in one loop and the results arrive later. In both modes, each child result is added to a
 * per-run list, and the sequence completes once that list's count equals the number of children.
 * Child progress and status messages are re-raised with the child's name as a prefix. State must
 * be set to Starting or Stopping before any child is called, because the completion handlers check
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using EvroRia.Common;

namespace EvroRia.Extensions.SharedProcedures
{
    /// <summary>
    /// SequencedProcedure class.
    /// </summary>
    public class SequencedSharedProcedure : SharedProcedureBase
    {
        #region "other non-static fields"
        /// <summary>
        /// One entry per StartComplete received from a child during the current run; once its count
        /// equals the child count, the sequence is marked Started.
        /// </summary>
        private readonly List<PassFailResultEventArgs> sharedProceduresListStartResults;
        /// <summary>
        /// One entry per child that finished stopping or was recorded as unable to stop;
        /// InternalStopServiceComplete checks both its count and its results.
        /// </summary>
        private readonly List<PassFailResultEventArgs> sharedProceduresListStopResults;
        /// <summary>
        /// The children in run order; in one-at-a-time mode this order decides which child starts
        /// or stops next.
        /// </summary>
        private readonly List<SharedProcedureBase> sharedProceduresList;
        private readonly bool callElementsAsynchronously;
        /// <summary>
        /// Position of the current child in asynchronous mode. It is reset to 0 when a run
        /// completes or a child fails to start.
        /// </summary>
        private int listIndex = 0;
        /// <summary>
        /// Built once in the constructor from the children's lists, so later changes to a child's
        /// list are not seen here.
        /// </summary>
        private readonly ICollection<string> supportedDevices;
        #endregion

        #region "other non-static properties"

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
                // Every child must be able to start; All returns true for an empty list.
                return sharedProceduresList.All(sp => sp.CanStart);
            }
        }

        public override bool CanStop
        {
            get
            {
                // One stoppable child is enough; Any returns false for an empty list.
                return sharedProceduresList.Any(sp => sp.CanStop);
            }
        }

        #endregion

        #region "Constructor and destructor"

        /// <summary>
        /// Initializes a new instance of the SequencedProcedure class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="qualifier">The qualifier.</param>
        /// <param name="callElementsAsynchronously">Indicates whether to call start procedure synchronously or asynchronously.</param>
        /// <param name="sharedProcedures">List of shared procedures.</param>
        public SequencedSharedProcedure(string name, string qualifier, bool callElementsAsynchronously, IEnumerable<SharedProcedureBase> sharedProcedures) : base(name, qualifier)
        {
            // The input is copied, so later changes to the caller's collection do not change the
            // order or count used here.
            this.sharedProceduresList = new List<SharedProcedureBase>(sharedProcedures);
            // Handlers are attached for each child here; Dispose detaches the same set.
            this.sharedProceduresList.ForEach(sp => RegisterEvents(true, sp));
            this.sharedProceduresListStartResults = new List<PassFailResultEventArgs>();
            this.sharedProceduresListStopResults = new List<PassFailResultEventArgs>();
            this.callElementsAsynchronously = callElementsAsynchronously;
            // Flattens every child's devices and removes duplicates, e.g. children with {A,B} and
            // {B,C} give {A,B,C}.
            this.supportedDevices = sharedProceduresList.SelectMany(x => x.SupportedDevices).Distinct().ToList().AsReadOnly();
        }

        #endregion

        #region "non-static methods"

        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Only detaches handlers from the children so they stop calling back into this
                    // instance; the children are not disposed here.
                    this.sharedProceduresList.ForEach(x => RegisterEvents(false, x));
                }
            }
            finally
            {
                // Base disposal still runs if detaching a handler throws.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Adds or removes all five child handlers in matching pairs, so the register and
        /// unregister calls stay symmetric.
        /// </summary>
        private void RegisterEvents(bool register, SharedProcedureBase sharedProcedure)
        {
            if (register)
            {
                sharedProcedure.StartComplete += OnProcedureStartComplete;
                sharedProcedure.StopComplete += OnProcedureStopComplete;
                sharedProcedure.EnabledChanged += OnProcedureEnabledChanged;
                sharedProcedure.ProgressReport += OnItemProgressReport;
                sharedProcedure.StatusReport += OnItemStatusReport;
            }
            else
            {
                sharedProcedure.StartComplete -= OnProcedureStartComplete;
                sharedProcedure.StopComplete -= OnProcedureStopComplete;
                sharedProcedure.EnabledChanged -= OnProcedureEnabledChanged;
                sharedProcedure.ProgressReport -= OnItemProgressReport;
                sharedProcedure.StatusReport -= OnItemStatusReport;
            }
        }

        protected override void UpdateReferences()
        {
            // Do nothing.
        }

        /// <summary>
        /// Called by both StartInternal and StopInternal, so the completion counts only include
        /// results from the current run.
        /// </summary>
        private void ResetResults()
        {
            sharedProceduresListStartResults.Clear();
            sharedProceduresListStopResults.Clear();
        }

        private void OnItemProgressReport(object sender, ProgressReportEventArgs e)
        {
            // Prefixes the child's name in brackets, so child "Pump" reporting "Ready" becomes
            // "[Pump] Ready"; the sender must be a SharedProcedureBase, or the cast throws.
            ProgressReportEventArgs progressEventArgs = new ProgressReportEventArgs(string.Format(CultureInfo.InvariantCulture, "[{0}] {1}", ((SharedProcedureBase)sender).Name, e.Message));
            base.OnProgressReport(progressEventArgs);
        }

        private void OnItemStatusReport(object sender, StatusReportEventArgs e)
        {
            // Uses the same name prefix as progress reports and passes the child's checkmark state
            // through unchanged.
            StatusReportEventArgs statusEventArgs = new StatusReportEventArgs(string.Format(CultureInfo.InvariantCulture, "[{0}] {1}", ((SharedProcedureBase)sender).Name, e.Message), e.CheckmarkState);
            base.OnStatusReport(statusEventArgs);
        }

        protected override void StartInternal()
        {
            // State must be Starting before any child starts, because OnProcedureStartComplete only
            // advances the chain while Starting. Results are cleared so the counts reflect this
            // run only.
            base.State = State.Starting;
            ResetResults();
            RunProcedures();
        }

        /// <summary>
        /// In one-at-a-time mode, only the child at listIndex is started, and the next start
        /// happens in OnProcedureStartComplete. Otherwise, Start is called on every child in turn
        /// without waiting for any result.
        /// </summary>
        private void RunProcedures()
        {
            SharedProcedureBase procedureBeingStarted = null;

            try
            {
                if (callElementsAsynchronously)
                {
                    procedureBeingStarted = sharedProceduresList[listIndex];
                    procedureBeingStarted.Start();
                }
                else
                {
                    foreach (SharedProcedureBase procedure in sharedProceduresList)
                    {
                        procedureBeingStarted = procedure;
                        procedureBeingStarted.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps the failure in an exception that names the child whose Start threw.
                throw new SharedProcedureException(string.Format(CultureInfo.InvariantCulture, "Unable to start shared procedure: {0}", procedureBeingStarted.Name), ex);
            }
        }

        protected override void StopInternal()
        {
            // State must be Stopping before stopping begins, because OnProcedureStopComplete only
            // advances the chain while Stopping.
            base.State = State.Stopping;
            ResetResults();
            StopProcedures();
        }

        /// <summary>
        /// Mirrors RunProcedures for stopping. A child that cannot stop is recorded as a Pass with
        /// a NotSupportedException, so it still counts toward completion without ever sending
        /// StopComplete.
        /// </summary>
        private void StopProcedures()
        {
            SharedProcedureBase procedureBeingStopped = null;

            try
            {
                if (callElementsAsynchronously)
                {
                    // listIndex is used as it stands, so stopping continues from whichever child
                    // the index currently points at.
                    procedureBeingStopped = sharedProceduresList[listIndex];

                    // A child already Stopping is skipped without recording a result.
                    if (procedureBeingStopped.State != State.Stopping)
                    {
                        if (procedureBeingStopped.CanStop == true)
                        {
                            procedureBeingStopped.Stop();
                        }
                        else
                        {
                            // Recording a Pass here lets InternalStopServiceComplete report
                            // overall success when the only problem was a child that could not
                            // stop.
                            sharedProceduresListStopResults.Add(new PassFailResultEventArgs(Result.Pass, new NotSupportedException("Procedure not run")));

                            // With three children and listIndex 1, the index moves to 2 and the
                            // method recurses; at index 2 (the last one) the else branch finishes
                            // the sequence.
                            if (listIndex < (sharedProceduresList.Count - 1))
                            {
                                listIndex++;
                                StopProcedures();
                            }
                            else
                            {
                                // No StopComplete will come for this last child, so the sequence
                                // finishes here directly, and the index is reset for the next run.
                                base.State = State.Stopped;
                                listIndex = 0;
                                InternalStopServiceComplete();
                            }
                        }
                    }
                    else
                    {
                        if (listIndex < (sharedProceduresList.Count - 1))
                        {
                            listIndex++;
                            StopProcedures();
                        }
                    }
                }
                else
                {
                    foreach (SharedProcedureBase procedure in sharedProceduresList)
                    {
                        procedureBeingStopped = procedure;

                        if (procedure.State != State.Stopping)
                        {
                            if (procedure.CanStop == true)
                            {
                                procedure.Stop();
                            }
                            else
                            {
                                sharedProceduresListStopResults.Add(new PassFailResultEventArgs(Result.Pass, new NotSupportedException("Not run")));
                            }
                        }
                    }

                    // Children that cannot stop send no StopComplete, so when their results come
                    // last the sequence finishes here.
                    if (base.State == State.Stopping && sharedProceduresListStopResults.Count == sharedProceduresList.Count)
                    {
                        base.State = State.Stopped;
                        InternalStopServiceComplete();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new SharedProcedureException(string.Format(CultureInfo.InvariantCulture, "Unable to stop shared procedure: {0}", procedureBeingStopped.Name), ex);
            }
        }

        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Details of the result.</param>
        private void OnProcedureStartComplete(object sender, PassFailResultEventArgs e)
        {
            // Every result is recorded, pass or fail, before the state is checked.
            this.sharedProceduresListStartResults.Add(e);

            if (e.Result == Result.Pass)
            {
                // With three children in one-at-a-time mode: a pass at index 0 starts child 1, a
                // pass at index 1 starts child 2, and a pass at index 2 falls through to the count
                // check.
                if ((base.State == State.Starting) && (this.callElementsAsynchronously == true) && (this.listIndex<(this.sharedProceduresList.Count-1)))
                {
                    this.listIndex++;
                    this.RunProcedures();
                }
                else
                {
                    // if all items have returned results then go to the done state.
                    if ((base.State == State.Starting) && (this.sharedProceduresListStartResults.Count == this.sharedProceduresList.Count))
                    {
                        // Finishes only when one result per child has arrived and none has failed
                        // (a failure left Starting). The last child's event args are forwarded.
                        base.State = State.Started;
                        this.listIndex = 0;
                        base.OnStartComplete(e);
                    }
                }
            }
            else
            {
                // A failed child returns the sequence to Stopped without raising StartComplete, and
                // later children are not started. The next run begins at the first child.
                base.State = State.Stopped;
                this.listIndex = 0;
            }
        }

        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Details of the result.</param>
        private void OnProcedureStopComplete(object sender, PassFailResultEventArgs e)
        {
            // Increment the list result counter.
            this.sharedProceduresListStopResults.Add(e);

            // In one-at-a-time mode, a child's StopComplete moves on to stop the next child.
            // Otherwise, the sequence waits until one result per child has been recorded.
            if ((base.State == State.Stopping) && (this.callElementsAsynchronously == true) && (this.listIndex < (this.sharedProceduresList.Count -1)))
            {
                this.listIndex++;
                this.StopProcedures();
 
            }
            else if (this.sharedProceduresListStopResults.Count == this.sharedProceduresList.Count)
            {
                // If all items have returned results then go to the done state.
                base.State = State.Stopped;
                listIndex = 0;
                // Raised only once every child has reported, so InternalStopServiceComplete always
                // sees a full result list from this path.
                InternalStopServiceComplete();
            }
        }

        private void OnProcedureEnabledChanged(object sender, EventArgs e)
        {
            // A child's enabled change is re-raised unchanged from this sequence.
            base.OnEnabledChanged(e);
        }

        /// <summary>
        /// Key under which StopServiceComplete handlers are stored in the Events list; it is shared
        /// by every instance.
        /// </summary>
        private static readonly object EventStopServiceComplete = new object();

        public event EventHandler<PassFailResultEventArgs> StopServiceComplete
        {
            add
            {
                this.Events.AddHandler(EventStopServiceComplete, value);
            }

            remove
            {
                this.Events.RemoveHandler(EventStopServiceComplete, value);
            }
        }

        /// <summary>
        /// Builds a single Pass only when every recorded stop result passed and one exists per
        /// child; otherwise it builds a Fail with an InvalidOperationException. StopServiceComplete
        /// is raised first, then the base StopComplete, both with the same arguments.
        /// </summary>
        private void InternalStopServiceComplete()
        {
            PassFailResultEventArgs passFailEventArgs;

            if (sharedProceduresListStopResults.All(sp => sp.Result == Result.Pass)
                && this.sharedProceduresListStopResults.Count == this.sharedProceduresList.Count)
            {
                passFailEventArgs = new PassFailResultEventArgs(Result.Pass, null);
            }
            else
            {
                passFailEventArgs = new PassFailResultEventArgs(Result.Fail, new InvalidOperationException("One or more procedures failed."));
            }

            // The Events lookup yields null when no StopServiceComplete handler has been added,
            // which the next check handles.
            EventHandler<PassFailResultEventArgs> stopServiceCompleteEventHandler = (EventHandler<PassFailResultEventArgs>)this.Events[EventStopServiceComplete];

            if (stopServiceCompleteEventHandler != null)
            {
                stopServiceCompleteEventHandler(this, passFailEventArgs);
            }

            base.OnStopComplete(passFailEventArgs);
        }

        #endregion
    }
}
