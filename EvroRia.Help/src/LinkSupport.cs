using System;

using System.Diagnostics.CodeAnalysis;
using EvroRia.Reflection;
using EvroRia.Security;
using System.Drawing.Design;

namespace EvroRia.Help
{
    /// <summary>
    /// Defines a set of properties to access help links that appear to be used throughout many SureCal™ related applications.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "There are a lot of links to applications")]
    public static class LinkSupport
    {
        /// <summary>
        /// Gets the context link from the specified <paramref name="contextSource"/> object.
        /// </summary>
        /// <param name="contextSource">The object to use to obtain the context link.</param>
        /// <returns>A <see cref="Link"/> object that describes the content to access context help for
        ///  the specified <paramref name="contextSource"/>.</returns>
        public static Link GetContextHelpLink(object contextSource)
        {
            // The cast uses as, so null or an object that does not implement IContextHelp reaches
            // the typed overload as null and yields Link.Empty instead of throwing.
            return GetContextHelpLink(contextSource as IContextHelp);
        }

        /// <summary>
        /// Gets the secondary or alternate context link from the specified <paramref name="contextSource"/> object.
        /// </summary>
        /// <param name="contextSource">The object to use to obtain the alternate context link.</param>
        /// <returns>A <see cref="Link"/> object that describes the content to access alternate context help for
        ///  the specified <paramref name="contextSource"/>.</returns>
        public static Link GetAlternateContextHelpLink(object contextSource)
        {
            // Same rule as above: a source that is not IContextHelp also gives Link.Empty for the
            // alternate link.
            return GetAlternateContextHelpLink(contextSource as IContextHelp);
        }

        #region IContextHelp-based Getters
        /// <summary>
        /// Gets the context link from the specified <paramref name="contextSource"/> object.
        /// </summary>
        /// <param name="contextSource">The object to use to obtain the context link.</param>
        /// <returns>A <see cref="Link"/> object that describes the content to access context help for
        ///  the specified <paramref name="contextSource"/>.</returns>
        public static Link GetContextHelpLink(IContextHelp contextSource)
        {
            // Link is a struct and cannot be null, so Link.Empty stands for "no help". Callers
            // test IsEmpty rather than comparing to null.
            if (contextSource != null)
            {
                return contextSource.ContextLink;
            }
            return Link.Empty;
        }

        /// <summary>
        /// Gets the secondary or alternate context link from the specified <paramref name="contextSource"/> object.
        /// </summary>
        /// <param name="contextSource">The object to use to obtain the alternate context link.</param>
        /// <returns>A <see cref="Link"/> object that describes the content to access alternate context help for
        ///  the specified <paramref name="contextSource"/>.</returns>
        public static Link GetAlternateContextHelpLink(IContextHelp contextSource)
        {
            if (contextSource != null)
            {
                return contextSource.AlternateContextLink;
            }
            return Link.Empty;
        }

        /// <summary>
        /// Adds a handler to detect changes to the context help object.
        /// </summary>
        /// <param name="contextSource">The target of the change events.</param>
        /// <param name="handler">The event handler to attach.</param>
        public static void SubscribeChanges(object contextSource, EventHandler handler)
        {
            // Objects that do not implement IContextHelp are ignored without error, so the caller
            // cannot tell whether the handler was attached.
            SubscribeChanges(contextSource as IContextHelp, handler);
        }

        /// <summary>
        /// Adds a handler to detect changes to the context help object.
        /// </summary>
        /// <param name="contextSource">The target of the change events.</param>
        /// <param name="handler">The event handler to attach.</param>
        public static void SubscribeChanges(IContextHelp contextSource, EventHandler handler)
        {
            if (contextSource != null)
            {
                // For an ordinary event the source keeps a reference to the handler from here on.
                // Pair this with UnsubscribeChanges using the same delegate, or the subscriber
                // stays reachable from the source.
                contextSource.ContextLinkChanged += handler;
            }
        }

        /// <summary>
        /// Removes a handler to detect changes to the context help object.
        /// </summary>
        /// <param name="contextSource">The target of the change events.</param>
        /// <param name="handler">The event handler to remove.</param>
        public static void UnsubscribeChanges(object contextSource, EventHandler handler)
        {
            // Non-IContextHelp objects are ignored, as in SubscribeChanges, so both calls can be
            // made on the same object without checking its type first.
            UnsubscribeChanges(contextSource as IContextHelp, handler);
        }

        /// <summary>
        /// Removes a handler to detect changes to the context help object.
        /// </summary>
        /// <param name="contextSource">The target of the change events.</param>
        /// <param name="handler">The event handler to remove.</param>
        public static void UnsubscribeChanges(IContextHelp contextSource, EventHandler handler)
        {
            if (contextSource != null)
            {
                // For an ordinary event, removing a delegate that was never added does nothing, so
                // an extra unsubscribe does not throw.
                contextSource.ContextLinkChanged -= handler;
            }
        }

        #endregion IContextHelp-based Getters

        #region Standard Application Profile Links
        /// <summary>
        /// Gets the main online help link for all Cascadia™.
        /// </summary>
        public static Link MainOnlineHelp
        {
            get
            {
                // Each of these getters looks its key up in the shared link map on every read, so
                // the first read of any of them loads and decrypts the map file. The key string is
                // what ties a property to the map. Renaming the property changes nothing here, but
                // changing the string needs a matching map entry.
                return Link.AvailableLinks.GetLinkOrEmpty("Tool_OnlineHelp");
            }
        }

        /// <summary>
        /// Gets the Power Service Literature link for all Cascadia™.
        /// </summary>
        public static Link PowerServiceLiterature
        {
            get
            {
                // The Reference_ prefix is part of the key itself and must appear in the map
                // exactly as written.
                return Link.AvailableLinks.GetLinkOrEmpty("Reference_PSL");
            }
        }

        /// <summary>
        /// Gets the Diagnostic Link help guide for help for logging on to the Diagnostic Link network for DDEC VI and newer products.
        /// </summary>
        public static Link DiagnosticLinkLogOnHelp
        {
            get
            {
                return Link.AvailableLinks.GetLinkOrEmpty("Tool_LogonHelp");
            }
        }

        /// <summary>
        /// Gets the Customer Support Network link for Cascadia™.
        /// </summary>
        public static Link CustomerSupportNetwork
        {
            get
            {
                return Link.AvailableLinks.GetLinkOrEmpty("Refrence_DDCSN");
            }
        }

        /// <summary>
        /// Gets the Parts Catalog link for Cascadia™.
        /// </summary>
        public static Link PartsCatalog
        {
            get
            {
                return Link.AvailableLinks.GetLinkOrEmpty("Reference_Parts_Catalog");
            }
        }

        /// <summary>
        /// Gets the EvroRia Home link for Cascadia™.
        /// </summary>
        public static Link EvroRiaHome
        {
            get
            {
                return Link.AvailableLinks.GetLinkOrEmpty("Reference_EvroRia_Home");
            }
        }

        /// <summary>
        /// Gets the Freightliner Home link for Cascadia™.
        /// </summary>
        public static Link FreightlinerHome
        {
            get
            {
                return Link.AvailableLinks.GetLinkOrEmpty("Reference_Freightliner_Home");
            }
        }

        /// <summary>
        /// Gets the ServicePro Home link for Cascadia™.
        /// </summary>
        public static Link ServiceProHome
        {
            get
            {
                return Link.AvailableLinks.GetLinkOrEmpty("Reference_ServicePro_Home");
            }
        }

        /// <summary>
        /// Gets the DDEC VI Application and Installation (DDEC A/I) Manual for Cascadia for DDEC VI.
        /// </summary>
        public static Link DDECVIAIManual
        {
            get
            {
                return Link.AvailableLinks.GetLinkOrEmpty("Reference_DDECVIAandIManual");
            }
        }

        /// <summary>
        /// Gets the DDEC 10 Application and Installation (DDEC A/I) Manual for Cascadia for DDEC 10.
        /// </summary>
        public static Link DDEC10AIManual
        {
            get
            {
                return Link.AvailableLinks.GetLinkOrEmpty("Reference_DDEC10AandIManual");
            }
        }

        /// <summary>
        /// Gets the DDEC 13 Application and Installation (DDEC A/I) Manual for Cascadia for DDEC 13.
        /// </summary>
        public static Link DDEC13AIManual
        {
            get
            {
                return Link.AvailableLinks.GetLinkOrEmpty("Reference_DDEC13AandIManual");
            }
        }

        /// <summary>
        /// Gets the Euro 4 Application and Installation (Euro 4 A/I) Manual for Cascadia for EURO 4.
        /// </summary>
        public static Link Euro4AIManual
        {
            get
            {
                return Link.AvailableLinks.GetLinkOrEmpty("Reference_Euro4AandIManual");
            }
        }

        /// <summary>
        /// Gets the Application and Installation (A/I) Manual for Cascadia for Detroit Transmissions.
        /// </summary>
        public static Link DetroitTransmissionsAIManual
        {
            get
            {
                return Link.AvailableLinks.GetLinkOrEmpty("Reference_DetroitTransmissionsAandIManual");
            }
        }

        /// <summary>
        /// Gets the DDEC 10 Reference Guide for Cascadia for DDEC 10.
        /// </summary>
        public static Link DDEC10ReferenceGuide
        {
            get
            {
                return Link.AvailableLinks.GetLinkOrEmpty("Reference_DDEC10ReferenceGuide");
            }
        }

        /// <summary>
        /// Gets the DDEC 13 Reference Guide for Cascadia for DDEC 13.
        /// </summary>
        public static Link DDEC13ReferenceGuide
        {
            get
            {
                return Link.AvailableLinks.GetLinkOrEmpty("Reference_DDEC13ReferenceGuide");
            }
        }

        /// <summary>
        /// Gets the Data Mining Reports for Cascadia.
        /// </summary>
        public static Link DataMiningReports
        {
            get
            {
                return Link.AvailableLinks.GetLinkOrEmpty("Reference_DataMining_Reports");
            }
        }

        /// <summary>
        /// Gets the Vehicle Electrical System Troubleshooting Manual for Cascadia.
        /// </summary>
        public static Link VehicleElectricalSystemTroubleshootingManual
        {
            get
            {
                // The Vehicle_ keys are separate map entries, one per manual. Adding a manual
                // means adding both a property here and an entry in the map.
                return Link.AvailableLinks.GetLinkOrEmpty("Vehicle_CascadiaElectricalSystemManual");
            }
        }

        /// <summary>
        /// Gets the Vehicle Fault Codes Troubleshooting Manual for Cascadia.
        /// </summary>
        public static Link VehicleFaultCodesTroubleshootingManual
        {
            get
            {
                return Link.AvailableLinks.GetLinkOrEmpty("Vehicle_CascadiaFaultCodesManual");
            }
        }

        /// <summary>
        /// Gets the Vehicle Service Literature for Cascadia.
        /// </summary>
        public static Link VehicleServiceLiterature
        {
            get
            {
                return Link.AvailableLinks.GetLinkOrEmpty("Reference_VehicleServiceLiterature");
            }
        }

        /// <summary>
        /// Gets the Data Link Troubleshooting Manual for Cascadia.
        /// </summary>
        public static Link VehicleDataLinkTroubleshootingManual
        {
            get
            {
                return Link.AvailableLinks.GetLinkOrEmpty("Vehicle_CascadiaDataLinkManual");
            }
        }

        /// <summary>
        /// Gets the HVAC System Troubleshooting Manual for Cascadia.
        /// </summary>
        public static Link VehicleHvacTroubleshootingManual
        {
            get
            {
                return Link.AvailableLinks.GetLinkOrEmpty("Vehicle_CascadiaHVACSystemManual");
            }
        }

        /// <summary>
        /// Gets the Instrument Cluster Troubleshooting Manual for Cascadia.
        /// </summary>
        public static Link VehicleInstrumentTroubleshootingManual
        {
            get
            {
                return Link.AvailableLinks.GetLinkOrEmpty("Vehicle_CascadiaInstrumentCluster");
            }
        }

        /// <summary>
        /// Gets the Lighting System Troubleshooting Manual for Cascadia.
        /// </summary>
        public static Link VehicleLightingSystemTroubleshootingManual
        {
            get
            {
                return Link.AvailableLinks.GetLinkOrEmpty("Vehicle_CascadiaLightingSystemOverview");
            }
        }

        /// <summary>
        /// Gets the Dome Lighting Troubleshooting Manual for Cascadia.
        /// </summary>
        public static Link VehicleDomeLightingTroubleshootingManual
        {
            get
            {
                return Link.AvailableLinks.GetLinkOrEmpty("Vehicle_CascadiaDomeLightingManual");
            }
        }

        /// <summary>
        /// Gets the Windshield Washer System Troubleshooting Manual for Cascadia.
        /// </summary>
        public static Link VehicleWindshieldTroubleshootingManual
        {
            get
            {
                return Link.AvailableLinks.GetLinkOrEmpty("Vehicle_CascadiaWindshieldWasherManual");
            }
        }

        /// <summary>
        /// Gets the Backup Lights and Alarm Troubleshooting Manual for Cascadia.
        /// </summary>
        public static Link VehicleBackupLightsTroubleshootingManual
        {
            get
            {
                return Link.AvailableLinks.GetLinkOrEmpty("Vehicle_CascadiaBackupLightsAndAlarm");
            }
        }

        /// <summary>
        /// Gets the Anti-Lock Brakes Troubleshooting Manual for Cascadia.
        /// </summary>
        public static Link VehicleAbsTroubleshootingManual
        {
            get
            {
                return Link.AvailableLinks.GetLinkOrEmpty("Vehicle_CascadiaABSManual");
            }
        }

        /// <summary>
        /// Gets the Power Steering System Troubleshooting Manual for Cascadia.
        /// </summary>
        public static Link VehiclePowerSteeringTroubleshootingManual
        {
            get
            {
                return Link.AvailableLinks.GetLinkOrEmpty("Vehicle_CascadiaPowerSteeringSystem");
            }
        }

        /// <summary>
        /// Gets the Starting and Charging System Troubleshooting Manual for Cascadia.
        /// </summary>
        public static Link VehicleStartingTroubleshootingManual
        {
            get
            {
                return Link.AvailableLinks.GetLinkOrEmpty("Vehicle_CascadiaStartingAndCharging");
            }
        }

        /// <summary>
        /// Gets the Clutch Troubleshooting Manual for Cascadia.
        /// </summary>
        public static Link VehicleClutchTroubleshootingManual
        {
            get
            {
                return Link.AvailableLinks.GetLinkOrEmpty("Vehicle_CascadiaClutch");
            }
        }

        /// <summary>
        /// Gets the Cruise Control Troubleshooting Manual for Cascadia.
        /// </summary>
        public static Link VehicleCruiseControlTroubleshootingManual
        {
            get
            {
                return Link.AvailableLinks.GetLinkOrEmpty("Vehicle_CascadiaCruiseControl");
            }
        }

        /// <summary>
        /// Gets the Wiring Diagram Troubleshooting Manual for Cascadia.
        /// </summary>
        public static Link VehicleWiringDiagramITroubleshootingManual
        {
            get
            {
                return Link.AvailableLinks.GetLinkOrEmpty("Vehicle_CascadiaWiringDiagramI");
            }
        }

        /// <summary>
        /// Gets the Truck Wiring (Page-to-Page Reference) Troubleshooting Manual for Cascadia.
        /// </summary>
        public static Link VehicleWiringDiagramIITroubleshootingManual
        {
            get
            {
                return Link.AvailableLinks.GetLinkOrEmpty("Vehicle_CascadiaWiringDiagramII");
            }
        }
        #endregion Standard Application Profile Links


        /// <summary>
        /// Gets the link for accessing the help for the specified <paramref name="panelId"/>
        /// </summary>
        /// <param name="panelId">The panel Id to obtain help for.</param>
        /// <returns>The relevant <see cref="Link"/> that describes help for the specified <paramref name="panelId"/>.</returns>
        public static Link GetViewLink(PanelIdentifier panelId)
        {
            // The map keys do not always follow the enum names. Instruments maps to
            // View_Instrumentation and Faults maps to View_FaultCodes, so check the map
            // before renaming a key.
            switch (panelId)
            {
                case PanelIdentifier.Faults:
                    return Link.AvailableLinks.GetLinkOrEmpty("View_FaultCodes");
                case PanelIdentifier.Identification:
                    return Link.AvailableLinks.GetLinkOrEmpty("View_Identification");
                case PanelIdentifier.Instruments:
                    return Link.AvailableLinks.GetLinkOrEmpty("View_Instrumentation");
                case PanelIdentifier.Parameters:
                    return Link.AvailableLinks.GetLinkOrEmpty("View_Parameters");
                case PanelIdentifier.ProgramDevice:
                    return Link.AvailableLinks.GetLinkOrEmpty("View_ProgramDevice");
                case PanelIdentifier.ServiceRoutines:
                    return Link.AvailableLinks.GetLinkOrEmpty("View_ServiceRoutines");
                case PanelIdentifier.InputOutputControl:
                    return Link.AvailableLinks.GetLinkOrEmpty("View_InputOutputControl");
                case PanelIdentifier.Troubleshooting:
                    return Link.AvailableLinks.GetLinkOrEmpty("View_Troubleshooting");
                default:
                    // Any panel not listed, including values added to PanelIdentifier later, gets
                    // Link.Empty and therefore no view help until a case is added here.
                    return Link.Empty;
            }
        }
    }
}
