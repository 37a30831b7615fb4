using System;
using System.Drawing;
using EvroRia.Reflection;

namespace EvroRia.Product
{
	/// <summary>
	/// Provides an abstract platform for specific branding implementations.
	/// </summary>
	/// <threadsafety static="true" instance="true"/>
	public abstract class BrandingBase
	{
		#region - Public Properties -

		/// <summary>
		/// Gets the name of the #version of Diagnostic EDT&reg; Toolbox.
		/// </summary>
		/// <value>The product name.</value>
		public abstract String ProductName
		{
			// Every branding must supply this value. ApplicationName falls back to it.
			get;
		}

		/// <summary>
		/// Gets the legacy name of the depot unit version of Diagnostic EDT&reg; Toolbox.  It is used to permit unchanged functionality in existing EZ-ECM software.
		/// </summary>
		/// <value>The legacy product name for depot units.</value>
		public virtual String LegacyDepotProductName
		{
			get
			{
				// Null is the default, meaning no legacy depot name.
				return null;
			}
		}

		/// <summary>
		/// Gets the name of the Diagnostic EDT&reg; Toolbox application.
		/// </summary>
		/// <value>The product name.</value>
		public virtual String ApplicationName
		{
			// Unless overridden, this follows ProductName, so overriding ProductName alone also
			// changes the application name.
			get { return ProductName; }
		}

		/// <summary>
		/// Gets the required <see cref="DeviceApplicationConfiguration"/> name of a configuration for the branded application or a <c><b>null</b></c> string if no configuration is required on another system.
		/// </summary>
		/// <value>The name of the required remote configuration or <c><b>null</b></c> string if no remote configuration is required.</value>
		public virtual string RequiredRegisteredApplicationName
		{
			// Null means no remote configuration is required.
			get { return null; }
		}

		/// <summary>
		/// Gets the extra (aka custom branding) access level for the application.
		/// </summary>
		public virtual Int32 ProductAccessLevel
		{
			// IsPanelVisible compares this value against each panel's minimum. At the default of
			// 1, panels requiring 2 or more are hidden.
			get { return 1; }
		}

		/// <summary>
		/// Gets the <see cref="Icon"/> to use for this product.
		/// </summary>
		/// <value>The <see cref="Icon"/> to use for this product.  Can be <c><b>null</b></c>.</value>
		public virtual Icon ProductIcon
		{
			get { return null; }
		}
		/// <summary>
		/// Gets the <see cref="ServerConnectionDesignationOption"/> used to designate server connections.
		/// </summary>
		/// <value>The <see cref="ServerConnectionDesignationOption"/> for this branding.</value>
		/// <seealso cref="ServerConnectionDesignationOption"/>
		public virtual ServerConnectionDesignationOption ServerConnectionDesignation
		{
			// DLBroker is the default designation for brandings that do not override it.
			get { return ServerConnectionDesignationOption.DLBroker; }
		}

		/// <summary>
		/// Gets a value indicating whether this branding will follow the normal flow for allowing device registration or not.
		/// </summary>
		/// <value>
		/// <c><b>False</b></c> indicates the branding will not do any device registrations.  This is the default value.  <c><b>True</b></c> indicates the branding will follow normal device registration
		/// procedures and should NOT supply an override method on our Designator class to satisfy this device's internal requirements at runtime.
		/// </value>
		public virtual bool CanRegisterDrs
		{
			get { return false; }
		}

		/// <summary>
		/// Gets the number of days prior to the expiration of a license or an upgrade key that will generate the warning on the <see cref="DDDiagnosticForm"/>.
		/// </summary>
		/// <value>
		/// <para>The number of days prior to the expiration of a license or an upgrade key that will generate the warning on the <see cref="DDDiagnosticForm"/>.  The default value is five (5) days.</para>
		/// <para>Caveat:  The passed value should never be less than zero (0) and if it is, zero (0) will be used.</para>
		/// </value>
		public virtual int SoftwareLicenseExpirationWarningPeriodDays
		{
			// The warning window defaults to 5 days and the error window to 0. With the defaults,
			// the warning starts five days before expiry and the error only at expiry.
			get { return 5; }
		}

		/// <summary>
		/// Gets the number of days prior to the expiration of a license or an upgrade key that will generate the error on the <see cref="DDDiagnosticForm"/>.
		/// </summary>
		/// <value>
		/// <para>The number of days prior to the expiration of a license or an upgrade key that will generate the error on the <see cref="DDDiagnosticForm"/>.  The default value is zero (0) days.</para>
		/// <para>Caveat:  The passed value should never be less than zero (0) and if it is, zero (0) will be used.</para>
		/// </value>
		public virtual int SoftwareLicenseExpirationErrorPeriodDays
		{
			get { return 0; }
		}

		/// <summary>
		/// Gets a value indicating if the branding implementation can export panel logic.
		/// </summary>
		/// <value>
		///   <c>true</c> if this branding implementation can export a panel logic script; otherwise, <c>false</c>.
		/// </value>
		public virtual Boolean CanExportPanelLogic
		{
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating if this branding can display busload.  If <c><b>false</b></c>, the <see cref="PreferenceData.ShowCANBusLoad"/> value is ignored at runtime.
		/// </summary>
		public virtual Boolean CanDisplayBusload
		{
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating if this branding has the ability to grant overriding of communication protocol selection preconditions.
		/// </summary>
		public virtual Boolean CanOverridePanelPreconditions
		{
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating if the <see cref="DDPrudenceForm"/> panel view mode can be filtered by passing in a ProductAccessLevel value into the view mode Qualifier.
		/// </summary>
		/// <value>
		///   <c>true</c> if the specific branded <see cref="DDPrudenceForm"/> panel view modes should be filtered based on their passed ProductAccessLevel values; otherwise, <c>false</c>.
		/// </value>
		/// <seealso cref="ProductAccessLevel"/>
		public virtual Boolean CanFilterViewByAccessLevel
		{
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating if this branding can reprogram EDEX units.
		/// </summary>
		/// <value>
		/// 	<see langword="true"/> if this branding processes is allowed to reprogram remote depots; otherwise, <see langword="false"/>.
		/// </value>
		public virtual bool CanReprogramEdexUnits
		{
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating if this branding can reprogram Depot units.
		/// </summary>
		/// <value>
		/// 	<see langword="true"/> if this branding processes is allowed to reprogram remote depots; otherwise, <see langword="false"/>.
		/// </value>
		public virtual bool CanReprogramDepotUnits
		{
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating if this branding can access the Vehicle Service Literature Web Portal and allow the user to directly import a datalogger file into the portal to open/view
		/// the report.
		/// </summary>
		/// <value>
		/// 	<see langword="true"/> if this branding can access the link to the Vehicle Service Literature web portal; otherwise, <see langword="false"/>.
		/// </value>
		public virtual bool CanAccessVehicleServiceLiteratureLink
		{
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating if this branding can access the Solvefen Reference Web Links to various service literature from the Help, Link Menu.
		/// </summary>
		/// <value>
		/// 	<see langword="true"/> if this branding can access the links to the Solvefen Reference Links; otherwise, <see langword="false"/>.
		/// </value>
		public virtual bool CanAccessSolvefenReferenceLinks
		{
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating if this branding can access the ServicePro Web Portal and allow the user to directly import a datalogger file into the portal to open/view
		/// the report.
		/// </summary>
		/// <value>
		/// 	<see langword="true"/> if this branding can access the link to the ServicePro web portal; otherwise, <see langword="false"/>.
		/// </value>
		public virtual bool CanAccessServiceProLink
		{
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating if this branding can override the configuration by part number.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this branding can override the configuration by part number; otherwise, <c>false</c>.
		/// </value>
		public virtual bool CanOverrideConfigurationByPartNumber
		{
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating if this branding has been approved to access DDEC data mining.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this branding has approved access to use the data mining function; otherwise, <c>false</c>.
		/// </value>
		public virtual bool CanAccessDataMiningInformation
		{
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating if this branding can set the data mining tag.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this branding can set the data mining tag; otherwise, <c>false</c>.
		/// </value>
		public virtual bool CanSetDataMiningTag
		{
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating if this branding has the ability to list devices (and associated parameters) by their message ID.
		/// </summary>
		public virtual bool CanListByMessage
		{
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating if this branding permits toolbox to display only the strings that correspond to the communication tool on the About dialog.
		/// </summary>
		public virtual bool UseToolLicenseBranding
		{
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating whether the branding supports importing/exporting accumulators or not.
		/// </summary>
		public virtual bool CanImportExportAccumulators
		{
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating whether the branding supports importing/exporting parameter data or not.
		/// </summary>
		public virtual bool CanImportExportParameters
		{
			// This is the only feature switch in the base that defaults to true. Brandings must
			// override it to disable parameter import and export.
			get { return true; }
		}

		/// <summary>
		/// Determines if the branding has permission to manipulate device responses.
		/// </summary>
		public virtual bool CanManipulateDeviceResponses
		{
			get { return false; }
		}

		/// <summary>
		/// Determines if the branding has permission to extract a subset of the LogViewer results into a separate LogViewer file.
		/// </summary>
		public virtual bool CanExtractSelectionToLogFile
		{
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating the minimum required amount of memory, in bytes, needed by the product brand.
		/// </summary>
		public virtual ulong ProductMinimumRequiredRam
		{
			// The value is in bytes, so the default of 1024 is 1 KiB. Brandings that need a real
			// floor override it.
			get { return 1024; }
		}

		/// <summary>
		/// Gets a value indicating the hard-coded user name to use when connecting to the server assembly. No password is hard-coded; only the user name is hard-coded.
		/// </summary>
		public virtual string FixedServerUserName
		{
			get { return string.Empty; }
		}

		/// <summary>
		/// Gets a value indicating if the application should automatically connect to the server at startup. If so, the <see cref="FixedServerUserName"/> is used to log into the server.
		/// </summary>
		public virtual bool ConnectToServerAutomaticallyAtStartup
		{
			// When overridden to true, this relies on FixedServerUserName, so the two overrides
			// belong together.
			get { return false; }
		}

		/// <summary>
		/// Gets a value that indicates whether previous hardware key was supported.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if previous hardware was supported; otherwise, <c>false</c>.
		/// </value>
		public virtual bool PreviouslySupportedHardwareKey
		{
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating if the save worksheet screen will display the export list selection for various exported files to the selected service bulletin/fsa.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if exported files access level selection is allowed; otherwise, <c>false</c>.
		/// </value>
		public virtual bool CanSelectParameterExportAccessLevel
		{
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating if this branding can access the new troubleshooting feature for diagnosing a vehicle fault without a vehicle.
		/// </summary>
		/// <value>
		///   <c>true</c> if this branding can access troubleshooting feature; otherwise, <c>false</c>.
		/// </value>
		public virtual bool CanTroubleshootVehicleFaults
		{
			get { return false; }
		}

		/// <summary>
		/// Gets the copyright information for the specific branding.
		/// </summary>
		/// <value>The copyright as a <see cref="System.String"/>.</value>
		public virtual String Copyright
		{
			get { return "Copyright © EvroRia Corporation. All rights reserved." + Environment.NewLine + "Fennero™ is a brand of EvroRia Corporation, a Evlelix company"; }
		}

		/// <summary>
		/// Gets the logo for the branding.
		/// </summary>
		/// <value>The logo to use for the branding.  Can be <c><b>null</b></c>.</value>
		public virtual Image Logo
		{
			get { return null; }
		}

		/// <summary>
		/// Gets the background <see cref="Color"/> to use for the logo.
		/// </summary>
		public virtual Color LogoBackColor
		{
			// The logo defaults to black on white. The watermark colors below default to
			// Color.Empty, which reports IsEmpty and so lets callers tell an unset color from a
			// chosen one.
			get { return Color.White; }
		}

		/// <summary>
		/// Gets the foreground <see cref="Color"/> to use for the logo.
		/// </summary>
		public virtual Color LogoForeColor
		{
			get { return Color.Black; }
		}

		/// <summary>
		/// Gets the watermark <see cref="Image"/> to use for any dialog session start dialogs (like the hardware selection dialog).
		/// </summary>
		public virtual Image PlacesWatermark
		{
			get { return null; }
		}

		/// <summary>
		/// Gets the watermark background <see cref="Color"/> to use for any the <see cref="PlacesWatermark"/> graphic.
		/// </summary>
		public virtual Color PlacesWatermarkBackColor
		{
			get { return Color.Empty; }
		}

		/// <summary>
		/// Gets the watermark foreground <see cref="Color"/> to use for the <see cref="PlacesWatermark"/> graphic.
		/// </summary>
		public virtual Color PlacesWatermarkForeColor
		{
			get { return Color.Empty; }
		}

		/// <summary>
		/// Gets the watermark alignment for the <see cref="PlacesWatermark"/> graphic.
		/// </summary>
		public virtual ContentAlignment PlacesWatermarkAlignment
		{
			// TopLeft is the base alignment for the places watermark.
			get { return ContentAlignment.TopLeft; }
		}

		/// <summary>
		/// Gets the watermark <see cref="Image"/> to use for the headers of the <see cref="ToolboxForm"/>.
		/// </summary>
		public virtual Image HeaderWatermark
		{
			get { return null; }
		}

		/// <summary>
		/// Gets the watermark background <see cref="Color"/> to use for the <see cref="HeaderWatermark"/>.
		/// </summary>
		public virtual Color HeaderWatermarkBackColor
		{
			get { return Color.Empty; }
		}

		/// <summary>
		/// Gets the watermark foreground <see cref="Color"/> to use for the the <see cref="HeaderWatermark"/>.
		/// </summary>
		public virtual Color HeaderWatermarkForeColor
		{
			get { return Color.Empty; }
		}

		/// <summary>
		/// Determines if the branding has permission to suppress last serviced window when parameter file is saved.
		/// </summary>
		public virtual bool CanCircumventLastServicedCheck
		{
			get { return false; }
		}

		#endregion

		#region - Public Methods -

		/// <summary>
		/// Indicates if a toolbox view matching a specific panel identifier should be visible.
		/// </summary>
		/// <param name="panelIdentifier">The panel identifier to match.</param>
		/// <returns><c><b>True</b></c> indicates the associated view should be visible.  <c><b>False</b></c> indicates the view should be hidden or not visible.</returns>
		/// <seealso cref="PanelIdentifier"/>
		/// <seealso cref="ProductAccessLevelAttribute"/>
		public virtual bool IsViewVisible(PanelIdentifier panelIdentifier)
		{
			// The base hides every view. A branding shows views only by overriding this method.
			return false;
		}

		/// <summary>
		/// Indicates if a toolbox panel matching a specific panel identifier and panel name should be visible.
		/// </summary>
		/// <param name="panelIdentifier">The panel identifier to match.</param>
		/// <param name="panelName">The panel name to match.</param>
		/// <param name="minProductAccessLevel">The minimum product access level required to view the panel.</param>
		/// <returns><c><b>True</b></c> indicates the associated view should be visible.  <c><b>False</b></c> indicates the view should be hidden or not visible.</returns>
		/// <seealso cref="PanelIdentifier"/>
		/// <seealso cref="ProductAccessLevelAttribute"/>
		public virtual bool IsPanelVisible(PanelIdentifier panelIdentifier, string panelName, int minProductAccessLevel)
		{
			// A panel is visible when the branding's level meets or exceeds the panel minimum. For
			// example, level 1 shows panels with a minimum of 0 or 1 and hides those with 2. The
			// identifier and name are not consulted here.
			return ProductAccessLevel >= minProductAccessLevel;
		}

		/// <summary>
		/// Gets a value indicating if this branding can view separate overriden presets.
		/// </summary>
		/// <returns><c>true</c> if this branding can view separated presets; otherwise, <c>false</c>.</returns>
		public virtual bool CanViewSeparatedPresetSettings
		{
			get { return false; }
		}

		#endregion
	}
}
