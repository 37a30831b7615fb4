using System;
using EvroRia.Extensions.SharedProcedures;

namespace EvroRia.Adr.SharedProcedureCondition
{
    /// <summary>
    /// SharedProcedureLogic Class
    /// </summary>
    internal sealed class LogicClass : StatementLogic<PropertiesClass>
    {
        #region Members

        /// <summary>
        /// Gets the Result of the shared procedure.
        /// </summary>
        public Result Result { get; private set; }

        /// <summary>
        /// Gets the shared procedure.
        /// </summary>
        public SharedProcedureBase SharedProcedure { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Helper method to initialize the logic with properties.
        /// </summary>
        /// <param name="properties">PropertiesClass for the statement.</param>
        /// <param name="container">StatementContainer that contains the Statement UI control.</param>
        public override void Initialize(PropertiesClass properties, StatementContainer container)
        {
            base.Initialize(properties, container);

            // Handlers are attached only when a procedure was found for the qualifier; Unsubscribe
            // checks the same condition.
            SharedProcedure = SharedProcedureBase.AvailableProcedures[properties.Qualifier];

            if (SharedProcedure != null)
            {
                this.SharedProcedure.StartComplete += OnProcedureStartComplete;
                this.SharedProcedure.StopComplete += OnProcedureStopComplete;
            }
        }

        /// <summary>
        /// Event Handler for procedure start complete.
        /// </summary>
        /// <param name="sender">Shared Procedure that fired the event</param>
        /// <param name="e">Arguments for the PassFailResult</param>
        private void OnProcedureStartComplete(object sender, PassFailResultEventArgs e)
        {
            // With StartResult any start result is final. With StartResultConditional only a start
            // Fail is recorded, and a Pass waits for the stop result.
            if (SharedProcedure.ResultSource == ResultSource.FromStartComplete)
            {
                SetResult(e.Result);
            }
            else if (SharedProcedure.ResultSource == ResultSource.FromStartCompleteThenStopComplete && e.Result == Result.Fail)
            {
                //Set the result to Fail if the Result was "Fail" and the procedure ResultSource is StartResultConditional.
                SetResult(e.Result);
            }
        }

        /// <summary>
        /// Event Handler for procedure stop complete.
        /// </summary>
        /// <param name="sender">Shared Procedure that fired the event</param>
        /// <param name="e">Arguments for the PassFailResult</param>
        private void OnProcedureStopComplete(object sender, PassFailResultEventArgs e)
        {
            // A stop completion under StartResult breaks the expected order and throws.
            if (SharedProcedure.ResultSource == ResultSource.FromStartComplete)
            {
                throw new InvalidOperationException("Expected result from Start but received from Stop");
            }
            else if (SharedProcedure.ResultSource == ResultSource.FromStartCompleteThenStopComplete || SharedProcedure.ResultSource == ResultSource.FromStopComplete)
            {
                // Under StartResultConditional the stop result replaces any Fail already recorded
                // at start.
                SetResult(e.Result);
            }
        }

        /// <summary>
        /// Helper method to start the shared procedure.
        /// </summary>
        public void RunSharedProcedure()
        {
            // A procedure that cannot start is recorded as Fail at once, so the option is still
            // enabled and the step can continue.
            if (SharedProcedureBase.CanProcedureStart(this.SharedProcedure))
            {
                this.SharedProcedure.Start();
            }
            else
            {
                this.SetResult(Result.Fail);
            }
        }

        /// <summary>
        /// Helper method to SetResult and EnableNext.
        /// </summary>
        /// <param name="result">Shared Procedure's result.</param>
        private void SetResult(Result result)
        {
            // Result is stored before OnEnableNext so anything reacting to it reads the new value.
            this.Result = result;

            this.OnEnableNext(StatementResult.Option);
        }

        /// <summary>
        /// Helper method to commit other cleanup.
        /// </summary>
        public override void Unsubscribe()
        {
            if (this.SharedProcedure != null)
            {
                this.SharedProcedure.StartComplete -= OnProcedureStartComplete;
                this.SharedProcedure.StopComplete -= OnProcedureStopComplete;
            }

            base.Unsubscribe();
        }

        #endregion
    }
}
