/*
 * Merges the sessions of every channel in a log file into time spans, each holding its sessions,
 * the fault incidents that overlap it and a data-mining flag taken from labels. It also finds
 * session log files by VIN and by the time written in their names. BuildList does the merging
 * through GetInfoAtTime, which is its one overlap test, and widens and absorbs spans so that no
 * two stored spans overlap.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using System.Xml.XPath;
using System.Globalization;
using SapiLayer1;
using System.Xml.Xsl;

namespace EvroRia.Common
{
  /// <summary>
  /// A quick representation of a session that describes the start and end times.
  /// </summary>
  public class LogFileSessionInfo
  {
    private DateTime start;
    private DateTime end;
    private bool dataMiningTag;

    private System.Collections.Generic.List<SapiLayer1.Session> channelSessions;
    private System.Collections.Generic.List<SapiLayer1.FaultCodeIncident> incidents;
    /// <summary>
    /// Only the file name is compared, the VIN check is ordinal and case-sensitive, and the result
    /// is the name rather than the full path.
    /// </summary>
    public static IEnumerable<String> GetSessionLogFilesForVin(IEnumerable<String> filePaths,
    String vehicleIdentity)
    {
      foreach (String filePath in filePaths)
      {
        String fileName = Path.GetFileName(filePath);
        Match matchVin = SapiManager.ParseVin.Match(fileName);

        if(matchVin.Success == true && String.Equals(matchVin.Groups["vin"].Value,vehicleIdentity)==true)
        {
          yield return fileName;
        }
      }
    }

    public static DateTime? ExtractSessionLogFileTime(String fileName)
    {
      Match dateMatch = ParseDrumrollLogFileNameRegX.Match(fileName);
      if(dateMatch.Success)
      {
        // ToFourDigitYear leaves four-digit years as they are; e.g. "(ABC123) 4-07-21 1305.09"
        // gives month 4, day 7, hour 13, minute 5, second 9.
        return new DateTime(CultureInfo.InvariantCulture.Calendar.ToFourDigitYear(int.Parse(dateMatch.Groups["year"].Value, CultureInfo.InvariantCulture)),
          int.Parse(dateMatch.Groups["month"].Value, CultureInfo.InvariantCulture),
          int.Parse(dateMatch.Groups["day"].Value, CultureInfo.InvariantCulture),
          int.Parse(dateMatch.Groups["hour"].Value, CultureInfo.InvariantCulture),
          int.Parse(dateMatch.Groups["minute"].Value, CultureInfo.InvariantCulture),
          int.Parse(dateMatch.Groups["second"].Value, CultureInfo.InvariantCulture),
          DateTimeKind.Local);
      }
      // A name that doesn't match the pattern gives null, and GetSessionLogFileName skips such
      // names.
      return null;
    }

    public static String GetSessionLogFileName(String[] filePaths, String vehicleIdentity, DateTime start, DateTime end)
    {
      // Returns the first file for the VIN whose name time lies between start and end inclusive,
      // or null when there is none.
      return GetSessionLogFilesForVin(filePaths, vehicleIdentity).Select(fileName => new {fileName = fileName, fileDate = LogFileSessionInfo.ExtractSessionLogFileTime(fileName) })
                          .Where(c => c.fileDate != null && c.fileDate >= start && c.fileDate <= end)
                          .Select(c =>c.fileName)
                          .FirstOrDefault();
    }



    public static ReadOnlyCollection<LogFileSessionInfo> BuildList(LogFile logFile)
    {
      List<LogFileSessionInfo> infos = new List<LogFileSessionInfo>();
      foreach (Channel channel in logFile.AllChannels)
      {
        foreach (Session session in channel.Sessions)
        {
          // The first stored span that overlaps is returned, so a session that bridges two spans
          // widens the earlier one first.
          LogFileSessionInfo info = GetInfoAtTime(infos, session.StartTime, session.EndTime);
          if (info != null)
          {
            info.start = (info.start > session.StartTime) ? session.StartTime : info.start;
            info.end = (info.end < session.EndTime) ? session.EndTime : info.end;
            // Absorb any other entry that the widened span now overlaps.
            LogFileSessionInfo other;
            // Example: with spans 10:00–10:10 and 10:20–10:30, a session 10:05–10:25 widens the
            // first span to 10:00–10:25, and this loop then absorbs the second, giving
            // 10:00–10:30.
            while ((other = GetInfoAtTime(infos.Where(i => i != info).ToList(), info.start, info.end)) != null)
            {
              info.start = (info.start > other.start) ? other.start : info.start;
              info.end = (info.end < other.end) ? other.end : info.end;
              // The sessions and incidents of the absorbed span move over before it is removed, so
              // nothing already collected is lost.
              info.channelSessions.AddRange(other.channelSessions);
              info.incidents.AddRange(other.incidents);
              infos.Remove(other);
            }
          }
          else
          {
            info = new LogFileSessionInfo(session.StartTime, session.EndTime);
            infos.Add(info);
          }
          info.channelSessions.Add(session);
        }

        // Set up the labels
        LabelCollection labels = logFile.Labels;
        // This runs inside the channel loop, so the flag is worked out again for all spans after
        // each channel; the last pass, over the final merged spans, is the one that stays.
        foreach (LogFileSessionInfo lfsi in infos)
        {
          lfsi.dataMiningTag = true;
          foreach(Label l in labels)
          {
            if((l.Time >= lfsi.start) && (l.Time <= lfsi.end))
            {
              // A single label named exactly "DMP False" inside the span, endpoints included,
              // clears the flag; otherwise the flag stays true.
              if(l.Name.Equals("DMP False"))
              {
                lfsi.dataMiningTag = false;
                break;
              }
            }
          }
        }

        // Keeps the span of the previous incident and reuses it while the next incident starts
        // inside it, which saves a search. Incidents that overlap no span are dropped.
        LogFileSessionInfo lastInfo = null;
        foreach (FaultCode fc in channel.FaultCodes)
        {
          foreach (FaultCodeIncident incident in fc.FaultCodeIncidents)
          {
            if (lastInfo == null || incident.StartTime > lastInfo.end || incident.StartTime < lastInfo.start)
            {
              lastInfo = GetInfoAtTime(infos, incident.StartTime, incident.EndTime);
            }
            if (lastInfo != null)
            {
              lastInfo.incidents.Add(incident);
            }
          }
        }
      }
      // The stored spans are disjoint, so ordering them by start also orders them by end.
      return new ReadOnlyCollection<LogFileSessionInfo>(infos.OrderBy<LogFileSessionInfo, DateTime>(i => i.start).ToList());
    }

    private static LogFileSessionInfo GetInfoAtTime(List<LogFileSessionInfo> sessions, DateTime start, DateTime end)
    {
      foreach (LogFileSessionInfo info in sessions)
      {
        // Either end of the query inside the span counts as overlap, endpoints included.
        if ((start >= info.start && start <= info.end) || (end >= info.start && end <= info.end))
        {
          return info;
        }
        // This catches a span lying wholly inside the query, which the first test misses.
        if ((info.start >= start && info.start <= end) || (info.end >= start && info.end <= end))
        {
          return info;
        }
      }
      return null;
    }

    private LogFileSessionInfo(DateTime start, DateTime end)
    {
      this.start = start;
      this.end = end;
      channelSessions = new System.Collections.Generic.List<SapiLayer1.Session>();
      incidents = new System.Collections.Generic.List<SapiLayer1.FaultCodeIncident>();
    }

    public DateTime Start { get { return this.start; } }
    public DateTime End { get { return this.end; } }
    public bool DataMiningTag { get { return this.dataMiningTag; } }

    /// <summary>
    /// Each call wraps the live list in a new read-only view, so callers see later additions but
    /// can't change the list.
    /// </summary>
    public ReadOnlyCollection<Session> ChannelSessions { get { return new ReadOnlyCollection<SapiLayer1.Session>(this.channelSessions); } }
    public ReadOnlyCollection<FaultCodeIncident> Incidents { get { return new ReadOnlyCollection<SapiLayer1.FaultCodeIncident>(this.incidents); } }

    /// <summary>
    /// ExplicitCapture keeps only the named groups. The VIN is 6 to 17 word characters in
    /// parentheses, and the time after the date is hhmm.ss in 24-hour form.
    /// </summary>
    internal static readonly Regex ParseDrumrollLogFileNameRegX = new Regex(@"\((?<vin>(\w{6,17}))\)\s(?<date>(?<month>0?[123456789]|1[012])\-(?<day>0?\d|[12]\d|3[01])\-(?<year>(19|20)?\d{2}))\s(?<hour>(2[0123]|[01]\d))(?<minute>([0-5]\d))\.(?<second>([0-5]\d))", (RegexOptions.ExplicitCapture | RegexOptions.Singleline | RegexOptions.Compiled | RegexOptions.IgnoreCase));
  }
}
