// Stand-in for the VMS SDK alarm client (not the real SDK): the event server's events are the
// lines of the site's events.txt, kept when they meet every condition of the filter.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using VideoOS.Platform.Proxy.Alarm;

namespace VideoOS.Platform.Proxy.AlarmClient
{
    /// <summary>
    /// Any kind other than Camera gives an empty list in this stub, unlike the SDK, whose
    /// configuration lists the items of the kind asked for.
    /// </summary>
    public class AlarmClientManager
    {
        public IAlarmClient GetAlarmClient(ServerId serverId)
        {
            return new SiteAlarmClient(serverId.SiteFolder);
        }
    }

    public interface IAlarmClient
    {
        EventLine[] GetEventLines(int start, int count, EventFilter filter);
    }

    internal class SiteAlarmClient : IAlarmClient
    {
        private readonly string _eventsFile;

        internal SiteAlarmClient(string siteFolder)
        {
            _eventsFile = Path.Combine(siteFolder, "events.txt");
        }

        public EventLine[] GetEventLines(int start, int count, EventFilter filter)
        {
            IEnumerable<string> lines = File.Exists(_eventsFile) ? File.ReadAllLines(_eventsFile) : new string[0];
            return lines.Where(line => line.Length > 0).Select(Parse)
                .Where(eventLine => filter.Conditions.All(condition => Meets(eventLine, condition)))
                .Skip(start).Take(count).ToArray();
        }

        private static EventLine Parse(string line)
        {
            string[] fields = line.Split('\t');
            return new EventLine
            {
                SourceName = fields[0],
                Type = fields[1],
                Timestamp = DateTime.Parse(fields[2], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
                CustomTag = fields[3]
            };
        }

        private static bool Meets(EventLine eventLine, Condition condition)
        {
            switch (condition.Target)
            {
                case Target.VideoSourceName:
                    return Meets(eventLine.SourceName, condition);
                case Target.DefinitionUid:
                    return Meets(eventLine.Type, condition);
                case Target.Timestamp when condition.Operator == Operator.LessThanOrEqual:
                    return eventLine.Timestamp <= ((DateTime)condition.Value).ToUniversalTime();
                case Target.Timestamp when condition.Operator == Operator.GreaterThanOrEqual:
                    return eventLine.Timestamp >= ((DateTime)condition.Value).ToUniversalTime();
            }
            throw new NotSupportedException(condition.Target + " " + condition.Operator);
        }

        private static bool Meets(string field, Condition condition)
        {
            if (condition.Operator == Operator.LowerCaseEquals)
                return field.ToLowerInvariant() == condition.Value.ToString().ToLowerInvariant();
            if (condition.Operator == Operator.Equals)
                return field == condition.Value.ToString();
            throw new NotSupportedException(condition.Target + " " + condition.Operator);
        }
    }
}

namespace VideoOS.Platform.Proxy.Alarm
{
    public class EventFilter
    {
        public Condition[] Conditions { get; set; }
    }

    public class Condition
    {
        public Operator Operator { get; set; }
        public Target Target { get; set; }
        public object Value { get; set; }
    }

    public enum Operator
    {
        Equals,
        LessThanOrEqual,
        GreaterThanOrEqual,
        LowerCaseEquals
    }

    public enum Target
    {
        VideoSourceName,
        Timestamp,
        DefinitionUid
    }

    public class EventLine
    {
        public string SourceName { get; set; }
        public string Type { get; set; }
        public DateTime Timestamp { get; set; }
        public string CustomTag { get; set; }
    }
}
