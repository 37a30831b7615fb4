/*
 * Keeps a process-wide license state built from a settings record stored encrypted in the registry
 * and from the current server registration. The constructor, which runs once for the static
 * instance, reads the record, measures the time since the last recorded run and moves that run
 * forward to now. It also sets expiry and remaining time from whether the registration is valid.
 * It subscribes to registration changes; on each change it raises KeysChanged, passes the read and
 * write levels to SapiManager and rewrites an encrypted token file. Disposing writes the record
 * back, encrypted under classes root and as plain XML under the local-machine software key, and a
 * separate first-run timestamp is stored the same way under a second key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using EvroRia.Common;
using EvroRia.Security.Cryptography;
using Microsoft.Win32;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using System.Management;
using System.Security.AccessControl;
using System.Security.Permissions;
using System.Reflection;
using System.Globalization;
using System.Threading;

namespace EvroRia.Settings
{
	public sealed class LicenseManager : IDisposable
	{
		#region Data

		/// <summary>
		/// Created by the static initializer, so the constructor's registry read, registration
		/// subscription and token write happen when the class is first used.
		/// </summary>
		static LicenseManager licenseManager = new LicenseManager();

		/// <summary>
		/// Holds the registration's write level, set by UpdateAccessLevels.
		/// </summary>
		int accessLevel;

		/// <summary>
		/// Null until Special is first read, then cached for the life of the instance.
		/// </summary>
		bool? special;

		EventHandler keysChanged;

		LicenseManagerSettings licenseManagerSettings;
		/// <summary>
		/// Stays zero when no stored record could be read.
		/// </summary>
		TimeSpan timeSpanSinceLastRun;
		TimeSpan timeSpanRemaining;
		bool expired;

		#endregion

		#region Events

		/// <summary>
		/// Both accessors swap the delegate in a compare-exchange loop: if another thread changed
		/// keysChanged between the read and the exchange, the returned value differs from the
		/// snapshot and the combine or remove is retried on the newer list, so concurrent
		/// subscriptions are not lost.
		/// </summary>
		public event EventHandler KeysChanged
		{
			add
			{
				EventHandler eventHandler = keysChanged;
				EventHandler eventHandler2;

				do
				{
					eventHandler2 = eventHandler;
					EventHandler eventHandler3 = (EventHandler)Delegate.Combine( eventHandler2, value );
					eventHandler = Interlocked.CompareExchange( ref keysChanged, eventHandler3, eventHandler2 );
				}
				while( eventHandler != eventHandler2 );
			}
			remove
			{
				EventHandler eventHandler = keysChanged;
				EventHandler eventHandler2;

				do
				{
					eventHandler2 = eventHandler;
					EventHandler eventHandler3 = (EventHandler)Delegate.Remove( eventHandler2, value );
					eventHandler = Interlocked.CompareExchange( ref keysChanged, eventHandler3, eventHandler2 );
				}
				while( eventHandler != eventHandler2 );
			}
		}

		#endregion

		#region Properties

		public static LicenseManager GlobalInstance
		{
			get
			{
				return licenseManager;
			}
		}

		public TimeSpan TimeSpanSinceLastRun
		{
			get
			{
				return timeSpanSinceLastRun;
			}
		}

		public TimeSpan TimeSpanRemaining
		{
			get
			{
				return timeSpanRemaining;
			}
		}

		public bool Expired
		{
			get
			{
				return expired;
			}
		}

		#endregion

		#region Constructors

		public LicenseManager()
		{
			// Null when the registry value is missing or unreadable, which leads to a fresh
			// default record.
			licenseManagerSettings = DeserializeLicenseManagerSettings();
			DateTime currentRun = DateTime.UtcNow;

			if( licenseManagerSettings != null )
			{
				timeSpanSinceLastRun = currentRun - licenseManagerSettings.LastRun;
			}
			else
			{
				licenseManagerSettings = new LicenseManagerSettings();
			}

			// LastRun only moves forward; if the stored value is later than now, it is kept and
			// timeSpanSinceLastRun is negative.
			if( currentRun > licenseManagerSettings.LastRun )
			{
				licenseManagerSettings.LastRun = currentRun;
			}

			// Starts expired with zero time left; only a valid registration changes this, to not
			// expired with TimeSpan.MaxValue remaining. Registration changes later do not
			// recompute these.
			timeSpanRemaining = new TimeSpan( 0 );
			expired = true;

			if( ServerRegistration.GlobalInstance.Valid == true )
			{
				expired = false;
				timeSpanRemaining = TimeSpan.MaxValue;
			}
			
			ServerRegistration.GlobalInstance.ServerRegistrationChanged += ServerRegistration_Changed;

			UpdateAccessLevels();
			UpdateDddlToken();
		}

		/// <summary>
		/// Writes nothing when ComputerId is null or empty. Otherwise the token is the computer id,
		/// the registration's validity ("True"/"False") and its expiration, each followed by a
		/// comma; month 3, day 5, 9:07 come out after the year as "/3/5 0907", since only hour and
		/// minute are zero-padded.
		/// </summary>
		void UpdateDddlToken()
		{
			if( !string.IsNullOrEmpty( ApplicationInformation.ComputerId ) )
			{
				bool valid = ServerRegistration.GlobalInstance.Valid;
				DateTime date = ServerRegistration.GlobalInstance.ExpirationDate;

				// the format:
				// computerId,valid(true/false),license expiration(2008/03/28 2313),

				String dddlToken = String.Format( CultureInfo.InvariantCulture, "{0},{1},{2}/{3}/{4} {5:00}{6:00},",
					ApplicationInformation.ComputerId.ToString(),
					valid.ToString(),
					date.Year, date.Month, date.Day, date.Hour, date.Minute
					);

				// Encode the token to UTF-8
				byte[] encBytes = System.Text.Encoding.UTF8.GetBytes( dddlToken );

				// The path is passed through EncryptFileName before the write check and the
				// encrypted write.
				string filename = FileEncryptionProvider.EncryptFileName( Path.Combine( Directories.DrumrollDownloadData, "DDDLLicense.xml" ) );

				FileManagement.EnsureWritePossible( filename );
				FileEncryptionProvider.WriteEncryptedFile( encBytes, filename, true );
			}
		}

		#endregion

		#region Finalize/Dipose methods

		/// <summary>
		/// Dispose(false) does nothing, so the settings record is only written when Dispose is
		/// called explicitly.
		/// </summary>
		~LicenseManager()
		{
			Dispose( false );
		}

		public void Dispose()
		{
			Dispose( true );
			System.GC.SuppressFinalize( this );
		}

		public void Dispose( bool disposing )
		{
			if( disposing )
			{
				SerializeLicenseManagerSettings( licenseManagerSettings );
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// The key path includes the assembly's major version, so each major version keeps its own
		/// record; CreateSubKey creates the key if absent. Returns null if the value is absent, not
		/// a string, or fails to decrypt or parse.
		/// </summary>
		public static LicenseManagerSettings DeserializeLicenseManagerSettings()
		{
			LicenseManagerSettings licenseManagerSettings = null;

			//Used for the CLSID extension
			Type type = typeof( LicenseManager );
			Assembly assembly = type.Assembly;

			String clsId = String.Format( CultureInfo.InvariantCulture, "CLSID\\{{4C9FF953-8BE7-41ce-B46F-5B4097AC7CC2}}\\DR\\{0}\\Settings", assembly.GetName().Version.Major );

			RegistryKey registryKey = Registry.ClassesRoot.CreateSubKey( clsId );

			Object value = registryKey.GetValue( "Value" );
			if( value != null )
			{
				String encryptedRegValue = value as String;
				if( encryptedRegValue != null )
				{
					licenseManagerSettings = (LicenseManagerSettings) DeserializeObject( encryptedRegValue, true );
				}
			}

			return licenseManagerSettings;
		}

		public static void SerializeLicenseManagerSettings( LicenseManagerSettings value )
		{
			Type type = typeof( LicenseManager );
			Assembly assembly = type.Assembly;

			String clsId = String.Format( CultureInfo.InvariantCulture, "CLSID\\{{4C9FF953-8BE7-41ce-B46F-5B4097AC7CC2}}\\DR\\{0}\\Settings", assembly.GetName().Version.Major );

			String encryptedSettings = LicenseManager.SerializeObject( value, true );
			RegistryKey registryKey = Registry.ClassesRoot.CreateSubKey( clsId );
			registryKey.SetValue( "Value", encryptedSettings );

			//Also save the unencrypted settings under the local machine key
			RegistryKey serialsRegistryKey = Registry.LocalMachine.CreateSubKey( String.Format( CultureInfo.InvariantCulture, "Software\\EvroRia\\Drumroll\\{0}", assembly.GetName().Version.Major ) );
			// This unencrypted copy is only written; the encrypted value under classes root is the
			// one read back.
			serialsRegistryKey.SetValue( "License", SerializeObject( value, false ) );
		}

		/// <summary>
		/// Returns the stored first-run time; if it is missing or unreadable, the current UTC time
		/// is stored and returned, so the first call fixes the value for later calls.
		/// </summary>
		public static DateTime DeserializeFirstRun()
		{
			bool isFirstRunSerialized = false;

			DateTime firstRun = DateTime.FromFileTime( 0 );

			//Used for the CLSID extension
			Type type = typeof( LicenseManager );
			Assembly assembly = type.Assembly;

			String clsId = String.Format( CultureInfo.InvariantCulture, "CLSID\\{{6F0FDED8-2BF6-4e7b-A0D9-430D91FF533D}}\\DR\\{0}\\Settings", assembly.GetName().Version.Major );

			RegistryKey registryKey = Registry.ClassesRoot.CreateSubKey( clsId );

			Object value = registryKey.GetValue( "Value" );
			if( value != null )
			{
				String encryptedRegValue = value as String;
				if( encryptedRegValue != null )
				{
					Object obj = DeserializeObject( encryptedRegValue, true );

					// if we can deserialize the first run, use that value
					if( obj != null )
					{
						firstRun = (DateTime) obj;
						isFirstRunSerialized = true;
					}
				}
			}

			// If we can't find a suitable run, then serialize and use the current time
			if( !isFirstRunSerialized )
			{
				DateTime now = DateTime.UtcNow;
				SerializeFirstRun( now );
				firstRun = now;
			}

			return firstRun;
		}

		public static void SerializeFirstRun( DateTime value )
		{
			Type type = typeof( LicenseManager );
			Assembly assembly = type.Assembly;

			String clsId = String.Format( CultureInfo.InvariantCulture, "CLSID\\{{6F0FDED8-2BF6-4e7b-A0D9-430D91FF533D}}\\DR\\{0}\\Settings", assembly.GetName().Version.Major );

			RegistryKey registryKey = Registry.ClassesRoot.CreateSubKey( clsId );

			String s = SerializeObject( value, true );
			registryKey.SetValue( "Value", s );
			RegistryKey serialsRegistryKey = Registry.LocalMachine.CreateSubKey( String.Format( CultureInfo.InvariantCulture, "Software\\EvroRia\\Drumroll\\{0}", assembly.GetName().Version.Major ) );
			// The plain copy uses DateTime.ToString with the current culture, unlike the
			// XML-serialized encrypted copy.
			serialsRegistryKey.SetValue( "FirstRun", value.ToString() );
		}

		/// <summary>
		/// Decrypts when asked, then parses the XML; XML, format and cryptographic exceptions yield
		/// null, while any other exception propagates to the caller.
		/// </summary>
		private static Object DeserializeObject( String s, bool encrypt )
		{
			Object result = null;

			try
			{
				String decvalue;
				if( encrypt == true )
				{
					decvalue = EncryptionProvider.Decrypt( s );
				}
				else
				{
					decvalue = s;
				}
				result = SettingsXmlDocument.DeserializeObject( decvalue );
			}
			catch( XmlException )
			{
			}
			catch( FormatException )
			{
			}
			catch( System.Security.Cryptography.CryptographicException )
			{
			}

			return result;
		}

		/// <summary>
		/// Reverse order of DeserializeObject: serialize to XML first, then optionally encrypt.
		/// </summary>
		private static String SerializeObject( Object o, bool encrypt )
		{
			String result;

			String ser = SettingsXmlDocument.SerializeObject( o );
			if( encrypt == true )
			{
				result = EncryptionProvider.Encrypt( ser );
			}
			else
			{
				result = ser;
			}

			return result;
		}

		#endregion

		#region Properties

		public int AccessLevel
		{
			get
			{
				return accessLevel;
			}
		}

		/// <summary>
		/// ApplicationInformation.Special takes precedence; otherwise the registration's value is
		/// taken at first read, and later registration changes do not refresh it.
		/// </summary>
		public bool Special
		{
			get
			{
				if( this.special == null )
				{
					if( ApplicationInformation.Special == true )
					{
						this.special = true;
					}
					else
					{
						this.special = ServerRegistration.GlobalInstance.Special;
					}
				}

				return this.special.Value;
			}
		}

		#endregion

		#region Event handlers

		/// <summary>
		/// Subscribers are notified before access levels and the token file are refreshed, so a
		/// handler reading AccessLevel still sees the previous level.
		/// </summary>
		private void ServerRegistration_Changed( object sender, EventArgs e )
		{
			if( this.keysChanged != null )
			{
				this.keysChanged( this, new EventArgs() );
			}

			UpdateAccessLevels();
			UpdateDddlToken();
		}

		/// <summary>
		/// AccessLevel keeps only the write level, while SapiManager receives both levels.
		/// </summary>
		void UpdateAccessLevels()
		{
			SapiManager sapiManager = SapiManager.GlobalInstance;
			int readLevel = ServerRegistration.GlobalInstance.ReadLevel;
			int writeLevel = ServerRegistration.GlobalInstance.WriteLevel;

			this.accessLevel = writeLevel;

			sapiManager.UpdateAccessLevels( readLevel, writeLevel );
		}

		#endregion
	}
}
