using SapiLayer1;

namespace EvroRia.Interfaces
{
    /// <summary>
    /// Integrated troubleshooting services.  
    /// 
    /// IContainerApplications or their components that support this interface 
    /// should automatically identify themselves to the framework upon successful
    /// launch.  
    /// To identify as a troubleshooting tool, simply pass an instance of 
    /// the ITroubleshooting implementation to your own instance of IContainerApplication.
    /// See ITroubleshooting Interface in the Interfaces namespace.
    /// </summary>
    public interface ITroubleshooting
    {
        /// <summary>
        /// Reports whether a troubleshooting session is already under way.
        /// </summary>
        bool InProgress { get; }
        /// <summary>
        /// Returns a type rather than a bool, so callers can tell Static from Dynamic
        /// troubleshooting, with None and Unknown as the remaining answers.
        /// </summary>
        TroubleshootingType CanTroubleshootSymptoms();
        
        /// <summary>
        /// Method allows client to determine whether the container application
        /// has the capability to troubleshoot a specific fault.
        /// 
        /// Remarks:
        ///     Container applications may not be able to troubleshoot any
        ///     or all faults they present.
        /// </summary>
        TroubleshootingType CanTroubleshootFault(FaultCode fault);
        /// <summary>
        /// Gates StartViewingCollections in the same way the Can methods gate the Start methods.
        /// </summary>
        bool CanViewCollections();

        /// <summary>
        /// Container applications that support troubleshooting will start the 
        /// appropriate fault dependent troubleshooting process in response to 
        /// this call.
        /// </summary>
        void StartTroubleshootingFault(FaultCode fault);

        /// <summary>
        /// Container application that support troubleshooting will create 
        /// a static tree of troubleshooting questions to be answered.  Another 
        /// built dynamically from connected device data.  The Finish query
        /// advertises a probable cause.
        /// </summary>
        void StartTroubleshootingSymptom();

        /// <summary>
        /// Presents a dialog that can be used to view the current in-memory collection of faults.
        /// </summary>
        void StartViewingCollections();
    }

	/// <summary>
	/// Explicit values: Static = 0 is the default, and None = 2 and Unknown = 3 must stay distinct
	/// from the two supported kinds.
	/// </summary>
	public enum TroubleshootingType
    {
        Static = 0,
        Dynamic = 1,
        None = 2,
        Unknown = 3,
        // Other names the providers use, each one of the four kinds above: the fault list and the view's header
        // know only those. DITA topics are static documents; trees and computed statistics are built from data.
        Common = Static,
        Other = Static,
        Trees = Dynamic,
        ComputedStats = Dynamic,
        NotAvailable = None
    }

    /// <summary>
    /// Fault = 0 is the default task.
    /// </summary>
    public enum TroubleshootingTask
    {
        Fault = 0,
        Symptom = 1,
        // The names the view and the providers ask with: groups are symptom groups (a guide has no fault groups).
        Faults = Fault,
        FaultCode = Fault,
        Symptoms = Symptom,
        Dynamic = Symptom,
        Group = Symptom,
        /// <summary>A DITA topic found for a fault, whatever task was asked for.</summary>
        Generic = 2
    }
}
