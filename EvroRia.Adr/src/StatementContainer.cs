/*
 * Runs the statements of one stage and maps their results to a stage result.
 * ExecuteCurrentStatementInStage builds a statement from the parser's current node and puts a
 * connection request in front of it when RequestConnection.Factory returns one. It then appends
 * the statement to the sequence and shows it if it waits. ExecuteNextStatement ends the current
 * statement, stops on a jump, finish, feedback or fix-code result, and otherwise lets
 * NextStatement advance the parser, looping while new statements need no display. ProcessBack and
 * PopLastStatement unwind the sequence and reset the parser to match. In designer mode, statements
 * are populated and placed in the panel but not displayed, started or checked for connections.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Resources;
using System.Xml.XPath;
using System.Windows.Forms;
using SapiLayer1;
using EvroRia.Common;
using EvroRia.Windows.Forms;
using EvroRia.Interfaces;
using EvroRia.Adr;
using EvroRia.Adr.Retry;
using EvroRia.Adr.Goto;

#region Base Classes

namespace EvroRia.Adr
{
    public sealed class StatementContainer : IProvideHtml, IDisposable
    {
        public StatementContainer(IExecutiveProvider executiveProvider, TroubleshootingControls controls)
        {
            if (executiveProvider == null)
            {
                // Every other property reaches the executive, data provider and parser through
                // this provider, so it must not be null.
                throw new ArgumentNullException("executiveProvider", "Can not build StatementContainer with null executive");
            }
            this.executiveProvider = executiveProvider;
            this.controls = controls;
        }

        #region Fields
        /// <summary>
        /// Statements added in this stage, in order; currentStatementIndex is the last index, or -1
        /// when empty, so CurrentStatement is the newest statement.
        /// </summary>
        private List<StatementUIControl> statementSequence = new List<StatementUIControl>();
        private int currentStatementIndex = -1;
        StatementUIContainer uiContainer = new StatementUIContainer();

        IExecutiveProvider executiveProvider;
        StatementUIControl statementShowing;
        /// <summary>
        /// Starts at Immediate and is combined by bitwise AND with the DisplayRequired of each
        /// statement the loop in ExecuteNextStatement handles; exposed as DisplayResult.
        /// </summary>
        DisplayResult result = DisplayResult.Immediate;
        /// <summary>
        /// Stays true only while every statement added is trivial, including a requested statement
        /// swapped in after its connection.
        /// </summary>
        bool isTrivial = true;
        bool isActive = true;
        TroubleshootingControls controls;
        /// <summary>
        /// Holds the real statement while a connection request statement stands in its slot; null
        /// when no request is pending.
        /// </summary>
        StatementUIControl requestStatement;
        string target;
        StageResult stageResult;
        StatementResult lastStatementResult;
        #endregion

        #region Properties
        public StatementUIContainer UIContainer { get { return uiContainer; } }

        public StatementUIControl CurrentStatement
        {
            get
            {
                if (currentStatementIndex < 0)
                {
                    return null;
                }
                else
                {
                    return statementSequence[currentStatementIndex];
                }
            }
        }

        public IExecutiveProvider ExecutiveProvider { get { return executiveProvider; } }
        public IExecutive Executive { get { return executiveProvider.Executive; } }
        public TroubleshootingControls TControls { get { return controls; } }
        public DataProvider DataProvider { get { return Executive.DataProvider; } }

        public Parser Parser { get { return ExecutiveProvider.Parser; } }

        public bool IsActive
        {
            get { return isActive; }
            set
            {
                isActive = value;
                // Only switching on notifies the controls; setting false just records the flag.
                if (isActive)
                {
                    controls.SetStateOnActive(this);
                }
            }
        }
                
        #endregion

        #region Methods

        /// <summary>
        /// Only statements whose DisplayRequired is Wait are shown: the previously shown one is
        /// hidden and removed, the new one is displayed and added to the panel, and then it gets
        /// DisplayAfterCreate. Immediate statements leave the panel and statementShowing unchanged.
        /// </summary>
        private DisplayResult ShowStatementUI()
        {
            DisplayResult result = CurrentStatement.DisplayRequired;
            if (result == DisplayResult.Wait)
            {
                if (statementShowing != null)
                {
                    statementShowing.HideStatement();
                    uiContainer.RemoveControlFromStatementPanel(statementShowing);
                }
                if (!Executive.DesignerMode)
                {
                    CurrentStatement.Display();
                }
                statementShowing = CurrentStatement;
                uiContainer.AddControlToStatementPanel(statementShowing);
                if (!Executive.DesignerMode)
                {
                    CurrentStatement.DisplayAfterCreate();
                }
            }
            return result;
        }

        private void AddStatement(StatementUIControl statement)
        {
            // The index moves before Add and is read after it, so CurrentStatement on the next
            // lines is the statement just added.
            currentStatementIndex++;
            this.statementSequence.Add(statement);
            isTrivial &= CurrentStatement.IsTrivial; 
            if (!Executive.DesignerMode)
            {
                statement.FirstDisplay();
            }
        }

        private void DisposeAllStatements()
        {
            foreach(StatementUIControl control in statementSequence)
            {
                control.Dispose();
            }
            currentStatementIndex = -1;
            // The sequence is set to null, so the container cannot run statements after this.
            statementSequence = null;
        }

        public StageResult ExecuteNextStatement()
        {
            // After the swap the real statement is started and shown; if it waits, the stage
            // returns InProgress, and otherwise the loop below handles its result at once.
            if (requestStatement != null)
            {
                // The connection request is done, put the requested statement in its place
                CurrentStatement.OnEnd();
                statementSequence[currentStatementIndex] = requestStatement;
                isTrivial &= requestStatement.IsTrivial;
                requestStatement = null;
                controls.SetNext(false);
                CurrentStatement.FirstDisplay();
                if (ShowStatementUI() == DisplayResult.Wait)
                {
                    return StageResult.InProgress;
                }
            }
            do
            {
                result &= CurrentStatement.DisplayRequired;
                lastStatementResult = CurrentStatement.Result;
                if (!Executive.DesignerMode)
                {
                    controls.SetNext(false);
                    CurrentStatement.OnEnd();
                }
                // Fix-code, jump, finish and feedback results stop the loop with a matching stage
                // result; any other result sets InProgress and lets NextStatement advance. For
                // example, a Next result whose following statement is Immediate is handled in the
                // same call, while a following statement that waits ends the call with InProgress.
                if (CurrentStatement.Result == StatementResult.FixCode)
                {
                    stageResult = StageResult.FixCode;
                    break;
                }
                else if (CurrentStatement.Result == StatementResult.Goto ||
                    CurrentStatement.Result == StatementResult.GotoVerify ||
                    CurrentStatement.Result == StatementResult.Retry)
                {
                    // Copied from the statement so callers can read it from the container after
                    // the loop ends.
                    target = CurrentStatement.Target;
                    stageResult = StageResult.JumpToNext;
                    break;
                }
                else if (CurrentStatement.Result == StatementResult.Finish)
                {
                    stageResult = StageResult.Finished;
                    break;
                }
                else if (CurrentStatement.Result == StatementResult.Feedback)
                {
                    stageResult = StageResult.Feedback;
                    break;
                }
                else
                {
                    stageResult = StageResult.InProgress;
                }
            }
            while (NextStatement() == DisplayResult.Immediate);

            return stageResult;
        }

        public string Target
        {
            get { return target; }
        }

        DisplayResult NextStatement()
        {
            switch (CurrentStatement.Result)
            {
                // Next advances the parser in order, while Yes, No and Option have the parser
                // evaluate a branch with the answer text; in each case the statement at the
                // parser's new position is then created and run.
                case StatementResult.Next:
                    controls.SetNext(false);
                    Parser.GetNextStatement();
                    return ExecuteCurrentStatementInStage();

                case StatementResult.Yes:
                    executiveProvider.Parser.EvaluateTest("Yes");
                    return ExecuteCurrentStatementInStage();

                case StatementResult.No:
                    executiveProvider.Parser.EvaluateTest("No");
                    return ExecuteCurrentStatementInStage();

                case StatementResult.Option:
                    executiveProvider.Parser.EvaluateTest(CurrentStatement.Answer);
                    return ExecuteCurrentStatementInStage();

                case StatementResult.Goto:
                case StatementResult.GotoVerify:
                case StatementResult.Retry:
                case StatementResult.FixCode:
                    return DisplayResult.Immediate;

                case StatementResult.Finish:
                case StatementResult.Feedback:
                    return DisplayResult.Wait;

                case StatementResult.InProgress:
                    // Asking for the next statement while the current one has no result yet is an
                    // error.
                    throw new InvalidOperationException("Next clicked when statement InProgress");
                default:
                    throw new InvalidOperationException("Unknown statement result: " + result);
            }
        }

        public DisplayResult ExecuteCurrentStatementInStage()
        {
            XmlNode currentStatement = Parser.CurrentStatement;
            StatementUIControl statement = StatementFactory.Create(this, currentStatement);
            RequestConnection connectionRequest = null;
            // In designer mode the statement is populated and never gets a connection request.
            if (Executive.DesignerMode)
            {
                statement.PopulateUI();
            }
            else
            {
                connectionRequest = RequestConnection.Factory(this, statement.EcusRequired);
            }
            // When the factory returns a request, that request runs first and the real statement
            // waits in requestStatement; a null return adds the statement directly.
            if (connectionRequest != null)
            {
                // Adding a request statement in - now the CurrentStatement is the connection request
                requestStatement = statement;
                AddStatement(connectionRequest);
            }
            else
            {
                // Current statement is the new statement
                AddStatement(statement);
            }
            return ShowStatementUI();
        }

        public DisplayResult DisplayResult
        {
            get { return result; }
        }

        public StageResult StageResult
        {
            get { return stageResult; }
        }

        /// <summary>
        /// Ends the current statement and drops any pending requested statement; the sequence
        /// itself is left as it is.
        /// </summary>
        public void ProcessCancel()
        {
            CurrentStatement.OnEnd();
            requestStatement = null;
        }

        public void ProcessBack()
        {
            // Removes statements from the end only while the last one is trivial. A non-trivial
            // last statement stops it before anything is removed, and if every statement is
            // trivial, all are removed. With one non-trivial statement followed by two trivial
            // ones, two passes remove the trivial ones and leave the first.
            while (statementSequence.Count > 0 &&
                (currentStatementIndex == statementSequence.Count - 1 && statementSequence[currentStatementIndex].IsTrivial))
            {
                StatementUIControl prev = null;
                if (currentStatementIndex > 0)
                {
                    prev = this.statementSequence[currentStatementIndex - 1];
                }
                if (requestStatement != null)
                {
                    requestStatement = null;
                    CurrentStatement.OnEnd();
                }

                // The parser is reset to the node of the statement being removed, keeping it in
                // step with the shortened sequence.
                XmlNode currentNode = CurrentStatement.Node;
                // If this is null, it's a connection statement
                if (currentNode != null)
                {
                    Parser.ResetCurrentStatement(currentNode);
                }

                if (CurrentStatement.ReporterNode != null)
                {
                    // Its report element is deleted, so the report no longer shows a step that was
                    // undone.
                    CurrentStatement.ReporterNode.DeleteElement();
                }
                lastStatementResult = StatementResult.InProgress;
                if (CurrentStatement.DisplayRequired == DisplayResult.Wait)
                {
                    statementShowing = null;
                }
                CurrentStatement.HideStatement();
                // The panel switches to the previous statement only when one exists; removing the
                // first statement only hides it.
                if (prev != null)
                {
                    uiContainer.RemoveControlFromStatementPanel(CurrentStatement);
                    uiContainer.AddControlToStatementPanel(prev);
                }
                statementShowing = prev; // May be null
                // Removes the last element and moves the index down in the same step, keeping the
                // index equal to the last position.
                statementSequence.RemoveAt(currentStatementIndex--);
            }
        }

        public void HideStage()
        {
            foreach (StatementUIControl control in statementSequence)
            {
                control.HideStatement();
            }
        }

        public bool IsTrivial
        {
            get { return isTrivial; }
        }

        public StatementResult LastStatementResult
        {
            get 
            {
                return lastStatementResult;
            }
        }

        public void ExecuteStatement(StatementUIControl statement)
        {
            // Runs a caller-supplied statement without a connection request; the display result is
            // not returned.
            AddStatement(statement);
            ShowStatementUI();
        }

        public void Display()
        {
            foreach (StatementUIControl statement in statementSequence)
            {
                statement.Display();
            }
        }

        /// <summary>
        /// Removes the last statement in the statements to execute list.
        /// </summary>
        public void PopLastStatement()
        {
            // The first statement is never popped; after removal, the parser is reset to the node
            // of the statement that is now current.
            if (currentStatementIndex > 0)
            {
                if (CurrentStatement.ReporterNode != null)
                {
                    CurrentStatement.ReporterNode.DeleteElement();
                }
                statementSequence.RemoveAt(currentStatementIndex--);
                Parser.ResetCurrentStatement(CurrentStatement.Node);
            }
        }
        #endregion
        #region IProvideHtml Members

        bool IProvideHtml.CanProvideHtml
        {
            // Each IProvideHtml member passes only the current statement to PrintHelper.
            get { return PrintHelper.CanProvideHtml(CurrentStatement); }
        }

        string IProvideHtml.ToHtml()
        {
            return PrintHelper.ToHtml(CurrentStatement);
        }

        string IProvideHtml.StyleSheet
        {
            get { return PrintHelper.StyleSheet(CurrentStatement); }
        }
        #endregion
        #region IDisposable Members

        public void Dispose()
        {
            // Statements are disposed before the UI container that hosts them.
            DisposeAllStatements();
            uiContainer.Dispose();
        }

        #endregion
    }
}
#endregion
