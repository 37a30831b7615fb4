using EvroRia.Interfaces;
using EvroRia.Common;
using System.Collections.Generic;
using EvroRia.Collections;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Troubleshooting
{
    /// <summary>
    /// Interface to allow the ViewModule to set the state of the wizard view.
    /// </summary>
    internal interface ITroubleshootingWizard
    {
        EquipmentType Equipment   // Currently selected equipment
        {
            get;
            set;
        }

        /// <summary>
        /// ChooseSymptomPage's Back uses this to choose between the equipment page and the type
        /// page.
        /// </summary>
        bool UserSelectedEquipment
        {
            get;
            set;
        }

        bool IsManual
        {
            get;
        }

        /// <summary>
        /// Gets or sets the current troubleshooting issue
        /// </summary>
        TroubleshootingIssue Issue
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the active group list
        /// </summary>
        IList<ITroubleshootingGroup> Groups
        {
            // ChooseSymptomPage sets this to all groups sharing the selected identifier before
            // moving to ChooseProcedure.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the current troubleshooting task
        /// </summary>
        ITroubleshootingTask Task
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the troubleshooting control instance
        /// </summary>
        ITroubleshootingControls Controls
        {
            get;
        }

        /// <summary>
        /// ChooseTypePage shows its no-providers message and disables all buttons when this is
        /// empty.
        /// </summary>
        TroubleshootingProviderCollection Providers
        {
            get;
        }

        /// <summary>
        /// Sets the active troubleshooting page by step enumeration
        /// </summary>
        /// <param name="step">Step for which to show the troubleshooting page</param>
        void SetActivePage(TroubleshootingStep step);

        /// <summary>
        /// Resets the wizard to its initial state
        /// </summary>
        void ResetWizard();
    }

    /// <summary>
    /// Troubleshooting step identifiers
    /// </summary>
    internal enum TroubleshootingStep
    {
        /// <summary>
        /// No explicit values, so steps number 0 to 5 in declaration order. Inserting a member
        /// renumbers everything after it.
        /// </summary>
        ChooseType,
        ChooseEquipment,
        ChooseFault,
        ChooseSymptom,
        Troubleshoot,
        ChooseProcedure
    }

    /// <summary>
    /// Troubleshooting issue identifiers
    /// </summary>
    internal enum TroubleshootingIssue
    {
        /// <summary>
        /// Being first, None is the default value. ChooseTypePage treats it as Symptom.
        /// </summary>
        None,
        Symptom,
        Fault
    }
}
