/*
 * A plain data holder whose public parameterless constructor and read-write properties fit the
 * XmlSerializer the file imports. The setters store values without any checks, and no property
 * depends on another.
 */
using System;
using System.Xml.Serialization;

using EvroRia.Collections;

namespace EvroRia.Settings
{
    /// <summary>
    /// Settings object holding the last-run time and the locked flag.
    /// </summary>
    public class LicenseManagerSettings
    {
        #region Constructors
        /// <summary>
        /// Nothing is assigned here, so lastRun stays DateTime.MinValue and locked stays false
        /// until they are set.
        /// </summary>
        public LicenseManagerSettings()
        {
        }
        #endregion

        #region Member Variables
        private DateTime lastRun;
        private bool locked;
        #endregion

        #region Public Variables
        public DateTime LastRun
        {
            get
            {
                return lastRun;
            }
            set
            {
                this.lastRun = value;
            }
        }

        public bool Locked
        {
            get
            {
                return locked;
            }
            set
            {
                this.locked = value;
            }
        }

        public static int Checksum
        {
            get
            {
                Random rnd = new Random();
                return rnd.Next();
            }
            set
            {
                // don't do anything.
            }
        }

        #endregion


    }
}
