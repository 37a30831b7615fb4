/*
 * Defines the button bar for a troubleshooting session: a layout mode, a flag set of buttons, one
 * event per button, and named options that raise Option with the one that was clicked.
 */
using System;
using System.Collections.Generic;
namespace EvroRia.Interfaces
{
    public enum TroubleshootingControlMode
    {
        None,
        YesNo,
        Option,
        Next,
        Finish,
        // SetMode lays out YesNo, Option, Finish and PassFail (Next with Back), and refuses NoButtons: the pages
        // and providers name the Next layout after what they show.
        PassFail = Next,
        Wizard = Next,
        StandardPageControls = Next,
        NextReset = Next,
        TaskControls = Next,
        Engineering = Next,
        All = Next,
        Inactive = Next,
        /// <summary>
        /// NoButtons equals None, so any comparison with None also matches it.
        /// </summary>
        NoButtons = None
    }

    /// <summary>
    /// Buttons combine as bits. AnyOption and Forward are aliases, and Both is 0x03, which is Back
    /// (0x01) or Next (0x02).
    /// </summary>
    [Flags]
    public enum TroubleshootingButtons
    {
        None    = 0x00,
        Back    = 0x01,
        Next    = 0x02,
        Finish  = 0x04,
        Yes     = 0x08,
        No      = 0x10,
        Option  = 0x20,
        Cancel  = 0x40,
        AnyOption = Option,
        Forward = Next,
        Both    = Back | Next
    }

    /// <summary>
    /// Carries the clicked option to Option handlers. The constructor stores whatever it is given,
    /// null included.
    /// </summary>
    public class OptionClickEventArgs : EventArgs
    {
        private ITroubleshootingOption option;
        public OptionClickEventArgs(ITroubleshootingOption option)
        {
            this.option = option;
        }
        public ITroubleshootingOption TroubleshootingOption
        {
            get { return option; }
        }
    }

    public interface ITroubleshootingControls
    {
        void SetControls(TroubleshootingControlMode mode, TroubleshootingButtons controls);
        void SetControls(TroubleshootingButtons controls, IEnumerable<ITroubleshootingOption> optionList, string selectedOption);
        TroubleshootingControlMode Mode { get; }

        /// <summary>
        /// Each button raises its own plain EventHandler. Options instead come through Option,
        /// whose args say which one was clicked.
        /// </summary>
        event EventHandler Back, Next, Finish, Yes, No, Cancel;
        event EventHandler<OptionClickEventArgs> Option;
    }

    public interface ITroubleshootingOption
    {
        string Name
        {
            get;
        }
        Object Tag
        {
            get;
            set;
        }
    }
}
