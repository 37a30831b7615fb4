/*
 * Describes when a check should fire based on ECU fault codes: a condition kind plus, for the
 * specified-fault kinds, a fixed list of qualifiers naming an ECU and a fault. Match evaluates the
 * condition against a collection of channels. It uses one helper that looks up a single named
 * fault on the channel whose ECU matches, and another that scans every channel's current faults. A
 * fault is actionable when SapiManager.IsFaultActionable accepts its current incident. ToString
 * builds the sentence shown to users, and that text also drives GetHashCode.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using SapiLayer1;

namespace EvroRia.Common
{
    [Serializable]
    [Editor(
        typeof(EvroRia.Design.DropDownEditor<EvroRia.Design.FaultConditionEditorControl>),
        typeof(System.Drawing.Design.UITypeEditor))]
    public class FaultCondition
    {
        private readonly FaultConditionType type;
        private readonly ReadOnlyCollection<Qualifier> faults;


        public FaultCondition() 
        { 
            type = FaultConditionType.None;
            faults = new ReadOnlyCollection<Qualifier>(new List<Qualifier>());
        }

        public FaultCondition(FaultConditionType type, IEnumerable<Qualifier> faults)
        {
            this.type = type;
            // The qualifiers are copied into a new list, so later changes to the caller's sequence
            // do not alter this condition; a null sequence makes the List constructor throw.
            this.faults = new ReadOnlyCollection<Qualifier>(new List<Qualifier>(faults));
        }


        public FaultConditionType Type { get { return type; } }
        public ReadOnlyCollection<Qualifier> Faults { get { return faults; } }


        public override int GetHashCode()
        {
            // Hashing the description gives equal conditions equal hashes as long as equal
            // qualifiers print alike; for None and the any/no kinds the text ignores the faults,
            // so such conditions differing only in their lists share a hash yet stay unequal.
            return ToString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            FaultCondition condition = obj as FaultCondition;
            // Equality needs the same kind and the same qualifiers in the same order; the same
            // faults listed in another order count as different.
            if ((condition != null) && (condition.Faults.Count == faults.Count)
                && (type == condition.Type))
            {
                for (int i = 0; i < faults.Count; ++i)
                {
                    if (!Object.Equals(faults[i], condition.Faults[i])) return false;
                }
                return true;
            }
            return false;
        }

        public static bool operator ==(FaultCondition leftHandSide, FaultCondition rightHandSide)
        {
            return Object.Equals(leftHandSide, rightHandSide);
        }

        public static bool operator !=(FaultCondition leftHandSide, FaultCondition rightHandSide)
        {
            return !Object.Equals(leftHandSide, rightHandSide);
        }


        public override string ToString()
        {
            switch (this.Type)
            {
                case FaultConditionType.None:
                    return "No fault condition will be checked";

                case FaultConditionType.WhenAnyFaultsAreActionable:
                    return "When any faults are actionable";

                case FaultConditionType.WhenAnyFaultsArePresent:
                    return "When any faults are present";

                case FaultConditionType.WhenNoFaultsAreActionable:
                    return "When no faults are actionable";

                case FaultConditionType.WhenNoFaultsArePresent:
                    return "When no faults are present";

                default:
                    // The four specified-fault kinds join the qualifier texts; for example faults
                    // A and B under WhenAllSpecifiedFaultsAreActionable give "When A and B are
                    // actionable", while a single fault A under WhenAnySpecifiedFaultsArePresent
                    // gives "When A is present".
                    var faultNames = Faults.Select(x => x.ToString()).ToArray();
                    var plural = faultNames.Length > 1 ? " are" : " is";
                    switch (this.Type)
                    {
                        case FaultConditionType.WhenAllSpecifiedFaultsAreActionable:
                            return "When " + String.Join(" and ", faultNames) + plural + " actionable";

                        case FaultConditionType.WhenAllSpecifiedFaultsAreAPresent:
                            return "When " + String.Join(" and ", faultNames) + plural + " present";

                        case FaultConditionType.WhenAnySpecifiedFaultsAreActionable:
                            return "When " + String.Join(" or ", faultNames) + plural + " actionable";

                        case FaultConditionType.WhenAnySpecifiedFaultsArePresent:
                            return "When " + String.Join(" or ", faultNames) + plural + " present";

                        default:
                            return String.Empty;
                    }
            }
        }


        static private bool IsFaultPresentOrActionable(Qualifier qualifier, bool actionable, ChannelBaseCollection channels)
        {
            // Only the first channel whose ECU name equals the qualifier's ECU is consulted; a
            // missing channel, an unknown fault name or a fault with no current incident all count
            // as neither present nor actionable.
            Channel channel = channels.Where(x => x.Ecu.Name == qualifier.Ecu).FirstOrDefault();
            if (channel != null)
            {
                FaultCode code = channel.FaultCodes[qualifier.Name];
                if (code != null)
                {
                    FaultCodeIncident incident = code.FaultCodeIncidents.Current;
                    if (incident != null)
                    {
                        return actionable ?
                            SapiManager.IsFaultActionable(incident) :
                            true;
                    }
                }
            }
            return false;
        }

        static private bool IsFaultPresentOrActionable(bool actionable, ChannelBaseCollection channels)
        {
            foreach (Channel channel in channels)
            {
                // Stops at the first hit; for presence any current fault code on a channel is
                // enough, while for actionability a current code must also have a current incident
                // that SapiManager calls actionable.
                var codes = channel.FaultCodes.Current;
                if (actionable)
                {
                    foreach (FaultCode code in codes) 
                    {
                        FaultCodeIncident incident = code.FaultCodeIncidents.Current;
                        if (incident != null && SapiManager.IsFaultActionable(incident)) return true;
                    }
                }
                else
                {
                    if (codes.Any()) return true;
                }
            }
            return false;
        }


        public bool Match(ChannelBaseCollection channels)
        {
            switch (Type)
            {
                case FaultConditionType.WhenAllSpecifiedFaultsAreActionable:
                    {
                        // With an empty list the all-specified kinds match, because the loop never
                        // fails and control reaches the final return true.
                        foreach (Qualifier qualifier in Faults)
                        {
                            if (!IsFaultPresentOrActionable(qualifier, true, channels)) return false;
                        }
                        break;
                    }

                case FaultConditionType.WhenAllSpecifiedFaultsAreAPresent:
                    {
                        foreach (Qualifier qualifier in Faults)
                        {
                            if (!IsFaultPresentOrActionable(qualifier, false, channels)) return false;
                        }
                        break;
                    }

                case FaultConditionType.WhenAnySpecifiedFaultsAreActionable:
                    {
                        // The any-specified kinds return false for an empty list.
                        foreach (Qualifier qualifier in Faults)
                        {
                            if (IsFaultPresentOrActionable(qualifier, true, channels)) return true;
                        }
                        return false;
                    }

                case FaultConditionType.WhenAnySpecifiedFaultsArePresent:
                    {
                        foreach (Qualifier qualifier in Faults)
                        {
                            if (IsFaultPresentOrActionable(qualifier, false, channels)) return true;
                        }
                        return false;
                    }
                
                case FaultConditionType.WhenAnyFaultsAreActionable:
                    return IsFaultPresentOrActionable(true, channels);

                case FaultConditionType.WhenAnyFaultsArePresent:
                    return IsFaultPresentOrActionable(false, channels);
                
                // The no-fault kinds negate the same scan, so with no channels at all they match.
                case FaultConditionType.WhenNoFaultsAreActionable:
                    return !IsFaultPresentOrActionable(true, channels);
                
                case FaultConditionType.WhenNoFaultsArePresent:
                    return !IsFaultPresentOrActionable(false, channels);
                
                // None and any unrecognised kind fall through to true, so they always match.
                default:
                    break;
            }
            return true;
        }
    }
}
