/*
 * Runs a troubleshooting task that shows one cached Topic in the provider's viewer and lets the
 * user follow its pages until finishing or cancelling. A private state machine guards the cycle
 * Ready → Running → Finished → Ready, and SetCurrentState raises Start, StatusChanged and Finish
 * as the state moves. StartTask must come first: it claims the static CurrentTask slot, subscribes
 * to control and viewer events, and navigates to the topic. StopTask is reached through the Finish
 * or Cancel buttons or through Abort. It unsubscribes, releases the slot, blanks the viewer and
 * returns to Ready, so the same instance can be started again.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using EvroRia.Interfaces;

namespace EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Dita
{
    internal sealed class DitaTask : ITroubleshootingTask
    {
        /// <summary>
        /// Only the transitions Ready → Running, Running → Finished and Finished → Ready are
        /// accepted; SetCurrentState throws for any other move.
        /// </summary>
        private enum State
        {
            Ready,
            Running,
            Finished
        }

        private readonly DitaProvider provider;
        private readonly XElement topic;
        private State state = State.Ready;
        /// <summary>
        /// Holds a value only between StartTask and StopTask; it is null otherwise.
        /// </summary>
        private ITroubleshootingControls controls;
        private string status;

        internal XElement CacheTopicElement
        {
            get
            {
                return this.topic;
            }
        }

        public DitaTask(XElement element, TroubleshootingTask task, DitaProvider provider)
        {
            this.Task = task;
            this.provider = provider;

            // An Entry is resolved to the Topic named by its topicid. Single throws if zero or
            // several Topic elements match.
            if (element.Name.LocalName == "Entry")
            {
                XAttribute topicIdAttr = element.Attribute("topicid");
                if (topicIdAttr == null)
                {
                    throw new InvalidOperationException("topicId attribute was not present");
                }

                element =
                    element.Document.Descendants("Topic")
                    .Where(topic => topic.Attributes("id").Any(x => x.Value == topicIdAttr.Value))
                    .Single();
            }

            // After resolution, any element other than a Topic is rejected, so topic is never null
            // once construction succeeds.
            if (element.Name.LocalName == "Topic")
            {
                this.topic = element;
            }
            else
            {
                throw new InvalidOperationException("element is not 'Topic'");
            }
        }

        /// <summary>
        /// Static, so it is shared by every DitaTask; while one task is running, StartTask on any
        /// other instance throws.
        /// </summary>
        public static ITroubleshootingTask CurrentTask
        {
            get;
            private set;
        }

        private void SetCurrentState(State value, TroubleshootingReturnCode? returnCode)
        {
            // Requesting the current state is a no-op that raises no events.
            if (state != value)
            {
                string statusDetails = string.Empty;
                string statusText = string.Empty;

                switch (value)
                {
                    case State.Running:

                        if (state != State.Ready)
                        {
                            throw new InvalidOperationException("Can only go to State.Running from State.Ready.");
                        }

                        statusText = Name;
                        break;

                    case State.Finished:

                        if (state != State.Running)
                        {
                            throw new InvalidOperationException("Can only go to State.Finished from State.Running.");
                        }

                        // Value is read only for Finished; the Running and Ready callers pass null
                        // and never reach this line.
                        switch (returnCode.Value)
                        {
                            case TroubleshootingReturnCode.Success:
                                statusDetails = "Completed successfully.";
                                break;

                            case TroubleshootingReturnCode.Cancelled:
                                statusDetails = "Cancelled by user.";
                                break;

                            case TroubleshootingReturnCode.Aborted:
                                // Aborted is the only outcome that sets status text. The other
                                // outcomes leave it empty, so Status is cleared.
                                statusText = "Aborting...";
                                statusDetails = "Aborted by provider.";
                                break;

                            case TroubleshootingReturnCode.UnknownError:
                                throw new InvalidOperationException("Task does not support this return code.");
                        }

                        break;

                    case State.Ready:

                        if (state != State.Finished)
                        {
                            throw new InvalidOperationException("Can only go to State.Ready from State.Finished.");
                        }

                        break;
                }

                state = value;

                // Start is raised after the state is stored, so handlers already see InProgress as
                // true.
                if (state == State.Running)
                {
                    OnStart(EventArgs.Empty);
                }

                // Status is set on every transition. Running shows the task Name, Finished shows
                // an empty string or "Aborting...", and Ready clears it. An abort therefore shows
                // "Aborting..." only until StopTask moves the task to Ready.
                Status = statusText;

                // Finish is raised after Status is updated, and while CurrentTask still refers to
                // this task.
                if (state == State.Finished)
                {
                    OnFinish(new TroubleshootingTaskFinishEventArgs(returnCode.Value, statusDetails));
                }
            }
        }

        public void StartTask(ITroubleshootingControls controls)
        {
            // The checks run in a fixed order: running state first, then null controls, then
            // another active task. A second call on a running task reports "already in progress"
            // even when controls is null.
            if (state != State.Ready)
            {
                throw new InvalidOperationException("The task is already in progress");
            }

            if (controls == null)
            {
                throw new ArgumentNullException("controls", "A valid instance of controls must be specified");
            }

            if (CurrentTask != null)
            {
                throw new InvalidOperationException("A task is already in progress.");
            }

            DitaTask.CurrentTask = this;
            this.controls = controls;

            // All buttons are disabled during setup. Only Cancel is enabled once the task is
            // Running.
            this.controls.SetControls(TroubleshootingControlMode.All, TroubleshootingButtons.None);
            this.controls.Back += this.OnBack;
            this.controls.Cancel += this.OnCancel;
            this.controls.Finish += this.OnFinish;

            // Clearing history keeps Back from returning to pages left over from an earlier task.
            this.provider.Viewer.ClearHistory();
            this.provider.Viewer.NavigateTo(DitaCache.ToHtmlPage(this.topic, Provider.Language));
            // Subscribed after the initial navigation and while still Ready. OnPageChanged throws
            // for any event that arrives outside the Running state.
            this.provider.Viewer.PageChanged += this.OnPageChanged;

            SetCurrentState(State.Running, default(TroubleshootingReturnCode?));

            this.controls.SetControls(TroubleshootingControlMode.All, TroubleshootingButtons.Cancel);
        }

        public void StopTask(TroubleshootingReturnCode returnCode)
        {
            // Abort, Finish and Cancel all route here, so each of them throws if the task is not
            // running.
            if (state != State.Running)
            {
                throw new InvalidOperationException("The task must be running before it can be stopped");
            }

            // Handlers are detached before Finish is raised, so Finish listeners cannot trigger
            // button callbacks back into this task.
            this.controls.SetControls(TroubleshootingControlMode.All, TroubleshootingButtons.None);
            this.controls.Back -= this.OnBack;
            this.controls.Cancel -= this.OnCancel;
            this.controls.Finish -= this.OnFinish;

            this.provider.Viewer.PageChanged -= this.OnPageChanged;
            this.controls = null;

            SetCurrentState(State.Finished, returnCode);
            // The slot is released only after Finish handlers have run.
            DitaTask.CurrentTask = null;

            this.provider.Viewer.NavigateToBlank();
            // Returning to Ready lets StartTask be called again on this instance; it also clears
            // Status.
            SetCurrentState(State.Ready, default(TroubleshootingReturnCode?));
        }

        private void OnBack(object sender, EventArgs e)
        {
            this.provider.Viewer.NavigateBack();
        }

        /// <summary>
        /// This overload handles the controls' Finish button. The overload taking
        /// TroubleshootingTaskFinishEventArgs raises this task's own Finish event.
        /// </summary>
        private void OnFinish(object sender, EventArgs e)
        {
            StopTask(TroubleshootingReturnCode.Success);
        }

        private void OnCancel(object sender, EventArgs e)
        {
            StopTask(TroubleshootingReturnCode.Cancelled);
        }

        #region ITroubleshootingTask Members

        public TroubleshootingTask Task
        {
            get;
            private set;
        }

        public TroubleshootingType Type
        {
            get
            {
                return TroubleshootingType.Other;
            }
        }

        public string Identifier
        {
            get
            {
                return this.topic.Attribute("id").Value;
            }
        }

        public string Name
        {
            get
            {
                return this.topic.Attribute("title").Value;
            }
        }

        public string Status
        {
            get
            {
                return status;
            }
            private set
            {
                // StatusChanged fires only when the text actually changes, so repeated identical
                // breadcrumbs raise nothing.
                if (status != value)
                {
                    status = value;
                    OnStatusChanged(EventArgs.Empty);
                }
            }
        }

        public ITroubleshootingProvider Provider
        {
            get
            {
                return this.provider;
            }
        }

        public event EventHandler Start;
        public event EventHandler StatusChanged;

        private void OnStatusChanged(EventArgs args)
        {
            if (StatusChanged != null)
            {
                StatusChanged(this, args);
            }
        }

        public event EventHandler<TroubleshootingTaskFinishEventArgs> Finish;

        private void OnFinish(TroubleshootingTaskFinishEventArgs args)
        {
            if (Finish != null)
            {
                Finish(this, args);
            }
        }

        public bool InProgress
        {
            get
            {
                return (state == State.Running);
            }
        }

        public void Abort()
        {
            StopTask(TroubleshootingReturnCode.Aborted);
        }

        private void OnStart(EventArgs args)
        {
            if (Start != null)
            {
                Start(this, args);
            }
        }

        #endregion

        private void OnPageChanged(object sender, EventArgs e)
        {
            if (state != State.Running)
            {
                throw new InvalidOperationException("Event is not supported in current task state.");
            }

            // While running, the status text follows the viewer's breadcrumb summary for the
            // current page.
            this.Status = this.provider.Viewer.BreadCrumbSummary;
            
            // Back is offered only when the viewer has history to return to, and Cancel stays
            // available on every page.
            if (this.provider.Viewer.CanGoBack)
            {
                controls.SetControls(TroubleshootingControlMode.All, TroubleshootingButtons.Cancel | TroubleshootingButtons.Back);
            }
            else
            {
                controls.SetControls(TroubleshootingControlMode.All, TroubleshootingButtons.Cancel);
            }
        }
    }
}
