using System;
using System.Xml;
using System.Globalization;

namespace EvroRia.Adr.PanelDialogCondition
{
    partial class UIClass : Base
    {
        /// <summary>
        /// Holds the formatted result shown in the notes and written to the report. It is empty
        /// until DisplayAfterCreate runs.
        /// </summary>
        string statmentExecutionResult = string.Empty;

        public UIClass(StatementContainer container, XmlNode node)
            : base(container, node)
        {
            InitializeComponent();
        }

        public override void PopulateUI()
        {
            //Check for null or empty message, if yes then use the default message
            string messageString = string.IsNullOrEmpty(Properties.Prompt) ?
                                           EvroRia.Adr.Properties.Resources.PanelDialogCondition_DefaultPrompt :
                                           Properties.Prompt;

            text.SetTitle(messageString);
            //Set the notes
            text.SetNotes(EvroRia.Adr.Properties.Resources.PanelDialogCondition_DefaultNotes);
            
            base.PopulateUI();
        }


        public override void DisplayAfterCreate()
        {
            string note = Logic.ShowDialog();
            // Result is read after the dialog closes, and any value other than Yes gets the failed
            // note, which carries the dialog's note.
            string resultNote = String.Format(CultureInfo.CurrentCulture, Result == StatementResult.Yes
                                    ? EvroRia.Adr.Properties.Resources.PanelDialogCondition_SucceededNote
                                    : EvroRia.Adr.Properties.Resources.PanelDialogCondition_FailedNote, note);

            statmentExecutionResult = String.Format(CultureInfo.CurrentCulture, 
                EvroRia.Adr.Properties.Resources.PanelDialogCondition_ResultMessageFormat, resultNote);

            text.SetNotes(statmentExecutionResult);

            // Written after formatting, so the report carries the same text as the notes.
            AddToReporter();
        }

        private void AddToReporter()
        {
            this.ReporterNode.AddElement("ConditionText", Properties.DialogName);
            this.ReporterNode.AddResultElement(statmentExecutionResult);

        }

    }
}
