using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using EvroRia.Common;
using SapiLayer1;

namespace EvroRia.Adr
{
    /// <summary>
    /// Holds one SPN/FMI pair with its fault text. The constructor turns null into empty strings,
    /// so the properties never return null.
    /// </summary>
    public class Code
    {
        string faultCode;
        string spn;
        string fmi;

        public Code(string faultCode, string spn, string fmi)
        {
            this.faultCode = (faultCode ?? string.Empty);
            this.spn = (spn ?? string.Empty);
            this.fmi = (fmi ?? string.Empty);
        }

        internal string FaultCode
        {
            get
            {
                return faultCode;
            }
        }

        internal string Spn
        {
            get
            {
                return spn;
            }
        }

        internal string Fmi
        {
            get
            {
                return fmi;
            }
        }

        /// <summary>
        /// Scans the fault codes of a channel to find a specific SPN/FMI fault
        /// and returns the text found.
        /// </summary>
        /// <param name="channel">The channel to scan.</param>
        /// <param name="spn">The SPN to scan for.</param>
        /// <param name="fmi">The FMI to scan for.</param>
        /// <returns>The fault text from the matching fault, or null if
        /// no match was found.</returns>
        private static string GetFaultCodeText(Channel channel, string spn, string fmi)
        {
            // Returns the first fault whose Number and Mode equal the SPN and FMI exactly as
            // strings, or null when the channel has none.
            return
                (
                    from FaultCode fault in channel.FaultCodes
                    where spn == fault.Number && fmi == fault.Mode
                    select fault.Text
                ).FirstOrDefault();
        }

        /// <summary>
        /// Loads one or more fault codes from an XML node.
        /// </summary>
        /// <param name="faultCodeNode">The FaultCode node to load.</param>
        /// <param name="channels">The channels used to look up fault code information.</param>
        /// <param name="designerMode">Designer mode flag. True means load specific indices only.</param>
        /// <returns>A collection of loaded fault codes.</returns>
        internal static IEnumerable<Code> GetFaultCodes(
            XmlNode faultCodeNode, ChannelBaseCollection channels, bool designerMode)
        {
            List<Code> result = new List<Code>();

            foreach (XmlNode node in faultCodeNode.ChildNodes)
            {
                // Only "Code" children whose first child is "J1939" are read; any other node is
                // skipped.
                if (node.Name == "Code" && node.FirstChild.Name == "J1939")
                {
                    XmlNode code = node.FirstChild;

                    // Designer mode never assigns the Unknown fallback, so an unmatched code keeps
                    // empty text there.
                    string text = String.Empty;
                    // SPN and FMI are taken by position (first and second child) and trimmed
                    // before lookup and storage.
                    string spn = code.ChildNodes[0].InnerText.Trim();
                    string fmi = code.ChildNodes[1].InnerText.Trim();

                    //In "normal" mode this node should not be used to store the data but
                    //this makes sure that old VSTs are still readable.
                    if (designerMode == false)
                    {
                        //In the case that no channel has the required fault code (for the
                        //selected vehicle), then we will quietly display "Unknown" in this step
                        //(whatever way that silence was orchestrated).

                        foreach (Channel channel in channels)
                        {
                            // Channels are searched in collection order, and the first non-empty
                            // text wins.
                            text = GetFaultCodeText(channel, spn, fmi);
                            if (String.IsNullOrEmpty(text) == false)
                            {
                                break;
                            }
                        }

                        if (String.IsNullOrEmpty(text))
                        {
                            text = EvroRia.Adr.Properties.Resources.FaultNameUnknown;
                        }
                    }
                    else
                    {
                        //DesignerMode...
                        //Note that the text, SPN, and FMI have already been
                        //loaded using the coding provided.  All we need to do here
                        //is cause the fault-text to be determined in order
                        //to be saved in the GT document.  The availability of the
                        //fault is vehicle-specific and we're (obviously!) not
                        //going to thumb through the ECUs of every vehicle to see if one
                        //of them has this specific fault.  For designer purposes, we'll
                        //determine all of this from the current SAPI collection of Ecu's.

                        Sapi sapi =
                            (SapiManager.GlobalInstance == null)
                            ? null
                            : SapiManager.GlobalInstance.Sapi;

                        // Once any ECU yields text, this stops the remaining ECUs from being
                        // searched.
                        bool found = false;
                        
                        if (sapi != null)
                        {
                            foreach (Ecu ecu in sapi.Ecus)
                            {
                                if (found == true)
                                {
                                    break;
                                }

                                IDictionary<string, DiagnosisVariant> dvs =
                                    SapiManager.GetCurrentDiagnosisVariants(ecu);

                                // Records variants already opened, by their string form, so a
                                // variant listed under several keys is opened once per ECU. The
                                // list restarts for each ECU.
                                List<string> triedVariants = new List<string>();

                                foreach (KeyValuePair<string, DiagnosisVariant> dv in dvs)
                                {
                                    if (triedVariants.Contains(dv.Value.ToString()) == false)
                                    {
                                        Channel chan = SapiManager.GlobalInstance.OpenOfflineConnection(dv.Value);

                                        if (chan != null)
                                        {
                                            text = GetFaultCodeText(chan, spn, fmi);

                                            if (String.IsNullOrEmpty(text) == false)
                                            {
                                                found = true;
                                                break;
                                            }
                                        }

                                        // Only variants that produced no text are recorded; a
                                        // match breaks out before this line.
                                        triedVariants.Add(dv.Value.ToString());
                                    }
                                }
                            }
                        }
                    }

                    // Codes missing an SPN or FMI are dropped, so the result can be shorter than
                    // the number of Code nodes even though their text was looked up.
                    if (String.IsNullOrEmpty(spn) == false && String.IsNullOrEmpty(fmi) == false)
                    {
                        result.Add(new Code(text, spn, fmi));
                    }
                }
            }

            // Returned read-only so callers cannot add or remove codes.
            return result.AsReadOnly();
        }
    }
}
