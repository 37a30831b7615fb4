using System;
using System.Xml;
using EvroRia.Settings;
using EvroRia.Common.Status;
using EvroRia.Net.Properties;
using EvroRia.Security.Cryptography;

namespace EvroRia.Net
{
	/// <summary>
	/// Metadata about a piece of firmware kept in edex online.
	/// </summary>
	public class FirmwareInformation
	{
		private string device;
		private string version;
		private string key;
		private string fileName;
		private string description;

		#region Properties

		/// <summary>
		/// The name of the device should be left intact.
		/// </summary>
		public string Device { get { return this.device; } }

		/// <summary>
		/// Reports the Part's Version, partnumbers should be left intact.
		/// </summary>
		public string Version
		{
			get { return this.version; }
			// Only Version and Description can change after construction; Device, Key and FileName
			// keep the values read from the node.
			set { this.version = value; }
		}

		/// <summary>
		/// Reports the key needed to find this record on the server, should be left intact.
		/// </summary>
		public string Key { get { return this.key; } }

		/// <summary>
		/// Filename of the firmware
		/// </summary>
		public string FileName
		{
			get { return this.fileName; }
		}

		/// <summary>
		/// Description of the hardware (null if not in file) 
		/// </summary>
		public string Description
		{
			get { return this.description; }
			set { this.description = value; }
		}

		#endregion

		/// <summary>
		/// Nothing much we can do about validating anything from the xml node.
		/// </summary>
		internal FirmwareInformation(XmlNode node)
		{
			// device, key and filename are required: a missing one makes the indexer return null
			// and Value throws NullReferenceException.
			this.device = node.Attributes["device"].Value;
			this.key = node.Attributes["key"].Value;
			this.fileName = node.Attributes["filename"].Value;
			// Some of our elements do not have these properties, so they are read as optional attributes.
			this.version = Utility.GetAttribute(node, "version");
			this.description = Utility.GetAttribute(node, "description");
		}

		/// <summary>
		/// Writes the same five attribute names the constructor reads, so a written node can be
		/// read back.
		/// </summary>
		internal void Write(XmlNode node)
		{
			Utility.CreateAttribute(node, "device", this.device);
			Utility.CreateAttribute(node, "version", this.version);
			Utility.CreateAttribute(node, "key", this.key);
			Utility.CreateAttribute(node, "filename", this.fileName);
			Utility.CreateAttribute(node, "description", this.description);
		}
	}
}
