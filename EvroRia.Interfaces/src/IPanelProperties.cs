using EvroRia.Reflection;
using System;
using System.CodeDom;
using System.Collections.ObjectModel;

namespace EvroRia.Interfaces
{
    /// <summary>
    /// Bit flags. All = 0x1 | 0x2 | 0x4 | 0x8 = 0xF, which includes two bits that have no name
    /// here.
    /// </summary>
    [Flags]
    public enum PanelTargets
    {
        None=0x0,
        Drumroll=0x1,
        Adr=0x2,
        DrumrollAndAdr=Drumroll|Adr,
        All=Drumroll|Adr|0x4|0x8,
    }

    /// <summary>
    /// Bit flags naming the connection states in which a panel is usable.
    /// </summary>
    [Flags]
    public enum PanelUseCases
    {
        None=0x0,
        WhenNoConnections=0x1,
        WithLogFiles=0x2,
        WhenOfflineParameterEditing=0x4,
        WhenOnline=0x8,
        /// <summary>
        /// The composites follow from the bits. WhenOnlineOrWithLogFiles = 0x8 | 0x2 = 0xA,
        /// WithOnlineOrOfflineChannels = 0xE, WhenParameterEditing = 0xC, and WhenDoingAnything =
        /// 0xF.
        /// </summary>
        WhenOnlineOrWithLogFiles=WhenOnline|WithLogFiles,
        WithOnlineOrOfflineChannels=WhenOnline|WithLogFiles|WhenOfflineParameterEditing,
        WhenParameterEditing=WhenOfflineParameterEditing|WhenOnline,
        WhenDoingAnything=WhenOfflineParameterEditing|WhenOnline|WithLogFiles|WhenNoConnections,
    }

    /// <summary>
    /// This interface is used by panel designers to communicate certain panel configuration information.
    /// </summary>
    public interface IPanelProperties
    {
        /// <summary>
        /// Used to obtain URI to user-selected resource.  The current PanelManager implementation does not support this functionality.
        /// </summary>
        String UserSource { get; set; }
        CodeCompileUnit DesignerSource { get; }
        /// <summary>
        /// Lists are replaced whole through the Set methods. The getters return read-only
        /// collections, so callers cannot change them in place.
        /// </summary>
        void SetReferences(ReadOnlyCollection<String> references);
        ReadOnlyCollection<String> References { get; }
        
        /// <summary>
        /// Most panels offer a supported device string.
        /// </summary>
        ReadOnlyCollection<String> SupportedDevices { get; }
        void SetSupportedDevices(ReadOnlyCollection<String> supportedDevices);
        ReadOnlyCollection<String> SupportedEquipment { get; }
        void SetSupportedEquipment(ReadOnlyCollection<String> supportedEquipment);
        /// <summary>
        /// Read together with SupportedDevices.
        /// </summary>
        bool AllDevicesRequired { get; set; } 

        /// <summary>
        /// Returns the name that the user sees when they launch a panel.
        /// </summary>
        string DisplayName { get; set; }
        String Category { get; set; }
        byte[] GetResourceData();
        bool IsDialog { get; set; }
        PanelUseCases UseCases { get; set; }
        PanelTargets TargetHosts { get; set; }

        /// <summary>
        /// Sets the minimum level that the manufacturer gives users for use of the panel.
        /// </summary>
        int MinProductAccessLevel { get; set; }

        /// <summary>
        /// This level represents the level that authorized users may grant to other users who log on while missing licenses required by
        /// the assembly.  This value should be less than or equal to the product access level set by the manufacturer.
        /// </summary>
        int MinDynamicAccessLevel { get; set; }
    }
}
