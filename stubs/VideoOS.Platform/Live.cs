// Stand-in for the VMS SDK live metadata source (not the real SDK). A camera's packets are the
// *.xml files of its folder, delivered once each in ordinal name order, about 100 ms apart.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace VideoOS.Platform.Live
{
    public class MetadataLiveSource
    {
        public delegate void LiveContentEventHandler(MetadataLiveSource sender, MetadataLiveContent e);
        public delegate void ErrorEventHandler(MetadataLiveSource sender, Exception exception);

        private readonly Item _item;

        public MetadataLiveSource(Item item)
        {
            _item = item;
        }

        public bool LiveModeStart { get; set; }
        public event LiveContentEventHandler LiveContentEvent;
        public event EventHandler<LiveStatusEventArgs> LiveStatusEvent;
        public event ErrorEventHandler ErrorEvent;

        public void Init()
        {
            if (_item.Folder == null || !Directory.Exists(_item.Folder))
                throw new CommunicationMIPException("The metadata device of " + _item.Name + " cannot be reached", null);
            if (LiveModeStart)
                new Thread(Deliver) { IsBackground = true, Name = "MetadataLiveSource " + _item.Name }.Start();
        }

        private void Deliver()
        {
            Thread.Sleep(100);
            LiveStatusEvent?.Invoke(this, new LiveStatusEventArgs((ulong)MetadataLiveStatus.Start_OK));
            try
            {
                // This stub sends each packet file once and then stops without any further status,
                // whereas a real MetadataLiveSource keeps delivering packets until it is closed.
                foreach (string file in Directory.GetFiles(_item.Folder, "*.xml").OrderBy(f => f, StringComparer.Ordinal))
                {
                    Thread.Sleep(100);
                    byte[] bytes = File.ReadAllBytes(file);
                    LiveContentEvent?.Invoke(this, new MetadataLiveContent { Content = bytes.Length == 0 ? null : new MetadataContent(bytes) });
                }
            }
            catch (Exception exp) when (exp is IOException || exp is UnauthorizedAccessException)
            {
                ErrorEvent?.Invoke(this, new CommunicationMIPException(exp.Message, exp));
                LiveStatusEvent?.Invoke(this, new LiveStatusEventArgs((ulong)MetadataLiveStatus.Failed_Disconnected));
            }
        }
    }

    public class MetadataLiveContent
    {
        public MetadataContent Content { get; internal set; }
    }

    public class MetadataContent
    {
        private readonly byte[] _bytes;

        internal MetadataContent(byte[] bytes)
        {
            _bytes = bytes;
        }

        public string GetMetadataString() => Encoding.UTF8.GetString(_bytes);
    }

    [Flags]
    public enum MetadataLiveStatus : ulong
    {
        Start_OK = 1,
        Stop_OK = 2,
        Failed_Disconnected = 4
    }

    public class LiveStatusEventArgs : EventArgs
    {
        public LiveStatusEventArgs(ulong changedStatusFlags)
        {
            ChangedStatusFlags = changedStatusFlags;
        }

        public ulong ChangedStatusFlags { get; }
    }
}

namespace VideoOS.Platform.Download
{
    internal static class Namespace
    {
    }
}

namespace VideoOS.Platform.Util
{
    internal static class Namespace
    {
    }
}
