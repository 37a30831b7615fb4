/*
 * Shows and reports a shared-procedure condition step. PopulateUI uses PromptDuring as the notes,
 * or, when that is empty, says whether the procedure exists and can start, and keeps the failure
 * case in a flag. DisplayAfterCreate asks the logic to run the procedure. Answer turns the logic's
 * Pass or Fail result into text. NextEnabled writes the procedure name and that answer to the
 * report and, unless the flag is set, shows the after-prompt or a completed message.
 */
using System;
using System.Globalization;
using System.Xml;
using EvroRia.Extensions.SharedProcedures;

namespace EvroRia.Adr.SharedProcedureCondition
{
    partial class UIClass : Base
    {
        /// <summary>
        /// Set only when PromptDuring is empty and the procedure is missing or cannot start. It
        /// stops NextEnabled from replacing that notice.
        /// </summary>
        bool couldntStartOrNoProcedure = false;

        public UIClass(StatementContainer container, XmlNode node)
            : base(container, node)
        {
            InitializeComponent();
        }

        public override void PopulateUI()
        {
            text.SetTitle(EvroRia.Adr.Properties.Resources.SharedProcedureCondition_Title);

            if (String.IsNullOrEmpty(Properties.PromptDuring))
            {
                // In designer mode the procedure is looked up by qualifier in AvailableProcedures,
                // and otherwise the logic's procedure is used.
                SharedProcedureBase procedure = (Executive.DesignerMode) ? SharedProcedureBase.AvailableProcedures[Properties.Qualifier] : Logic.SharedProcedure;
                if (procedure == null)
                {
                    couldntStartOrNoProcedure = true;
                    text.SetNotes(EvroRia.Adr.Properties.Resources.SharedProcedureCondition_Notes_ProcedureUnavailable);
                }
                else
                {
                    if (!procedure.CanStart)
                    {
                        couldntStartOrNoProcedure = true;
                        text.SetNotes(String.Format(CultureInfo.CurrentCulture, EvroRia.Adr.Properties.Resources.SharedProcedureCondition_Notes_Format_CannotStart, procedure.Name));
                    }
                    else
                    {
                        couldntStartOrNoProcedure = false;
                        text.SetNotes(String.Format(CultureInfo.CurrentCulture, EvroRia.Adr.Properties.Resources.SharedProcedureCondition_Notes_Format_Running, procedure.Name));
                    }
                }
            }
            else
            {
                text.SetNotes(Properties.PromptDuring);
            }

            base.PopulateUI();
        }

        public override void DisplayAfterCreate()
        {
            Logic.RunSharedProcedure();
        }

        /// <summary>
        /// Any result other than Pass or Fail throws. Because NextEnabled reads this property, the
        /// logic must hold one of those two results by then.
        /// </summary>
        public override string Answer
        {
            get
            {
                switch (Logic.Result)
                {
                    case EvroRia.Extensions.SharedProcedures.Result.Pass:
                        return "Pass";
                    case EvroRia.Extensions.SharedProcedures.Result.Fail:
                        return "Fail";
                    default:
                        throw new InvalidOperationException("Unknown enumeration.");
                }
            }
        }

        protected override void NextEnabled()
        {
            // Uses the procedure's name when the logic has a procedure, and otherwise the
            // qualifier from the properties.
            this.ReporterNode.AddElement("ConditionText", (Logic.SharedProcedure != null) ? Logic.SharedProcedure.Name : Properties.Qualifier);
            this.ReporterNode.AddResultElement(Answer);

            if (!couldntStartOrNoProcedure)
            {
                if (!String.IsNullOrEmpty(Properties.PromptAfter))
                {
                    text.SetNotes(Properties.PromptAfter);
                }
                else
                {
                    text.SetNotes(String.Format(CultureInfo.CurrentCulture, EvroRia.Adr.Properties.Resources.SharedProcedureCondition_Notes_Format_Completed, (Logic.SharedProcedure != null) ? Logic.SharedProcedure.Name : Properties.Qualifier));
                }
            }


            base.NextEnabled();
        }
    }
}
