using System;
using System.Globalization;
using System.Windows.Forms;
using EvroRia.Common;
using Microsoft.Win32;
using SapiLayer1;

namespace EvroRia.Adr
{
    internal partial class FeedbackForm : StatementUIControl
    {
        /// <summary>
        /// At most this many member IDs are remembered, as registry values "0" to "9". "0" holds
        /// the most recently used one.
        /// </summary>
        private const int MaxMemberIds = 10;

        /// <summary>
        /// Initializes a new instance of the <see cref="FeedbackForm"/> class.
        /// </summary>
        /// <param name="container">The container.</param>
        internal FeedbackForm(StatementContainer container)
            : base(container)
        {
            InitializeComponent();
            GetMemberIds();
            container.TControls.SetNext(true);
            this.Result = StatementResult.Feedback;
        }

        /// <summary>
        /// Gets the feedback comments.
        /// </summary>
        /// <value>The feedback comments.</value>
        private string FeedbackComments
        {
            get { return comments.Text; }
        }

        /// <summary>
        /// Gets the member id.
        /// </summary>
        /// <value>The member id.</value>
        private string MemberId
        {
            get { return memberId.Text; }
        }

        /// <summary>
        /// Gets the order number.
        /// </summary>
        /// <value>The order number.</value>
        private string OrderNumber
        {
            get { return orderNumber.Text; }
        }

        /// <summary>
        /// Gets the additional time hours.
        /// </summary>
        /// <value>The additional time hours.</value>
        private string AdditionalTimeHours
        {
            get { return additionalTimeHoursTextbox.Text; }
        }

        /// <summary>
        /// Gets the additional time minutes.
        /// </summary>
        /// <value>The additional time minutes.</value>
        private string AdditionalTimeMinutes
        {
            get { return additionalTimeMinutesTextbox.Text; }
        }

        /// <summary>
        /// Gets the additional time reason.
        /// </summary>
        /// <value>The additional time reason.</value>
        private string AdditionalTimeReason
        {
            get { return additionalTimeReasonTextbox.Text; }
        }

        /// <summary>
        /// Gets the correct repair.
        /// </summary>
        /// <value>The correct repair.</value>
        private string CorrectRepair
        {
            get
            {
                if (radioButtonCorrectRepairYes.Checked)
                {
                    return Parser.ForYes;
                }

                if (radioButtonCorrectRepairNo.Checked)
                {
                    return Parser.ForNo;
                }

                // Reported when neither radio button is checked.
                return "No response";
            }
        }

        /// <summary>
        /// Gets the member ids registry key.
        /// </summary>
        /// <value>The member ids registry key.</value>
        private static RegistryKey MemberIdsRegistryKey
        {
            get
            {
                string registryKeyString = "SOFTWARE\\" +
                                           Application.CompanyName + "\\" +
                                           Application.ProductName + "\\MemberIds";
                // CreateSubKey opens the key, or creates it if absent, under the current user per
                // company and product name.
                return Registry.CurrentUser.CreateSubKey(registryKeyString);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is trivial.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is trivial; otherwise, <c>false</c>.
        /// </value>
        public override bool IsTrivial
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The user imput on this control has ended.
        /// </summary>
        public override void OnEnd()
        {
            base.OnEnd();
            Reporter reporter = this.Executive.Reporter;
            ReporterNode commentNode = reporter.GetStatement("Comment");
            AddFormattedTextNode(commentNode, this.FeedbackComments);
            // Member information is reported even when empty. Only a non-empty ID is saved for
            // autocomplete.
            reporter.AddMemberInformation(this.MemberId);
            if (!string.IsNullOrEmpty(this.MemberId))
            {
                AddIdToMemberIdList();
            }

            ReporterNode orderNode = reporter.GetStatement("OrderNumber");
            if (!string.IsNullOrEmpty(this.OrderNumber))
            {
                orderNode.AddValue(this.OrderNumber);
            }
            else
            {
                // The order node always gets a value, even an empty one.
                orderNode.AddValue(string.Empty);
            }

            AddEngineHours(reporter);

            AddAddtionalRepairTime(reporter);

            AddCorrectRepair(reporter);
        }

        private void AddEngineHours(Reporter reporter)
        {
            Qualifier engineHoursQualifier = Settings.GetEngineHoursQualifier(Connections.ActiveChannels);
            DataItem engineHourDataItem = DataItem.Create(engineHoursQualifier, Connections.ActiveChannels);
            // EngineHours is reported only when a data item and its value are both available.
            if (engineHourDataItem != null && engineHourDataItem.Value != null)
            {
                ReporterNode engineHoursValueNode = reporter.GetStatement("EngineHours");
                string engineHoursValueString = engineHourDataItem.ValueAsString(engineHourDataItem.Value);
                engineHoursValueNode.AddValue(engineHoursValueString);
            }
        }

        private void AddAddtionalRepairTime(Reporter reporter)
        {
            ReporterNode reportedAddtionalTimeValueNode = reporter.GetStatement("AdditionalRepairTimeRequested");

            int hours;
            // Empty or unparsable text counts as 0. The boxes limit hours to 0-99 and minutes to
            // 0-59, so 2 h 15 min reports "135" and the largest value is 5999.
            if (!int.TryParse(this.AdditionalTimeHours, NumberStyles.Integer, CultureInfo.InvariantCulture, out hours))
            {
                hours = 0;
            }

            int minutes;
            if (!int.TryParse(this.AdditionalTimeMinutes, NumberStyles.Integer, CultureInfo.InvariantCulture, out minutes))
            {
                minutes = 0;
            }

            int totalMinutes = (hours * 60) + minutes;
            reportedAddtionalTimeValueNode.AddValue(totalMinutes.ToString(CultureInfo.InvariantCulture));

            ReporterNode addtionalRepairReasonNode = reporter.GetStatement("AdditionalRepairTimeReason");
            // The reason node is filled only when a reason was typed.
            if (!string.IsNullOrEmpty(this.AdditionalTimeReason))
            {
                AddFormattedTextNode(addtionalRepairReasonNode, this.AdditionalTimeReason);
            }
        }

        /// <summary>
        /// This method adds the user input breaking the lines on \n\r to separate xml BR tags.
        /// </summary>
        /// <param name="commentNode">The comment node.</param>
        /// <param name="formattedText">The formatted text.</param>
        private static void AddFormattedTextNode(ReporterNode commentNode, string formattedText)
        {
            // Existing children are cleared first so that calling OnEnd again does not duplicate
            // text.
            commentNode.RemoveChildren();
            string[] stringSeparators = new string[] { "\r\n" };
            // Only "\r\n" splits lines. Each line gets a leading br element, so "a\r\nb" becomes
            // br, a, br, b.
            string[] commentLines = formattedText.Split(stringSeparators, StringSplitOptions.None);
            foreach (string line in commentLines)
            {
                commentNode.AddElement("br", string.Empty);
                commentNode.AddTextChild(line);
            }
        }

        private void AddCorrectRepair(Reporter reporter)
        {
            ReporterNode correctRepairNode = reporter.GetStatement("DiagnosticLedToCorrectRepair");
            correctRepairNode.AddValue(this.CorrectRepair);
        }

        private void GetMemberIds()
        {
            memberId.AutoCompleteSource = AutoCompleteSource.CustomSource;
            memberId.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            RegistryKey regKey = MemberIdsRegistryKey;
            AutoCompleteStringCollection acCollection = new AutoCompleteStringCollection();
            // Assumes value names run contiguously from "0". The first entry, the most recent ID,
            // is pre-filled.
            for (int i = 0; i < regKey.ValueCount; i++)
            {
                acCollection.Add(regKey.GetValue(i.ToString(CultureInfo.InvariantCulture)).ToString());
            }

            memberId.AutoCompleteCustomSource = acCollection;
            if (acCollection.Count > 0)
            {
                memberId.Text = acCollection[0];
            }
        }

        private void AddIdToMemberIdList()
        {
            RegistryKey regKey = MemberIdsRegistryKey;
            int index;
            // index ends at the matching entry, or at ValueCount if there is no match. With fewer
            // than 10 stored IDs and no match, the list grows by one.
            for (index = 0; index < regKey.ValueCount; index++)
            {
                string currentId = (string)regKey.GetValue(index.ToString(CultureInfo.InvariantCulture));
                if (currentId == memberId.Text)
                {
                    break;
                }
            }

            // We will be overwriting the last Id on the list, if we do not find a match
            if (index == MaxMemberIds)
            {
                index--;
            }

            // Reorder the list items
            for (int i = index; i > 0; i--)
            {
                int prvIndex = i - 1;
                regKey.SetValue(i.ToString(CultureInfo.InvariantCulture), regKey.GetValue(prvIndex.ToString(CultureInfo.InvariantCulture)));
            }

            regKey.SetValue("0", this.memberId.Text);
        }
    }
}
