using System;
using System.Linq;
using EvroRia.Interfaces;

namespace EvroRia.Adr
{
    /// <summary>
    /// Logic component for a <see cref="StatementUIControl"/>.
    /// </summary>
    /// <typeparam name="TProperties">The type of the properties.</typeparam>
    internal class StatementLogic<TProperties> 
        where TProperties : StatementProperties
    {
        /// <summary>
        /// Initializes the logic used for the given statement.
        /// </summary>
        /// <param name="properties">The properties to use while running the logic with.</param>
        /// <param name="container">The container used for executive related code.</param>
        public virtual void Initialize(TProperties properties, StatementContainer container)
        {
            // Properties and container stay null until this runs, so the executive-based members
            // below can only be used after Initialize.
            this.properties = properties;
            this.container = container;
        }

        #region Protected fields

        /// <summary>
        /// Gets the properties.
        /// </summary>
        protected TProperties Properties
        {
            get { return properties; }
        }

        /// <summary>
        /// Gets the statement container.
        /// </summary>
        protected StatementContainer Container
        {
            get { return this.container; }
        }

        /// <summary>
        /// Gets the executive.
        /// </summary>
        protected IExecutive Executive
        {
            get
            {
                return container.Executive;
            }
        }

        /// <summary>
        /// Gets the executive provider.
        /// </summary>
        public IExecutiveProvider ExecutiveProvider
        {
            get
            {
                return container.ExecutiveProvider;
            }
        }

        /// <summary>
        /// Gets the ecu connection manager.
        /// </summary>
        protected IConnectionManager Connections
        {
            get
            {
                return container.Executive.Connections;
            }
        }

        /// <summary>
        /// Gets the data provider and calculator.
        /// </summary>
        protected DataProvider DataProvider
        {
            get
            {
                return this.container.DataProvider;
            }
        }
        #endregion

        #region Next button enable

        /// <summary>
        /// Occurs when the next button is enabled.
        /// </summary>
        public event EventHandler<StatementResultEventArgs> EnableNext;

        /// <summary>
        /// Notifies listeners that the next button has been enabled.
        /// </summary>
        /// <param name="result">A the statement result event arguments.</param>
        protected virtual void OnEnableNext(StatementResult result)
        {
            // Lets the executive drop connections kept for this step before listeners react to
            // Next being enabled.
            if (this.Executive != null)
            {
                this.Executive.CanDisconnect(NeedConnection.EnableNext);
            }

            // When no listener is attached, as in designer mode, the result is discarded.
            if (EnableNext != null)
            {
                StatementResultEventArgs e = new StatementResultEventArgs(result);
                EnableNext(this, e);
            }
        }

        /// <summary>
        /// Called when the statement is done.
        /// </summary>
        public virtual void OnEnd()
        {
            // Data subscriptions end before the executive is told the statement is complete, so no
            // data arrives after the connection may be released.
            Unsubscribe();
            this.Executive.CanDisconnect(NeedConnection.StatementComplete);
        }

        #endregion

        #region Data

        /// <summary>
        /// Occurs when data has been updated.
        /// </summary>
        public event EventHandler<UpdateEventArgs> DataUpdated;

        /// <summary>
        /// Notifies listeners that the data has been updated.
        /// </summary>
        /// <param name="e">A comment about the update event.</param>
        public void OnDataUpdated(object sender, UpdateEventArgs e)
        {
            // The sender is passed through unchanged, so listeners see the original source rather
            // than this logic.
            if (this.DataUpdated != null)
            {
                this.DataUpdated(sender, e);
            }
        }

        /// <summary>
        /// Occurs when time has been updated.
        /// </summary>
        public event EventHandler<UpdateEventArgs> TimeDataUpdated;

        /// <summary>
        /// Notifies listeners that the time has been updated.
        /// </summary>
        /// <param name="e">A comment about the update event.</param>
        public void OnTimeDataUpdated(object sender, UpdateEventArgs e)
        {
            // Same forwarding as DataUpdated, on a separate event for time values.
            if (this.TimeDataUpdated != null)
            {
                this.TimeDataUpdated(sender, e);
            }
        }

        /// <summary>
        /// Unsubscribes to incoming data.
        /// </summary>
        public virtual void Unsubscribe()
        { }

        #endregion

        #region Private fields

        private TProperties properties;
        private StatementContainer container;
        #endregion
    }

    /// <summary>
    /// Carries information about data from <see cref="StatementLogic{TProperties}"/>.
    /// </summary>
    public class UpdateEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateEventArgs"/> class.
        /// </summary>
        /// <param name="argument">The argument that we wrap.</param>
        public UpdateEventArgs(object argument)
        {
            // Any object. A pause step, for example, shows it through ToString and compares that
            // text with "0".
            this.argument = argument;
        }

        /// <summary>
        /// Gets the argument for <see cref="StatementLogic{TProperties}.DataUpdated"/>.
        /// </summary>
        public object Argument
        {
            get { return this.argument; }
        }

        private object argument;
    }
}
