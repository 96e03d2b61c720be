/*
 * Data shapes for a tracking record. ANTrackingAPI serializes a MetaData to a JSON string, stores
 * it in ANTracking.Metadata, and then serializes the whole ANTracking as the request body.
 */
using System;
using Android.Runtime;

namespace AlriRo.API
{
    [Preserve(AllMembers = true)]
    public class ANTracking
    {
        public int AppId { get; set; }
        public int TenantId { get; set; }
        public string DeviceId { get; set; }
        public DateTime Timestamp { get; set; }
        public string Label { get; set; }
        public string Metadata { get; set; }
    }


    [Preserve(AllMembers = true)]
    public class MetaData
    {
        public string EventCategory { get; set; }
        public string EventAction { get; set; }
        public string EventLabel { get; set; }
        public string OS { get; set; }
    }
}
