/*
 * Runs one advanced diagnostics session inside a WinForms tab control. The parser loads stages,
 * and each stage becomes a StatementContainer appended to stageSequence; the host's Next, Back,
 * Cancel and Finish buttons are routed to OnNext, OnBack, OnCancel and OnFinish, which move
 * through that list. The state field records whether the session is running, verifying, reviewing
 * earlier stages, finishing or cancelling, and SetState turns it into the Status text the host
 * displays. StartTroubleshooting must come first: it subscribes the buttons, creates the stage
 * list, executive and tab control, then NewDiagnosis shows an about page or advances to the first
 * stage. RaiseFinish records the result, tears the session down and raises Finish.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using EvroRia.Common;
using EvroRia.Common.Status;
using EvroRia.Interfaces;
using EvroRia.Windows.Forms;

using SapiLayer1;
using EvroRia.Adr.SnapshotStep;
using EvroRia.Collections;
using EvroRia.Utilities;

namespace EvroRia.Adr
{
    /// <summary>
    /// Statement containers are built with this instance, so stages reach the executive, parser and
    /// snapshot methods through it.
    /// </summary>
    sealed class Mediator : ITroubleshootingTask, IProvideHtml, IExecutiveProvider, IDisposable
    {
        /// <summary>
        /// Index into stageSequence of the stage on screen; -1 before the first stage is added and
        /// after RaiseFinish.
        /// </summary>
        int currentStageIndex;
        TroubleshootingProvider provider;
        Parser parser;
        Executive executive;
        /// <summary>
        /// Status returns text followed by this value, so the host always sees the leading label.
        /// </summary>
        string status = readyStatus;
        string text = " Advanced Diagnostics ";
        event EventHandler start;
        event EventHandler statusChanged;
        event EventHandler<TroubleshootingTaskFinishEventArgs> finish;
        /// <summary>
        /// Non-null only while a snapshot step is recording; IsSnapshotBeingRecorded reads nothing
        /// else.
        /// </summary>
        UIClass snapshotstepUI;
        /// <summary>
        /// Only stores its two collaborators; no UI, executive or stage list exists until
        /// StartTroubleshooting runs.
        /// </summary>
        public Mediator(Parser parser, TroubleshootingProvider provider)
        {
            if (parser == null)
            {
                throw new ArgumentNullException("parser", "Parser object must be specified");
            }
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }
            this.parser = parser;
            this.provider = provider;

        }

        /// <summary>
        /// The executive can raise this from another thread, so the stop is queued with BeginInvoke
        /// onto the thread that owns the provider control and runs after this handler returns.
        /// </summary>
        private void executive_StopTroubleshooting(object sender, UpdateEventArgs e)
        {
            string message = (string)e.Argument;
            StopTroubleshootingDelegate method = new StopTroubleshootingDelegate(StopTroubleshooting);
            provider.BeginInvoke(method, new object[] { message });
        }

        /// <summary>
        /// Stages in the order they were visited; the last one is the live stage, and the earlier
        /// ones are kept so Back can show them again in review.
        /// </summary>
        IList<StatementContainer> stageSequence;
        bool troubleshootingAborted = false;
        ITroubleshootingControls controls;
        TroubleshootingControls tControls;
        TabPage aboutPage;
        TabPage previousStepsReportPage;
        WebBrowser previousStepsReportBrowser;
        DiagnosisPage diagnosisPage;
        /// <summary>
        /// True until the first Next loads the starting stage, which lets an about page be shown
        /// before any stage exists.
        /// </summary>
        Boolean loadFirstStage;
        TabControl tabControl;
        Panel adfTypePanel;
        StatementContainer aboutStage;
        const string readyStatus = "Troubleshooting completed, abandoned, or not started";
        /// <summary>
        /// The setter hides the stage being left before moving, but only when the old index points
        /// at an existing stage; going from 2 to 3 with four stages hides stage 2, while going from
        /// -1 hides nothing.
        /// </summary>
        int CurrentStageIndex
        {
            get
            {
                return currentStageIndex;
            }
            set
            {
                if (currentStageIndex != -1 && currentStageIndex < stageSequence.Count)
                {
                    CurrentStage.HideStage();
                }
                currentStageIndex = value;
            }
        }


        public event EventHandler Start
        {
            add { start += value; }
            remove { start -= value; }
        }

        public event EventHandler StatusChanged
        {
            add { statusChanged += value; }
            remove { statusChanged -= value; }
        }

        public event EventHandler<TroubleshootingTaskFinishEventArgs> Finish
        {
            add { finish += value; }
            remove { finish -= value; }
        }

        private string taskName;
        private string taskDescription;

        private DiagnosisState state;

        string equipment;

        // Properties

        StatementContainer CurrentStage
        {
            // Returns null while the index is -1; otherwise it indexes stageSequence directly, so
            // the index must be in range.
            get
            {
                if (CurrentStageIndex < 0)
                {
                    return null;
                }
                return stageSequence[CurrentStageIndex];
            }
        }

        /// <summary>
        /// Takes one of three paths: load the first stage, step forward through stages already
        /// reviewed, or execute the live stage's next statement and act on its StageResult.
        /// </summary>
        void OnNext(object sender, EventArgs e)
        {
            // switch back to Diagnosis tab
            SetDiagnosisTab();

            try
            {

                if (loadFirstStage)
                {
                    loadFirstStage = false;
                    // An Immediate display result means the stage waits for no input, so Next is
                    // pressed again by recursion.
                    if (NewStage(null) == DisplayResult.Immediate)
                    {
                        OnNext(sender, e);
                    }
                }
                else if( InReviewingState ) 
                {
                    // Next button was pressed to advance back through previously entered results to confirm them.
                    do
                    {
                        // In review every stage reached has one before it, so Back stays
                        // available.
                        tControls.BackEnabled = true;
                        tControls.SetNext(true);

                        // The setter hides the stage being left before the index advances.
                        CurrentStageIndex += 1;

                        // if we pass the last one then execute current statement and switch out of review mode
                        if (IsCurrentStageLast)
                        {
                            // Reaching the last stage ends review, and the live state resumed
                            // depends on the review state: ReviewingRunning returns to Running,
                            // ReviewingVerify to Verifying.
                            if( state == DiagnosisState.ReviewingRunning)
                                SetState(DiagnosisState.Running);
                            else
                                SetState(DiagnosisState.Verifying);
                            CurrentStage.IsActive = true;
                            // A statement left InProgress was interrupted by Back while it ran, so
                            // it is executed again now that its stage is live.
                            if (CurrentStage.LastStatementResult == StatementResult.InProgress)
                            {
                                CurrentStage.ExecuteCurrentStatementInStage();
                            }
                        }

                        // A report stage is the end of the session, so Finish becomes available
                        // there.
                        if (stageSequence[CurrentStageIndex].UIContainer.Name == "DisplayReport")
                        {
                            tControls.SetFinish(true);
                        }

                        // The loop keeps stepping over stages that display Immediate and stops at
                        // the first one that waits for the user or at the last stage.
                        DisplayResult displayResult = ShowStageUI();
                        if (displayResult != DisplayResult.Immediate)
                            break;
                    }
                    while (!IsCurrentStageLast);

                }
                else
                {
                    executive.RestoreUnmarkedInstruments();

                    // Back is disabled only on the first stage, because there is nothing before
                    // it.
                    StageResult result = CurrentStage.ExecuteNextStatement();
                    tControls.BackEnabled = (CurrentStageIndex != 0);

                    switch (result)
                    {
                        case StageResult.InProgress:
                            break;

                        case StageResult.Feedback:
                            this.DisplayReport();
                            break;

                        case StageResult.FixCode:
                            // On FixCode, JumpToNext and Finished the current stage is left, so
                            // the engine is brought down from high idle first.
                            executive.StopEngineRunningHigh(this.Parser.Devices);
                            // The current session ends here and a session for the selected fault
                            // code starts.
                            ProcessFixCode();
                            break;

                        case StageResult.JumpToNext:
                            executive.StopEngineRunningHigh(this.Parser.Devices);
                            // The next stage is the one named by the current stage's Target; it is
                            // appended, and an Immediate stage advances again by recursion.
                            if (NewStage(CurrentStage.Target) == DisplayResult.Immediate)
                            {
                                OnNext(sender, e);
                            }
                            break;

                        case StageResult.Finished:
                            executive.StopEngineRunningHigh(this.Parser.Devices);
                            // Finishing from Verifying goes to Finishing, from any other state to
                            // FinishingRunning; SetStateForBack maps each back to the state it
                            // came from.
                            if (state == DiagnosisState.Verifying)
                            {
                                DisplayFeedBackForm(DiagnosisState.Finishing);
                            }
                            else
                            {
                                DisplayFeedBackForm(DiagnosisState.FinishingRunning);
                            }
                            break;

                        default:
                            throw new InvalidOperationException("Unknown stage result: " + result);
                    }
                }

            }
            catch (InvalidAdfException ex)
            {
                // A malformed diagnostic file aborts the session with an error message instead of
                // leaving it half advanced.
                HandleInvalidAdf(ex);
            }
        }

        private void SetDiagnosisTab()
        {
            // Switches only when both the page and the tab control exist and another tab is
            // selected.
            if (diagnosisPage != null && tabControl != null && tabControl.SelectedTab != diagnosisPage)
                tabControl.SelectedTab = diagnosisPage;
        }

        /// <summary>
        /// Steps back one stage at a time; only the live last stage gets ProcessBack, while earlier
        /// stages are simply shown again in review.
        /// </summary>
        void OnBack(object sender, EventArgs e)
        {

            if (tControls != null)
            {
                // switch back to Diagnosis tab
                SetDiagnosisTab();

                DisplayResult displayResult;

                do
                {
                    // Only the live last stage can be trivial, and a trivial stage is removed
                    // rather than kept for review.
                    bool deleteTrivial = false;
                    if (IsCurrentStageLast)
                    {
                        CurrentStage.ProcessBack();
                        deleteTrivial = CurrentStage.IsTrivial;
                    }
                    // The state changes before the stage list does, since it depends only on the
                    // old state and whether a stage is deleted.
                    SetStateForBack(deleteTrivial);

                    // This will cause the back button to go back to where 
                    // the user can record the reading rather than where the
                    // invariant is checked.
                    if (deleteTrivial)
                    {
                        XmlNode currentStage = parser.CurrentStage;
                        // Feedback forms and report displays are created by this class rather than
                        // loaded from the parser's stage, so the parser's statement is left alone
                        // for them.
                        if (currentStage != null && !(CurrentStage.CurrentStatement is FeedbackForm) && !(CurrentStage.CurrentStatement is EvroRia.Adr.DisplayReport))
                        {
                            parser.ResetCurrentStatement(currentStage);
                        }

                        // We can only delete the trivial stage once
                        // we have reseted the current statement, 
                        // this way there are no references to the
                        // data in the trivial stage and that data
                        // can be erased.
                        DeleteTrivialStage();

                    }
                    else
                    {
                        // The stage is kept: it is marked inactive, its control state is saved,
                        // and the index moves back, which SetStateForBack has turned into a review
                        // state.
                        CurrentStage.IsActive = false;
                        tControls.SaveState(CurrentStage);
                        CurrentStageIndex -= 1;
                    }

                    // Back is disabled on the first stage and while a feedback form is shown.
                    tControls.BackEnabled = (CurrentStageIndex != 0) && !(CurrentStage.CurrentStatement is FeedbackForm);
                    tControls.SetNext(true);

                    displayResult = ShowStageUI();
                }
                while (displayResult == DisplayResult.Immediate && CurrentStageIndex > 0);

                // If even stage 0 needs no input, there is nowhere to stop going back, so the
                // session moves forward again.
                if (displayResult == DisplayResult.Immediate)
                {
                    OnNext(sender, e);
                }
            }
        }

        /// <summary>
        /// Maps the state before Back to the state after it. A kept stage turns Running or
        /// CancelingRunning into ReviewingRunning, a deleted trivial stage leaves Running or
        /// Verifying unchanged, finishing and cancelling states return to their live state, and
        /// Ready throws.
        /// </summary>
        void SetStateForBack(bool deleteTrivial)
        {
            DiagnosisState newState = DiagnosisState.Ready;
            switch (state)
            {
                case DiagnosisState.Running:
                    newState = deleteTrivial ? DiagnosisState.Running : DiagnosisState.ReviewingRunning;
                    break;
                case DiagnosisState.Verifying:
                    newState = deleteTrivial ? DiagnosisState.Verifying : DiagnosisState.ReviewingVerify;
                    break;
                case DiagnosisState.Finishing:
                    newState = DiagnosisState.Verifying;
                    break;
                case DiagnosisState.FinishingRunning:
                    newState = DiagnosisState.Running;
                    break;
                case DiagnosisState.CancelingVerify:
                    newState = DiagnosisState.Verifying;
                    break;
                case DiagnosisState.CancelingRunning:
                    newState = deleteTrivial ? DiagnosisState.Running : DiagnosisState.ReviewingRunning;
                    break;
                case DiagnosisState.ReviewingRunning:
                    newState = DiagnosisState.ReviewingRunning;
                    break;
                case DiagnosisState.ReviewingVerify:
                    newState = DiagnosisState.ReviewingVerify;
                    break;
                default:
                    throw new InvalidOperationException("Cannot go back in state " + state.ToString());
            }

            SetState(newState);
        }

        /// <summary>
        /// Removes the live trivial stage, makes the previous stage current, and pops its last
        /// statement so that statement is shown again.
        /// </summary>
        void DeleteTrivialStage()
        {
            // clear the chart, or it will ref our StatementContainer
            this.DiagnosisPage.DestroyCurrentControl();

            // After RemoveAt the index equals Count, so the setter below skips HideStage; with
            // three stages at index 2, Count becomes 2, index 2 is not below 2, and the index
            // becomes 1.
            stageSequence.RemoveAt(CurrentStageIndex);
            CurrentStageIndex -= 1;
            CurrentStage.PopLastStatement();
        }


        void OnCancel(object sender, EventArgs e)
        {
            SetDiagnosisTab();
            try
            {
                // Checked before any cancel handling that could finish the session.
                this.Executive.CanDisconnect(NeedConnection.SnapshotEnd);
                // With no stage yet, or when the report is already displayed, Cancel ends the
                // session at once as a user cancellation.
                if (CurrentStageIndex < 0 || CurrentStage.StageResult == StageResult.Feedback)
                {
                    RaiseFinish(TroubleshootingReturnCode.UserCancellation);
                }
                else
                {
                    // Cancel goes to the last, live stage even during review, when an earlier
                    // stage is on screen.
                    stageSequence[stageSequence.Count - 1].ProcessCancel();
                    StopSnapshot();
                    executive.StopEngineRunningHigh(this.Parser.Devices);
                    executive.RestoreUnmarkedInstruments();

                    // The first Cancel in a live or review state shows a feedback form in a
                    // cancelling state; Cancel pressed while that form is up ends the session, as
                    // UserCancellation from CancelingRunning and as Success from Finishing,
                    // FinishingRunning or CancelingVerify.
                    switch (state)
                    {
                        case DiagnosisState.Running:
                        case DiagnosisState.ReviewingRunning:
                            DisplayFeedBackForm(DiagnosisState.CancelingRunning);
                            break;
                        case DiagnosisState.Verifying:
                        case DiagnosisState.ReviewingVerify:
                            DisplayFeedBackForm(DiagnosisState.CancelingVerify);
                            break;
                        case DiagnosisState.Finishing:
                        case DiagnosisState.FinishingRunning:
                        case DiagnosisState.CancelingVerify:
                            RaiseFinish(TroubleshootingReturnCode.Success);
                            break;
                        case DiagnosisState.CancelingRunning:
                            RaiseFinish(TroubleshootingReturnCode.UserCancellation);
                            break;
                        default:
                            throw new InvalidOperationException(
                                "this.state unexpected value: " + this.state.ToString());
                    }

                }
            }
            catch (InvalidAdfException ex)
            {
                HandleInvalidAdf(ex);
            }
        }


        void OnFinish(object sender, EventArgs e)
        {
            RaiseFinish(TroubleshootingReturnCode.Success);
        }

        /// <summary>
        /// The reporter is saved first so the report reads the data recorded so far; the previous
        /// steps tab is then removed, since the report stage now shows that data.
        /// </summary>
        void DisplayReport()
        {
            executive.Reporter.Save();
            AddStage();

            DisplayReport report = new DisplayReport(CurrentStage, executive.Reporter.XPathNavigable);
            CurrentStage.ExecuteStatement(report);
            tabControl.Controls.Remove(previousStepsReportPage);
        }

        /// <summary>
        /// The result is recorded and saved before the executive is finished and dropped, the
        /// stages and controls are released, the buttons are unsubscribed so later presses no
        /// longer reach this instance, and Finish is raised last.
        /// </summary>
        void RaiseFinish(TroubleshootingReturnCode returnCode)
        {
            // The stored value is the return code's name, for example "Success" or "Aborted".
            executive.Reporter.GetStatement("Result").AddValue(returnCode.ToString());
            executive.Reporter.Save();
            executive.FinishTroubleshooting();
            executive.StopTroubleshooting -= executive_StopTroubleshooting;
            // Executive returns null from here until the next StartTroubleshooting.
            executive = null;

            provider.Controls.Clear();
            SetState(DiagnosisState.Ready);
            // Ready is set and the index cleared while stageSequence still exists, so the setter
            // can still hide the stage on screen.
            CurrentStageIndex = -1;

            if (stageSequence != null)
            {
                foreach (StatementContainer stage in stageSequence)
                {
                    stage.HideStage();
                    stage.Dispose();
                }
                stageSequence = null;
            }

            if (diagnosisPage != null)
            {
                diagnosisPage.ShowControl(null);
                // The page dropped here is made anew for the next run: its chart stops following the channels.
                diagnosisPage.Dispose();
                diagnosisPage = null;
            }

            if (tControls != null)
            {
                tControls = null;
            }

            if (aboutStage != null)
            {
                aboutStage.Dispose();
            }

            if (controls != null)
            {
                controls.Finish -= OnFinish;
                controls.Cancel -= OnCancel;
                controls.Back -= OnBack;
                controls.Next -= OnNext;
                controls = null;
            }

            // Finish is raised after cleanup, so handlers already see the task as not in progress.
            if (finish != null)
            {
                finish(this, new TroubleshootingTaskFinishEventArgs(returnCode, "Finished"));
            }
        }


        /// <summary>
        /// Sets the new state before the form exists; Back is disabled in the two cancelling states
        /// and enabled in the finishing states, then the form is run as a new stage.
        /// </summary>
        void DisplayFeedBackForm(DiagnosisState state)
        {
            SetState(state);

            if (state == DiagnosisState.CancelingRunning || state == DiagnosisState.CancelingVerify)
            {
                tControls.BackEnabled = false;
            }
            else
            {
                tControls.BackEnabled = true;
            }

            AddStage();

            FeedbackForm feedbackForm = new FeedbackForm(CurrentStage);
            CurrentStage.ExecuteStatement(feedbackForm);
        }

        /// <summary>
        /// Puts the stage's container in the diagnosis page and repaints the tab control before the
        /// stage displays; callers check the returned result for Immediate.
        /// </summary>
        DisplayResult ShowStageUI()
        {
            this.DiagnosisPage.ShowControl(CurrentStage.UIContainer);
            tabControl.Update();
            CurrentStage.Display();
            return CurrentStage.DisplayResult;
        }

        /// <summary>
        /// Created on first use, and the tabs are then rebuilt with the diagnosis page first,
        /// followed by previous steps and about when they exist; after RaiseFinish clears it, the
        /// next access builds a new one.
        /// </summary>
        DiagnosisPage DiagnosisPage
        {
            get
            {
                if (diagnosisPage == null)
                {
                    diagnosisPage = new DiagnosisPage();
                    tabControl.Controls.Clear();
                    tabControl.Controls.Add(diagnosisPage);
                    if (previousStepsReportPage != null)
                        tabControl.Controls.Add(previousStepsReportPage);
                    if (aboutPage != null)
                        tabControl.Controls.Add(aboutPage);
                }
                return diagnosisPage;
            }
        }

        /// <summary>
        /// OnNext passes null when loading the first stage; Back becomes available once there is a
        /// stage before the new one.
        /// </summary>
        DisplayResult NewStage(string stageId)
        {
            parser.LoadStage(stageId);
            AddStage();
            if (CurrentStageIndex > 0)
            {
                tControls.BackEnabled = true;
            }
            return CurrentStage.ExecuteCurrentStatementInStage();
        }

        /// <summary>
        /// The new container is appended and made current, and the index setter hides the stage it
        /// replaces.
        /// </summary>
        void AddStage()
        {
            StatementContainer stage = new StatementContainer(this, tControls);
            stageSequence.Add(stage);
            CurrentStageIndex = stageSequence.Count - 1;

            ShowStageUI();
        }

        // public methods

        public void StartTroubleshooting(EquipmentType equipmentType, ITroubleshootingControls controls)
        {
            try
            {

                if (controls == null)
                {
                    throw new ArgumentNullException("controls");
                }
                // The button handlers are attached here and detached only in RaiseFinish.
                this.controls = controls;
                this.controls.Next += OnNext;
                this.controls.Back += OnBack;
                this.controls.Cancel += OnCancel;
                this.controls.Finish += OnFinish;

                equipment = equipmentType.Name;

                // The control wrapper and stage list must exist before NewDiagnosis, because
                // OnNext and the about stage use both.
                tControls = new TroubleshootingControls(this.controls);
                stageSequence = new List<StatementContainer>();
                CurrentStageIndex = -1;
                // Lets StopTroubleshooting finish this new session once.
                troubleshootingAborted = false;

                // A new executive and reporter are made for each session.
                executive = new Executive(new Reporter(this));
                executive.StopTroubleshooting += executive_StopTroubleshooting;

                // Running raises StatusChanged before Start is raised.
                SetState(DiagnosisState.Running);

                if (start != null)
                {
                    start(this, new EventArgs());
                }

                // The tab control is only made here; NewDiagnosis adds it to the provider.
                tabControl = new System.Windows.Forms.TabControl();
                tabControl.Dock = DockStyle.Fill;
                tabControl.SelectedIndexChanged += tabControl_SelectedIndexChanged;

                NewDiagnosis();
            }
            catch (InvalidAdfException ex)
            {
                HandleInvalidAdf(ex);
            }
        }

        /// <summary>
        /// Scrolls the previous steps report to the element with id bottomAnchor, aligning it with
        /// the bottom of the view so the latest steps are visible.
        /// </summary>
        private void previousStepsReportBrowser_DocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            HtmlElement bottomAnchorElement = previousStepsReportBrowser.Document.All["bottomAnchor"];
            if (bottomAnchorElement != null)
            {
                bottomAnchorElement.ScrollIntoView(false);
            }
        }

        /// <summary>
        /// Rebuilds the report HTML each time its tab is chosen, and assigns it only when it
        /// differs so an unchanged report is not reloaded.
        /// </summary>
        private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabControl.SelectedTab == previousStepsReportPage)
            {
                string htmlFile = EvroRia.Adr.DisplayReport.GetReport(this.Executive.Reporter.XPathNavigable, false);
                if (!string.Equals(htmlFile, previousStepsReportBrowser.DocumentText))
                {
                    previousStepsReportBrowser.DocumentText = htmlFile;
                }
            }
        }

        private void NewDiagnosis()
        {
            provider.Controls.Add(tabControl);

            XmlNode adrNode = parser.Description;
            XmlNode adfTypeNode = parser.SelectOptionalNode(adrNode, "adr:AdfType");
            // A file whose AdfType is Draft gets a banner image panel docked across the top of the
            // provider.
            if (adfTypeNode != null && adfTypeNode.InnerText == "Draft")
            {
                adfTypePanel = new Panel();
                adfTypePanel.Size = new System.Drawing.Size(100, 50);
                adfTypePanel.Dock = DockStyle.Top;
                System.Drawing.Image bgImage = new System.Drawing.Bitmap(ManageResources.GetResourceStream("preliminary.png"));
                adfTypePanel.BackgroundImage = bgImage;
                provider.Controls.Add(adfTypePanel);
            }

            previousStepsReportPage = new System.Windows.Forms.TabPage(Properties.Resources.TitlePreviousSteps);
            previousStepsReportBrowser = new WebBrowser();
            previousStepsReportBrowser.Dock = DockStyle.Fill;
            previousStepsReportBrowser.DocumentCompleted += previousStepsReportBrowser_DocumentCompleted;
            previousStepsReportPage.Controls.Add(previousStepsReportBrowser);

            tabControl.Controls.Add(previousStepsReportPage);
            tabControl.Update();

            // if this is an ADFV2 file with no values for symptom then display the DTC info on first stage
            loadFirstStage = true;
            // An about page is shown only for fault sessions whose description has something to
            // show; loadFirstStage then stays true so the user's first Next loads the first stage,
            // and otherwise that first stage is loaded right away.
            if (parser.Symptom == null && CheckForDescriptionInfo())
            {
                aboutStage = new StatementContainer(this, tControls);
                StatementUIControl ui = StatementFactory.Create(aboutStage, adrNode);
                aboutStage.ExecuteStatement(ui);
                aboutPage = new TabPage("About this fault");
                aboutPage.Controls.Add(aboutStage.UIContainer);
                aboutStage.UIContainer.Dock = DockStyle.Fill;
                tabControl.Controls.Add(aboutPage);
                tabControl.Update();
                tControls.BackEnabled = false;
                tControls.SetNext(true);
            }
            else
            {
                OnNext(null, null);
            }
        }

        /// <summary>
        /// True when any source exists: an EMD entry for this equipment, identifier and language,
        /// any of the four DTC texts, or a Multimedia node.
        /// </summary>
        bool CheckForDescriptionInfo()
        {
            System.Xml.XPath.XPathNodeIterator multimedias = parser.Select(parser.Description, "adr:Multimedia");
            return EvroRia.Adr.Description.UIClass.GetEmd(equipment, parser.Identifier, provider.Language) != null
                || CheckInfo("GenerationCondition")
                || CheckInfo("Recoverability")
                || CheckInfo("ControlEffect")
                || CheckInfo("ProbableCause")
                || multimedias.Count > 0;
        }

        /// <summary>
        /// Builds a path such as "adr:DTC/adr:ProbableCause/adr:Text"; a node with empty text
        /// counts as missing.
        /// </summary>
        bool CheckInfo(string nodeName)
        {
            XmlNode adrNode = parser.Description;
            XmlNode generationNode = parser.SelectOptionalNode(adrNode, "adr:DTC/adr:" + nodeName + "/adr:Text");
            return generationNode != null && !String.IsNullOrEmpty(generationNode.InnerText);
        }

        /// <summary>
        /// Dispose of the current ADF when it's invalid for some reason. Since we're aborting
        /// diagnosis, we operate a lot like the Finish() method, but with an added step of
        /// displaying an error message first.
        /// </summary>
        /// <param name="exception">The exception thrown by this ADF.</param>
        void HandleInvalidAdf(InvalidAdfException exception)
        {
            // The exception report is written before the message is shown and the session is
            // stopped.
            CrashHandler.CreateExceptionReport(exception);
            string message = string.Format(CultureInfo.InvariantCulture,
                              EvroRia.Adr.Properties.Resources.Mediator_FormatUnexpectedError, exception.Message);
            StopTroubleshooting(message);
        }

        // ITroubleshootingTask properties and methods

        public string Identifier
        {
            get { return Parser.Identifier; }
        }

        /// <summary>
        /// Computed once and cached: a fault session gives "SPN 123 FMI 4" for SPN 123 and FMI 4,
        /// and a symptom session uses Description.
        /// </summary>
        public string Name
        {
            get
            {
                if (taskName == null)
                {
                    if (parser.Symptom == null)
                    {
                        taskName = string.Format(
                            CultureInfo.CurrentCulture, "SPN {0} FMI {1}", parser.Spn, parser.Fmi);
                    }
                    else
                    {
                        taskName = Description;
                    }
                }
                return taskName;
            }
        }

        /// <summary>
        /// For a fault session, takes the text of the first fault code on any active channel whose
        /// number and mode match the parser's SPN and FMI; if none matches or the text is empty,
        /// nothing is cached and the next read searches again.
        /// </summary>
        public string Description
        {
            get
            {
                if (taskDescription == null)
                {
                    if (parser.Symptom == null)
                    {
                        IEnumerable<string> possibleDesc = from c in ConnectionManager.GlobalInstance.ActiveChannels
                                                               from fault in c.FaultCodes
                                                               select new { channel = c, fault }
                                                               into g
                                                               where parser.Spn == g.fault.Number && parser.Fmi == g.fault.Mode
                                                               select g.fault.Text;
                        string desc = possibleDesc.FirstOrDefault();
                        if (!string.IsNullOrEmpty(desc))
                        {
                            taskDescription = desc;
                        }
                    }
                    else
                    {
                        taskDescription = parser.SymptomDescription;
                    }
                }
                return taskDescription;
            }
        }

        public string AdfVersion
        {
            get { return parser.AdfVersion; }
        }

        public string Status
        {
            get { return text + status; }
        }

        /// <summary>
        /// The format strings carry {0}, which SetStatus fills with Name; the ready and cancelling
        /// texts have no placeholder, so Name does not appear in them.
        /// </summary>
        private void SetState(DiagnosisState newState)
        {
            this.state = newState;
            switch (this.state)
            {
                case DiagnosisState.Ready:
                    SetStatus(readyStatus);
                    break;
                case DiagnosisState.Running:
                case DiagnosisState.ReviewingRunning:
                case DiagnosisState.ReviewingVerify:
                    SetStatus("Troubleshooting {0}");
                    break;
                case DiagnosisState.Verifying:
                    SetStatus("Verifying repairs for {0}");
                    break;
                case DiagnosisState.Finishing:
                case DiagnosisState.FinishingRunning:
                    SetStatus("Finishing troubleshooting {0}");
                    break;
                case DiagnosisState.CancelingVerify:
                case DiagnosisState.CancelingRunning:
                    SetStatus("Cancelling troubleshooting session");
                    break;
                default:
                    throw new ArgumentOutOfRangeException(
                        "newState", (object)newState, "invalid state");
            }
        }

        public bool InReviewingState
        {
            get
            {
                return state == DiagnosisState.ReviewingRunning || state == DiagnosisState.ReviewingVerify;
            }
        }

        /// <summary>
        /// StatusChanged is raised only when the formatted text actually changes.
        /// </summary>
        private void SetStatus(string newStatusFormat)
        {
            string newStatus = string.Format(CultureInfo.CurrentCulture, newStatusFormat, Name);
            if (status != newStatus)
            {
                status = newStatus;
                if (statusChanged != null)
                {
                    statusChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// The code is read before RaiseFinish because RaiseFinish sets executive to null; a new
        /// fault session is then started through the top-level control, which must implement
        /// IContainerApplication.
        /// </summary>
        void ProcessFixCode()
        {
            FaultCode code = this.executive.CurrentTroubleshootingData.Codes[executive.CurrentTroubleshootingData.SelectedCode];
            RaiseFinish(TroubleshootingReturnCode.Aborted);
            Control topLevelControl = this.provider.TopLevelControl;
            IContainerApplication containerApp = (IContainerApplication)topLevelControl;
            ITroubleshooting troubleshooting = containerApp.Troubleshooting;
            troubleshooting.StartTroubleshootingFault(code);
        }

        // ITroubleshootingTask explicit implementation

        bool ITroubleshootingTask.InProgress
        {
            // Any state other than Ready counts as in progress, including finishing and
            // cancelling.
            get { return (state != DiagnosisState.Ready); }
        }

        event EventHandler ITroubleshootingTask.Start
        {
            add { Start += value; }
            remove { Start -= value; }
        }

        event EventHandler ITroubleshootingTask.StatusChanged
        {
            add { StatusChanged += value; }
            remove { StatusChanged -= value; }
        }

        event EventHandler<TroubleshootingTaskFinishEventArgs> ITroubleshootingTask.Finish
        {
            add { Finish += value; }
            remove { Finish -= value; }
        }

        /// <summary>
        /// A parser with no symptom marks a fault session; otherwise the session is for a symptom.
        /// </summary>
        TroubleshootingTask ITroubleshootingTask.Task
        {
            get
            {
                if (parser.Symptom == null)
                {
                    return TroubleshootingTask.Fault;
                }
                else
                {
                    return TroubleshootingTask.Symptom;
                }
            }
        }

        TroubleshootingType ITroubleshootingTask.Type
        {
            get { return TroubleshootingType.Dynamic; }
        }

        ITroubleshootingProvider ITroubleshootingTask.Provider
        {
            get { return provider; }
        }

        public CultureInfo Language
        {
            get { return provider.Language; }
        }

        void ITroubleshootingTask.Abort()
        {
            // Aborting goes through the same teardown as finishing, with the Aborted code.
            RaiseFinish(TroubleshootingReturnCode.Aborted);
        }

        // public properties

        public Parser Parser
        {
            get { return parser; }
        }

        public string Equipment
        {
            get { return equipment; }
        }

        public bool IsSnapshotBeingRecorded
        {
            get
            {
                if (snapshotstepUI != null)
                {
                    return true;
                }
                return false;
            }
        }

        // IExecutiveProvider

        public IExecutive Executive
        {
            get { return executive; }
        }

        public bool IsCurrentStageLast
        {
            get { return CurrentStageIndex == stageSequence.Count - 1; }
        }

        // public methods

        /// <summary>
        /// Record instrument data in snapshot file.
        /// Supports recording in different styles for different use scenario.
        /// </summary>
        /// <param name="invoker">Snapshot step UI instance</param>
        /// <param name="instruments">instruments to be recorded</param>
        public void StartSnapshot(object invoker, ICollection<InstrumentData> instruments)
        {
            if (IsSnapshotBeingRecorded)
            {
                StopSnapshot();
            }
            snapshotstepUI = invoker as UIClass;
            QualifierCollection instrumentCollection = DiagnosisPage.Chart.Instruments;
            instrumentCollection.Clear();
            foreach (InstrumentData i in instruments)
            {
                instrumentCollection.Add(i.Instrument);
            }

            DiagnosisPage.ChartVisible = true;
        }

        /// <summary>
        /// Does nothing when no snapshot is recording.
        /// </summary>
        public void StopSnapshot()
        {
            if (snapshotstepUI != null)
            {
                snapshotstepUI.UnsubscribeEventHandler();
                snapshotstepUI = null;
                DiagnosisPage.ChartVisible = false;
            }
        }

        private delegate void StopTroubleshootingDelegate(string message);
        /// <summary>
        /// The message is always shown, but the flag lets RaiseFinish run only once per session;
        /// StartTroubleshooting resets it.
        /// </summary>
        public void StopTroubleshooting(string message)
        {
            StatusMessageBox.Report(provider, message, StatusMessageType.Problem);

            if (troubleshootingAborted == false)
            {
                RaiseFinish(TroubleshootingReturnCode.Aborted);
                troubleshootingAborted = true;
            }
        }

        /// <summary>
        /// True when any given equipment name appears in the parser's equipment list; an empty
        /// sequence gives false.
        /// </summary>
        internal bool SupportsEquipment(IEnumerable<EquipmentType> equipmentTypes)
        {
            string[] convertEquips = equipmentTypes.Select(eq => eq.Name).ToArray();
            return this.Parser.Equipment.Intersect(convertEquips).Any();
        }

        /// <summary>
        /// Lets statements advance the session as if Next had been pressed, with a null EventArgs.
        /// </summary>
        public void WhenNext()
        {
            OnNext(this, null);
        }

        #region IProvideHtml Members

        bool IProvideHtml.CanProvideHtml
        {
            // All three IProvideHtml members work on whichever stage is current, including an
            // earlier one shown during review.
            get { return PrintHelper.CanProvideHtml(this.CurrentStage); }
        }

        string IProvideHtml.ToHtml()
        {
            return PrintHelper.ToHtml(this.CurrentStage);
        }

        string IProvideHtml.StyleSheet
        {
            get { return PrintHelper.StyleSheet(this.CurrentStage); }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases what remains from a session; each field is cleared, so a second call only
        /// repeats SuppressFinalize.
        /// </summary>
        public void Dispose()
        {
            if (executive != null)
            {
                executive.Dispose();
                executive = null;
            }
            if (stageSequence != null)
            {
                foreach (StatementContainer sc in stageSequence)
                {
                    sc.Dispose();
                }
                stageSequence = null;
            }

            if (aboutStage != null)
            {
                aboutStage.Dispose();
                aboutStage = null;
            }

            if (diagnosisPage != null)
            {
                diagnosisPage.Dispose();
                diagnosisPage = null;
            }

            if (tabControl != null)
            {
                tabControl.Dispose();
                tabControl = null;
            }

            if (aboutPage != null)
            {
                aboutPage.Dispose();
                aboutPage = null;
            }
            // The browser is disposed before the page that holds it.
            if (previousStepsReportBrowser != null)
            {
                previousStepsReportBrowser.Dispose();
                previousStepsReportBrowser = null;
            }
            if (previousStepsReportPage != null)
            {
                previousStepsReportPage.Dispose();
                previousStepsReportPage = null;
            }
            if (adfTypePanel != null)
            {
                adfTypePanel.Dispose();
                adfTypePanel = null;
            }

            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
