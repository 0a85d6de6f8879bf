// Stand-in for the VMS SDK environment manager and messaging (not the real SDK). The event
// server is the site's events.txt: a new event command appends one tab-separated line.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using VideoOS.Platform.Data;
using VideoOS.Platform.Messaging;

namespace VideoOS.Platform
{
    public class EnvironmentManager
    {
        public static EnvironmentManager Instance { get; } = new EnvironmentManager();

        private readonly object _eventsLock = new object();

        public FQID MasterSite => new FQID { ServerId = new ServerId { SiteFolder = Configuration.Instance.SiteFolder } };

        public void SendMessage(Message message)
        {
            AnalyticsEvent analyticsEvent = message.Data as AnalyticsEvent;
            // This stub drops any message other than a new event command carrying an
            // AnalyticsEvent, whereas the SDK's SendMessage delivers any message to its receivers.
            if (message.MessageId != MessageId.Server.NewEventCommand || analyticsEvent == null)
                return;
            EventHeader header = analyticsEvent.EventHeader;
            string points = string.Join(" ", analyticsEvent.ObjectList[0].Polygon.PointList
                .Select(p => p.X.ToString(CultureInfo.InvariantCulture) + "," + p.Y.ToString(CultureInfo.InvariantCulture)));
            string line = string.Join("\t", header.Source.Name, header.Type, header.Timestamp.ToUniversalTime().ToString("o"), header.CustomTag, points);
            lock (_eventsLock)
                File.AppendAllText(Path.Combine(Configuration.Instance.SiteFolder, "events.txt"), line + "\n");
        }
    }

    /// <summary>Raised when a camera's stream cannot be reached.</summary>
    public class CommunicationMIPException : Exception
    {
        public CommunicationMIPException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

namespace VideoOS.Platform.Messaging
{
    public class Message
    {
        public Message(string messageId)
        {
            MessageId = messageId;
        }

        public string MessageId { get; }
        public object Data { get; set; }
    }

    public static class MessageId
    {
        public static class Server
        {
            public const string NewEventCommand = "Server.NewEventCommand";
        }
    }
}
