/*
 * Plain record for one call-journal entry: who called, when, how long, who viewed it and when, and
 * the call's direction, type and outcome. A collection of these is what
 * IProvisioningFileBuilder.FormatCallJournal turns into a stream.
 */
using System;

namespace IpPbx.DCF.Provisioning.Model
{
    public class Call
    {
        public int CallId { get; set; }
        public int UserId { get; set; }
        public string CallingNumber { get; set; }
        public string CallingName { get; set; }
        public DateTime StartTime { get; set; }
        public TimeSpan? Duration { get; set; }
        public DateTime? ViewedAt { get; set; }
        public string ViewedBy { get; set; }

        // optional, not provided by KAPI yet
        public string CalledNumber { get; set; }
        public string CalledName { get; set; }
        public string ConnectedNumber { get; set; }
        public string ConnectedName { get; set; }

        public CallDirection Direction { get; set; }
        public CallType Type { get; set; }
        public CallState State { get; set; }
    }

    public enum CallDirection
    {
        Unknown = 0,
        Incoming = 1,
        Outgoing = 2
    }

    public enum CallType
    {
        Unknown = 0,
        Voice = 1,
        VoiceToGroup = 2,
        Fax = 3
    }

    public enum CallState
    {
        /// <summary>
        /// Unlike CallDirection and CallType, zero here is Accepted rather than Unknown, so a Call
        /// whose State is never assigned reads as accepted.
        /// </summary>
        Accepted = 0,
        NotAccepted = 1,
        Forwarded = 2,
        Busy = 3,
        Failed = 4,
        ForwardedToVoicemail = 5,
        Unknown = 6
    }
}
