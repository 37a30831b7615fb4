using System;
using System.Collections.Generic;
using System.Globalization;
using EvroRia.Common;
using EvroRia.Interfaces;
using SapiLayer1;


namespace EvroRia.Interfaces
{
    /// <summary>
    /// Main interface for a troubleshooting module
    /// </summary>
    public interface ITroubleshootingProvider
    {
        /// <summary>
        /// Gets a name that uniquely identifies the provider
        /// </summary>
        /// <remarks>
        /// The name may consist of letters, digits, and underscores only.
        /// Names must be unique within an application.
        /// </remarks>
        string Name { get; }

        /// <summary>
        /// Gets a list of equipment types that are supported by this provider
        /// </summary>
        IEnumerable<EquipmentType> SupportedEquipment { get; }

        /// <summary>
        /// Determines if any problem group returned by the provider covers one or more of
        /// the equipment objects for a particular task type
        /// </summary>
        /// <param name="taskType">Task type for which the groups are to be retrieved</param>
        /// <param name="equipmentTypes">The equipment to check for groups</param>
        /// <returns>true if the provider has groups for any of the equipment</returns>
        bool HasGroups(TroubleshootingTask taskType, IEnumerable<EquipmentType> equipmentTypes);

        /// <summary>
        /// Returns all problem groups for a task type and equipment supported by the troubleshooting provider
        /// </summary>
        /// <param name="taskType">Task type for which the groups are to be retrieved</param>
        /// <param name="equipmentType">The type of equipment to get groups for</param>
        /// <returns>collection of ITroubleshootingGroup objects</returns>
        IEnumerable<ITroubleshootingGroup> GetGroups(TroubleshootingTask taskType, EquipmentType equipmentType);

        /// <summary>
        /// Determines whether the troubleshooting provider has an entry for a 
        /// SAE fault code.
        /// </summary>
        /// <param name="fault">The fault code to look for</param>
        /// <param name="equipmentTypes">The equipment to check for problems</param>
        TroubleshootingType HasFaultCode(FaultCode fault, IEnumerable<EquipmentType> equipmentTypes);

        /// <summary>
        /// Gets the item corresponding to a fault code
        /// </summary>
        /// <param name="fault">A fault code, as defined by the SAE</param>
        /// <param name="equipmentType">The equipment to retrieve the fault for.</param>
        /// <returns>An ITroubleshootingTask corresponding to the passed fault</returns>
        ITroubleshootingTask GetFaultCode(FaultCode fault, EquipmentType equipmentType);

        /// <summary>
        /// Gets a list of troubleshooting collections associated with this provider
        /// </summary>
        IList<IHelpLibrary> GetCollections();

        /// <summary>
        /// Starts a troubleshooting task
        /// </summary>
        /// <param name="task">Task to be started</param>
        /// <param name="equipmentType">Equipment type on which to perform this task (cannot have changed)</param>
        /// <param name="controls">Some troubleshooting hosts support running within a single control,
        /// while other troubleshooting hosts run within a wizard.  The Controls allow the provider to
        /// control how the troubleshooting host behaves.</param>
        /// <remarks>
        /// Start will be called for both Start and Continue tasks, but not for StartOver or Cancel because
        /// the troubleshooting framework takes care of those two tasks.
        /// </remarks>
        void StartTroubleshooting(ITroubleshootingTask task, EquipmentType equipmentType, ITroubleshootingControls controls);

        /// <summary>
        /// Gets the language of the provider and its data
        /// </summary>
        CultureInfo Language { get; }

        /// <summary>
        /// Type of problem area the established troubleshooting provider detects.
        /// </summary>
        TroubleshootingType Type { get; }
    }
}
