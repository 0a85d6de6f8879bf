// Stand-in for the VMS SDK analytics event types (not the real SDK): plain data holders.
using System;
using System.Collections.Generic;

namespace VideoOS.Platform.Data
{
    public class AnalyticsEvent
    {
        public EventHeader EventHeader { get; set; }
        public string Location { get; set; }
        public string Description { get; set; }
        public Vendor Vendor { get; set; }
        public AnalyticsObjectList ObjectList { get; set; }
    }

    public class EventHeader
    {
        public Guid ID { get; set; }
        public string Type { get; set; }
        public DateTime Timestamp { get; set; }
        public string Message { get; set; }
        public EventSource Source { get; set; }
        public string CustomTag { get; set; }
    }

    public class EventSource
    {
        public FQID FQID { get; set; }
        public string Name { get; set; }
    }

    public class Vendor
    {
        public string Name { get; set; }
    }

    public class AnalyticsObjectList : List<AnalyticsObject>
    {
    }

    public class AnalyticsObject
    {
        public string Name { get; set; }
        public bool AlarmTrigger { get; set; }
        public string Value { get; set; }
        public double Confidence { get; set; }
        public string Description { get; set; }
        public TPolygon Polygon { get; set; }
    }

    public class TPolygon
    {
        public TColor Color { get; set; }
        public PointList PointList { get; set; }
    }

    public class TColor
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
    }

    public class PointList : List<TPoint>
    {
    }

    public class TPoint
    {
        public double X { get; set; }
        public double Y { get; set; }
    }
}
