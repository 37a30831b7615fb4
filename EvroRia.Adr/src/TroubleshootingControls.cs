using System;
using System.Collections.Generic;
using EvroRia.Interfaces;

namespace EvroRia.Adr
{
    /// <summary>
    /// This class allows properties to the ADR to set the controls and provides a way
    /// for statements to call the controls setter without having to worry whether or not
    /// they are the active statement.
    /// </summary>
    public class TroubleshootingControls
    {
        ITroubleshootingControls controls;

        bool backEnabled;

        /// <summary>
        /// Holds NEXT states set by statements while they were inactive. SetStateOnActive consumes
        /// each entry.
        /// </summary>
        Dictionary<StatementContainer, bool> callerState = new Dictionary<StatementContainer, bool>();

        /// <summary>
        /// This is the last NEXT state requested by any caller. SaveState stores this shared value,
        /// not a separate value per caller.
        /// </summary>
        bool latestNextState;

        /// <summary>
        /// Creates a controls class from the ADR's native controls.
        /// </summary>
        /// <param name="controls">the controls to wrap.</param>
        public TroubleshootingControls(ITroubleshootingControls controls)
        {
            this.controls = controls;
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the back button is enabled.
        /// </summary>
        public bool BackEnabled
        {
            get
            {
                return backEnabled;
            }

            set
            {
                backEnabled = value;
            }
        }

        /// <summary>
        /// Returns the button if it is enabled and zero otherwise.
        /// </summary>
        /// <param name="button">The button to return.</param>
        /// <param name="enabled">True for enabled, false for disabled.</param>
        /// <returns>The button if it is enabled.</returns>
        public static TroubleshootingButtons EnableButton(TroubleshootingButtons button, bool enabled)
        {
            // Buttons combine as flags, and None adds nothing. For example, back on and next off
            // gives Back | None = Back.
            return (enabled) ? button : TroubleshootingButtons.None;
        }

        /// <summary>
        /// Returns the back button if it is enabled.
        /// </summary>
        TroubleshootingButtons EnableBack
        {
            get { return EnableButton(TroubleshootingButtons.Back, BackEnabled); }
        }

        /// <summary>
        /// Sets the state of the next button of the ADR.
        /// </summary>
        /// <param name="enabled">True if it should be enabled, false to disabled.</param>
        public void SetNext(bool enabled)
        {
            latestNextState = enabled;

            // Every call sends the full button set, so a change to BackEnabled only shows at the
            // next Set call.
            controls.SetControls(TroubleshootingControlMode.Next,
                EnableBack | EnableButton(TroubleshootingButtons.Next, enabled));
        }

        /// <summary>
        /// Sets the state of the next button of the ADR for a specified caller.
        /// </summary>
        /// <param name="enabled">True if it should be enabled, false to disabled.</param>
        /// <param name="caller">The container of the caller.</param>
        public void SetNext(bool enabled, StatementContainer caller)
        {
            // An inactive caller never changes the visible buttons; its state is kept until it
            // becomes active.
            if (caller.IsActive)
            {
                SetNext(enabled);
            }
            else
            {
                latestNextState = enabled;
                SaveState(caller);
            }
        }

        /// <summary>
        /// Sets the state of the next button of the ADR in finish mode.
        /// </summary>
        /// <param name="enabled">True if it should be enabled, false to disabled.</param>
        public void SetFinish(bool enabled)
        {
            // Finish mode does not update latestNextState, so a later SaveState does not reflect
            // it.
            controls.SetControls(TroubleshootingControlMode.Finish,
                EnableBack | EnableButton(TroubleshootingButtons.Finish, enabled));
        }

        /// <summary>
        /// Sets the state of the option drop-down list of the ADR.
        /// </summary>
        /// <param name="optionList">the options that the drop-down should contain.</param>
        /// <param name="selectedOption">the currently selected option.</param>
        public void SetOptions(IList<ITroubleshootingOption> optionList, string selectedOption)
        {
            controls.SetControls(EnableBack, optionList, selectedOption);
        }

        /// <summary>
        /// Saves the current next state for a specified caller.
        /// </summary>
        /// <param name="caller">The caller who will restore the state later.</param>
        public void SaveState(StatementContainer caller)
        {
            if (callerState.ContainsKey(caller))
            {
                // Saving again for the same caller overwrites the earlier state.
                callerState[caller] = latestNextState;
            }
            else
            {
                callerState.Add(caller, latestNextState);
            }
        }

        /// <summary>
        /// Sets the state of the next button to a saved state for the specified caller.
        /// </summary>
        /// <param name="key">The caller whose state will be restored.</param>
        public void SetStateOnActive(StatementContainer key)
        {
            if (callerState.ContainsKey(key))
            {
                SetNext(callerState[key]);
            }

            // The entry is removed whether or not it existed, so a saved state is restored at most
            // once.
            callerState.Remove(key);
        }

        public event EventHandler<OptionClickEventArgs> OptionClicked
        {
            // Subscriptions go straight to the wrapped controls; this class keeps no handler list.
            add { controls.Option += value; }
            remove { controls.Option -= value; }
        }
    }
}
