// Stand-in for the CDS entity of a user with its legacy SIP login, stored by the stand-in as a
// list under "Users". A null value is a column the user has not set.
using System.Collections.Generic;

namespace IpPbx.Configuration.Model.Entities
{
    public class User
    {
        public const string StoreKey = "Users";

        public int UserID { get; set; }

        public string Name { get; set; }

        public string SIPUserID { get; set; }

        public string SIPUserName { get; set; }

        /// <summary>
        /// A SIP password still kept in the old (encrypted) form; null once migrated.
        /// </summary>
        public byte[] LegacySipPassword { get; set; }

        /// <summary>
        /// The internal name.
        /// </summary>
        public string ShortName { get; set; }

        public string Login { get; set; }

        /// <summary>
        /// Salt and PBKDF2 hash of the log-in password, base64.
        /// </summary>
        public string PasswordHash { get; set; }

        public bool PasswordMustChange { get; set; }

        public int PasswordPolicyEnabled { get; set; }

        public string Comment { get; set; }

        public bool CodecG711 { get; set; }

        public bool CodecG729 { get; set; }

        public bool CodecT38 { get; set; }

        public bool ConferenceUser { get; set; }

        public int FaxType { get; set; }

        public bool Locked { get; set; }

        public int LoginDeviceType { get; set; }

        public int ProfileID { get; set; }

        public int AdminProfileID { get; set; }

        public int? FeatureProfileID { get; set; }

        public int? LocationID { get; set; }

        public bool SIPLoginAllowed { get; set; }

        public bool WindowsLoginAllowed { get; set; }

        public bool IpPbxLoginAllowed { get; set; }

        public bool H323LoginAllowed { get; set; }

        public string H323Alias { get; set; }

        public int? DefaultFwd { get; set; }

        public int? FwdOnBusy { get; set; }

        public int? FwdOnNoAnswer { get; set; }

        public int? FwdOnNoAnswerTimeout { get; set; }

        public int? FwdSecCall { get; set; }

        public int MaxPhoneCallListLen { get; set; }

        public int MaxRedialListLen { get; set; }

        public string VoiceMailFile { get; set; }

        /// <summary>
        /// The Windows accounts (SIDs) the user logs on with.
        /// </summary>
        public List<string> NTAccounts { get; set; } = new List<string>();

        public List<string> Devices { get; set; } = new List<string>();
    }
}
