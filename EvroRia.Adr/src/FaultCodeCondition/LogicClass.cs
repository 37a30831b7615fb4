namespace EvroRia.Adr.FaultCodeCondition
{
    using EvroRia.Common;
    using SapiLayer1;
    using System.Linq;

    internal sealed class LogicClass : StatementLogic<PropertiesClass>
    {
        private ChannelBaseCollection activeChannels;
        private bool result;

        public bool Result
        {
            get
            {
                return result;
            }
        }

        public override void Initialize(PropertiesClass properties, StatementContainer container)
        {
            base.Initialize(properties, container);
        }


        public void CheckFaultCodeCondition()
        {
            // Offline, codes come from every channel of the log file instead of the active
            // channels.
            if (SapiManager.GlobalInstance.Online)
            {
                activeChannels = Common.SapiManager.GlobalInstance.ActiveChannels;
            }
            else
            {
                activeChannels = Common.SapiManager.GlobalInstance.LogFileAllChannels;
            }
            
            // With no code list nothing is evaluated: Result keeps its earlier value and Next is
            // not enabled.
            if (Properties.Codes != null)
            {
                result = CheckCodes();
                if (result)
                {
                    OnEnableNext(StatementResult.Yes);
                }
                else
                {
                    OnEnableNext(StatementResult.No);
                }
            }
        }

        private bool CheckCodes()
        {
            int numberOfMatchingCodes = 0;
            bool codePresent = false;

            if (activeChannels != null)
            {
                foreach (Channel activeChannel in activeChannels)
                {
                    // Only each code's current incident is used; codes without one are skipped.
                    // With SearchInAll every such code qualifies, otherwise only those
                    // SapiManager.IsFaultActionable accepts.
                    foreach (FaultCode code in activeChannel.FaultCodes.Current)
                    {
                        FaultCodeIncident incident = code.FaultCodeIncidents.Current;

                        // We should only be looking at the active and logged codes.
                        if ((incident != null) && (Properties.SearchInAll || SapiManager.IsFaultActionable(incident)))
                        {
                            string codeNumber = code.Number;
                            string codeMode = code.Mode;

                            // Register the existence of a code. Used if we want to check for the existence
                            // of a code without listing the actual code. Then we want to match against all.
                            codePresent = true;

                            // With an empty code list every qualifying code is stored, and the
                            // result is only whether any qualifying code exists.
                            if (!Properties.Codes.Any())
                            {
                                Code c = new Code(code.Text, codeNumber, codeMode);
                                // We don't have any restrictions on the SPN and SPN Desc. values, so any code matches.
                                // Only store the code if it isn't stored already.
                                if (!Executive.CurrentTroubleshootingData.Codes.ContainsKey(c))
                                {
                                    Executive.CurrentTroubleshootingData.Codes.Add(c, code);
                                }
                            }
                            else
                            {
                                // A listed code matches when Spn equals the code number and Fmi
                                // equals the mode, both exact string matches.
                                foreach (Code codeToMatch in Properties.Codes)
                                {
                                    // If we have restrictions on the SPN and SPN Desc. use it to decide if we should store the current code.
                                    if (codeToMatch.Spn == codeNumber && codeToMatch.Fmi == codeMode)
                                    {
                                        // Only store the code if it isn't stored already.
                                        if (!Executive.CurrentTroubleshootingData.Codes.ContainsKey(codeToMatch))
                                        {
                                            // Counted only when newly stored, so a code already in
                                            // CurrentTroubleshootingData from an earlier check
                                            // does not count here.
                                            Executive.CurrentTroubleshootingData.Codes.Add(codeToMatch, code);
                                            numberOfMatchingCodes++;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (Properties.Codes.Any())
            {
                if (Properties.MatchAll)
                {
                    // Every listed code must be matched; e.g. 3 listed and 2 matched gives false.
                    return numberOfMatchingCodes == Properties.Codes.Count();
                }
                else
                {
                    return numberOfMatchingCodes > 0;
                }
            }
            else
            {
                return codePresent;
            }
        }
    }
}
