using EvroRia.Interfaces;
using System;
using System.Collections.Generic;
using SapiLayer1;
using System.Collections;
using System.Security.Permissions;
using System.Globalization;

namespace EvroRia.Common
{
    /// <summary>
    /// Access Level Information class used as the info panel for when the user
    /// selects the ECM node
    /// </summary>
    public sealed class AccessLevelInformation : IComponentInformation
    {
        #region IComponentInformation

        /// <summary>
        /// This panel only exposes values; adding or updating entries is refused with
        /// NotImplementedException.
        /// </summary>
        void IComponentInformation.Add(string uniqueId, string name, string value, bool visible)
        {
            throw new NotImplementedException("Object is read only");
        }

        void IComponentInformation.UpdateValue(string uniqueId, string value, bool visible)
        {
            throw new NotImplementedException("Object is read only");
        }

        #endregion

        #region IInformation

        /// <summary>
        /// Gets the list of available identifiers.
        /// </summary>
        /// <value>The identifiers.</value>
        public IEnumerable<string> Identifiers
        {
            get
            {
                // The three supported ids. GetName, GetValue and GetVisible throw
                // InvalidOperationException for any other id.
                return new string[] { Components.InfoReadLevel, Components.InfoWriteLevel, Components.InfoHardwareLevel };
            }
        }

        /// <summary>
        /// Gets the name of the specified id.
        /// </summary>
        /// <param name="uniqueId">The id.</param>
        /// <returns>The name.</returns>
        public string GetName(string uniqueId)
        {

            if (uniqueId == Components.InfoReadLevel)
            {
                return Properties.Resources.ComponentInfo_ReadLevel;
            }
            else if (uniqueId == Components.InfoWriteLevel)
            {
                return Properties.Resources.ComponentInfo_WriteLevel;
            }
            else if (uniqueId == Components.InfoHardwareLevel)
            {
                string value;
                try
                {
                    // Guarded like the hardware value in GetValue; a NullReferenceException falls
                    // back to the error-reading resource text.
                    value = Properties.Resources.ComponentInfo_HardwareLevel;
                }
                catch (NullReferenceException)
                {
                    value = Properties.Resources.ComponentInfo_ErrorReadingValue;
                }

                return value;
            }
            else
            {
                throw new InvalidOperationException("Unknown id");
            }
        }

        /// <summary>
        /// Gets the value associated with the specified id, so the User Interface can display it.
        /// </summary>
        /// <param name="uniqueId">The id.</param>
        /// <returns>A string representation of a value.</returns>
        public string GetValue(string uniqueId)
        {
            if (uniqueId == Components.InfoReadLevel)
            {
                // Invariant culture keeps the numeric text independent of the user's regional
                // settings.
                return SapiManager.GlobalInstance.ReadAccessLevel.ToString(CultureInfo.InvariantCulture);
            }
            else if (uniqueId == Components.InfoWriteLevel)
            {
                return SapiManager.GlobalInstance.WriteAccessLevel.ToString(CultureInfo.InvariantCulture);
            }
            else if (uniqueId == Components.InfoHardwareLevel)
            {
                string value;
                try
                {
                    // A NullReferenceException anywhere in this chain yields fixed fallback text
                    // instead of propagating to the panel.
                    value = SapiManager.GlobalInstance.Sapi.HardwareAccess.ToString(CultureInfo.InvariantCulture);
                }
                catch (NullReferenceException)
                {
                    value = "Error reading value";
                }

                return value;
              
            }
            else
            {
                throw new InvalidOperationException("Unknown id");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the specified id is visible to the UI
        /// </summary>
        /// <param name="uniqueId">The id.</param>
        /// <returns><c>true</c> if visible, <c>false</c> otherwise.</returns>
        public bool GetVisible(string uniqueId)
        {
            if (uniqueId == Components.InfoReadLevel
                || uniqueId == Components.InfoWriteLevel
                || uniqueId == Components.InfoHardwareLevel)
            {
                // Every known id is always visible; an unknown id is rejected rather than reported
                // as hidden.
                return true;
            }
            else
            {
                throw new InvalidOperationException("Unknown name");
            }
        }

        /// <summary>
        /// Gets a list of all the commands. Maybe be null if not supported.
        /// </summary>
        /// <value>
        /// The list of commands, possibly null.
        /// </value>
        public IList<ICommand> Command
        {
            // This panel offers no commands, so callers must accept null.
            get { return null; }
        }

        #endregion
    }
}
