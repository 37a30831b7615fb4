/*
 * Turns chart labels into drawing entries. Each label gets a draw style from whether it forms a
 * series with its neighbours, then following labels within a tick distance that share its style
 * are merged into one entry. GetClosestLabel picks the entry to show for a mouse position. Service
 * lookups made while testing for series are cached by ECU and service name, and the cache is
 * emptied at each CreateDrawList call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using EvroRia.Common;
using SapiLayer1;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    internal class StyledChartLabel
    {
        public enum DrawStyle { ToLeft, ToRight, NoLineOrLabelText, MarkerOnlyLabelFirst };
        enum SeriesPosition { NotInSeries, First, Last, Continuation };

        private static Dictionary<string, Service> serviceCache = new Dictionary<string, Service>();

        private StyledChartLabel(SapiLayer1.Label label, SapiLayer1.Label previous, SapiLayer1.Label next)
        {
            // A label in series with its previous label but not its next is Last; one in series
            // with both is Continuation, and both of these get NoLineOrLabelText.
            SeriesPosition position = IsSeries(previous, label) ? (IsSeries(label, next) ? SeriesPosition.Continuation : SeriesPosition.Last) : (IsSeries(label, next) ? SeriesPosition.First : SeriesPosition.NotInSeries);
            Name = label.Name;
            Time = label.Time;
            TimeSpan prevSpan, nextSpan;
            // A missing neighbour counts as infinitely far, so a lone label faces the larger gap:
            // with no previous label it draws to the left; ties draw to the right.
            prevSpan = previous == null ? TimeSpan.MaxValue : label.Time - previous.Time;
            nextSpan = next == null ? TimeSpan.MaxValue : next.Time - label.Time;
            switch (position)
            {
                case SeriesPosition.NotInSeries:
                    {
                        Style = prevSpan > nextSpan ? DrawStyle.ToLeft : DrawStyle.ToRight;
                        break;
                    }
                case SeriesPosition.First:
                    Style = DrawStyle.ToRight;
                    break;
                default:
                    Style = DrawStyle.NoLineOrLabelText;
                    break;
            }
        }
        
        private StyledChartLabel(List<StyledChartLabel> matches)
        {
            StringBuilder name = new StringBuilder();

            foreach (StyledChartLabel match in matches)
            {
                name.AppendLine(match.Name);
            }
            Name = name.ToString();
            // The merged time lies midway between the first and last match, e.g. labels at 10 s
            // and 12 s give 11 s; the style is the first match's.
            Time = matches[0].Time + new TimeSpan((matches[matches.Count - 1].Time - matches[0].Time).Ticks / 2);
            Style = matches[0].Style;
        }

        public DrawStyle Style { get; private set; }
        public string Name { get; private set; }
        public DateTime Time { get; private set; }

        private static Service GetService(Ecu ecu, string name)
        {
            if (ecu != null)
            {
                // The key joins ECU name and service name with no separator; services not found
                // are not cached and are looked up again next time.
                string key = ecu.Name + name;

                if (serviceCache.ContainsKey(key))
                {
                    return serviceCache[key];
                }

                Channel channel = SapiManager.GlobalInstance.AllActiveChannels.GetItem(ecu);

                if (channel != null)
                {
                    Service service = channel.Services.GetItemFromName(name);

                    if (service != null)
                    {
                        serviceCache.Add(key, service);
                        return service;
                    }
                }
            }
            return null;
        }

        private static bool IsSeries(SapiLayer1.Label first, SapiLayer1.Label next)
        {
            // Labels form a series only when both exist, the second is at most 5 seconds after the
            // first, and both are service results that share a name or come from the same service
            // whose first output offers no choices.
            if (first == null || next == null || (((next.Time - first.Time)).TotalSeconds > 5)) //within 5 seconds of each other
            {
                return false;
            }
            if (first.IsServiceResult() && next.IsServiceResult())
            {
                if (first.Name.Equals(next.Name))
                {
                    return true;
                }
                if (first.ServiceName().Equals(next.ServiceName()))
                {
                    Service service = GetService(first.Ecu, first.ServiceName());

                    if (service != null && service.OutputValues.Count > 0)
                    {
                        return service.OutputValues[0].Choices.Count == 0;
                    }
                }
            }
            return false;
        }

        public static List<StyledChartLabel> CreateDrawList(List<SapiLayer1.Label> source, long proximity)
        {
            SapiLayer1.Label previous;
            SapiLayer1.Label next;

            serviceCache.Clear();

            List<StyledChartLabel> list = new List<StyledChartLabel>();

            previous = null;

            // Every item is removed from source, leaving the caller's list empty; each label is
            // styled with its original neighbours.
            while (source.Count > 0)
            {
                next = source.Count > 1 ? source[1] : null;
                list.Add(new StyledChartLabel(source[0], previous, next));
                previous = source[0];
                source.RemoveAt(0);
            }

            int index = 0;
            while (index < list.Count)
            {
                StyledChartLabel label = list[index];

                // Entries with NoLineOrLabelText never start a merge. The forward scan stops at
                // the first entry at least proximity ticks away; same-style entries before it are
                // taken out and merged, others are kept.
                if (label.Style != StyledChartLabel.DrawStyle.NoLineOrLabelText && index + 1 < list.Count)
                {
                    List<StyledChartLabel> matched = new List<StyledChartLabel>();

                    int nextIndex = index + 1;
                    long diff = 0;

                    while (nextIndex < list.Count && diff < proximity)
                    {
                        StyledChartLabel nextLabel = list[nextIndex];

                        diff = Math.Abs((nextLabel.Time - label.Time).Ticks);
                        if (diff < proximity)
                        {
                            if (nextLabel.Style == label.Style)
                            {
                                matched.Add(nextLabel);
                                list.RemoveAt(nextIndex);
                            }
                            else
                            {
                                nextIndex++;
                            }
                        }
                    }
                    if (matched.Count > 0)
                    {
                        matched.Insert(0, label);
                        list.RemoveAt(index);
                        // index is not advanced, so the merged entry is compared again with the
                        // entries after it.
                        list.Insert(index, new StyledChartLabel(matched));
                    }
                    else
                    {
                        index++;
                    }
                }
                else
                {
                    index++;
                }
            }
            return list;
        }

        /// <summary>
        /// Among entries within proximity ticks of mouseTime, picks the nearest; if that one has
        /// NoLineOrLabelText, the nearest entry with another style is preferred. Returns null when
        /// none is near.
        /// </summary>
        public static StyledChartLabel GetClosestLabel(List<StyledChartLabel> drawnLabels, DateTime mouseTime, long proximity)
        {
            StyledChartLabel closest = null;
            SortedList<long, StyledChartLabel> list = new SortedList<long, StyledChartLabel>();

            foreach (StyledChartLabel label in drawnLabels)
            {
                long diff = Math.Abs((mouseTime - label.Time).Ticks);
                if (diff < proximity)
                {
                    // Equal distances are bumped by one tick so each entry keeps a unique key, and
                    // the entry seen first stays ahead.
                    while (list.ContainsKey(diff))
                    {
                        diff++;
                    }
                    list.Add(diff, label);
                }
            }
            if (list.Count > 0)
            {
                closest = list.Values[0];

                if (closest.Style == DrawStyle.NoLineOrLabelText)
                {
                    foreach (StyledChartLabel label in list.Values)
                    {
                        if (label.Style != DrawStyle.NoLineOrLabelText)
                        {
                            closest = label;
                            break;
                        }
                    }
                }
            }
            return closest;
        }
    }
}
