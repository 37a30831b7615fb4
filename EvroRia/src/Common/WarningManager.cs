using System;
using System.Globalization;
using System.Windows.Forms;
using EvroRia.Common.Properties;

namespace EvroRia.Common
{
    /// <summary>
    /// Performs an advise-and-consent procedure before performing a specific
    /// function that may cause an ECM error, such as requesting seed or transfer
    /// while not in certain Modes and States.
    /// </summary>
    public class WarningManager
    {
        /// <summary>
        /// Null or empty means log labels are written without a prefix.
        /// </summary>
        private string labelPrefix;

        /// <summary>
        /// Initializes a new instance of the <see cref="WarningManager"/> class
        /// using the format message, the default job name and no
        /// prefix for log labels.
        /// </summary>
        /// <param name="message">A compound format message where <c>&#x7b;0&#x7d;</c>
        /// is replaced with the job name.</param>
        public WarningManager(string message)
            : this(message, null)
        {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="WarningManager"/> class
        /// using the format message and the job name and no
        /// prefix for log labels.
        /// </summary>
        /// <param name="messageFormat">A compound format message where <c>&#x7b;0&#x7d;</c>
        /// is replaced with the job name.</param>
        /// <param name="jobName">The reference name of the data acquisition or
        /// communication activity that requires confirmation.</param>
        public WarningManager(string messageFormat, string jobName)
            : this(messageFormat, jobName, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WarningManager"/> class
        /// using the specified format message, job name, and the specified
        /// prefix for log labels.
        /// </summary>
        /// <param name="messageFormat">A compound format message where <c>&#x7b;0&#x7d;</c>
        /// is replaced with the job name.</param>
        /// <param name="jobName">The reference name of the data acquisition or
        /// communication activity that requires confirmation.</param>
        /// <param name="labelPrefix">The prefix for log labels.</param>
        public WarningManager(string messageFormat, string jobName, string labelPrefix)
        {
            // Null and empty are treated alike for both the job name and the format; each falls
            // back to its resource default.
            string jobReference;
            if (string.IsNullOrEmpty(jobName))
            {
                jobReference = Resources.DefaultJobName;
            }
            else
            {
                jobReference = jobName;
            }

            if (string.IsNullOrEmpty(messageFormat))
            {
                // The message is formatted once, here, with the culture current at construction,
                // and later culture changes do not update Message. A format whose placeholders go
                // beyond {0} throws FormatException.
                message = string.Format(CultureInfo.CurrentCulture, Resources.DefaultWarningMessageFormat, jobReference);
            }
            else
            {
                message = string.Format(CultureInfo.CurrentCulture, messageFormat, jobReference);
            }
            
            this.labelPrefix = labelPrefix;
            
            // Subscribes to the global instance, so any change to the active channel list re-arms
            // the warning for this manager through Reset.
            SapiManager.GlobalInstance.ActiveChannelsListChanged += OnActiveChannelsListChanged;
        }

        #region Message Property

        private string message;

        /// <summary>
        /// Gets the message to present to the user. This message will be presented as a string.
        /// A "Yes" or "No" reply is required from the user to proceed. If "Yes" is selected
        /// from the message, <see cref="RequestContinue"/> will return true. If "No" is selected
        /// from the message, <see cref="RequestContinue"/> will return false.
        /// </summary>
        /// <value>The message to present to the user.</value>
        public string Message
        {
            get { return message; }
        }
        
        #endregion

        #region Reset and Active Channels Changed Event Handling

        // this was added for when the communications channel got disconnected
        // but DrumRoll wasn't showing the warning
        // because it thought it already showed the warning
        private void OnActiveChannelsListChanged(object sender, EventArgs e)
        {
            Reset();
        }

        #endregion

        #region RequestContinue Method

        // This field indicate whether we should display a warning or not
        // at this time.
        private bool warningRequired = true;

        /// <summary>
        /// Request that the user confirms they wish to continue after being advised
        /// to first shut down Diesel ECM communications and any other data acquisition
        /// that uses communications.
        /// As long as the warning was ever acknowledged,
        /// this method will return true but will not display the message again.
        /// </summary>
        /// <returns>True if communications can continue;
        /// otherwise, false.</returns>
        public bool RequestContinue()
        {
            bool resultingContinue = false;

            // Short-circuits: once acknowledged, no dialog is shown. The second button, No, is the
            // default, so pressing Enter declines. Declining leaves warningRequired true, so the
            // next call asks again.
            if (!warningRequired || DialogResult.Yes == MessageBox.Show(Message, ApplicationInformation.ProductName,
                                               MessageBoxButtons.YesNo, MessageBoxIcon.Warning,
                                               MessageBoxDefaultButton.Button2, 0))
            {
                // Logging is skipped when no Sapi instance exists or logging is off; the user's
                // choice still takes effect.
                if (SapiManager.GlobalInstance.Sapi != null &&
                    SapiManager.GlobalInstance.Sapi.LogFiles.Logging)
                {
                    string data;
                    // Must be read before warningRequired is cleared below. It tells a fresh
                    // acknowledgement from a repeated one in the log.
                    if (warningRequired)
                    {
                        data = Resources.MessageUserAcknowledgedCaution;
                    }
                    else
                    {
                        data = Resources.MessageUserPreviouslyAcknowledgedCaution;
                    }

                    if (!string.IsNullOrEmpty(labelPrefix))
                    {
                        SapiManager.GlobalInstance.Sapi.LogFiles.LabelLogWithPrefix(labelPrefix, data);
                    }
                    else
                    {
                        SapiManager.GlobalInstance.Sapi.LogFiles.LabelLog(data);
                    }
                }

                // Cleared only after a Yes or an earlier acknowledgement. It stays clear until
                // Reset or a channel list change.
                warningRequired = false;
                resultingContinue = true;
            }

            return resultingContinue;
        }

        #endregion

        /// <summary>
        /// Reset the manager to allow it to display the warning again to the
        /// next <see cref="RequestContinue"/> request.
        /// </summary>
        public void Reset()
        {
            warningRequired = true;
        }
    }
}
