// Stand-in for the CDS client library's user entry: a view of one user of the stand-in's store list
// "Users" (IpPbx.Configuration.Model.Entities.User), saved by its enumeration's Update or its own.
using System;
using System.Collections.Generic;
using System.Linq;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;

namespace SWConfigDataClientLib.Proxies.Users
{
    public enum FaxType
    {
        None,
        SoftFax,
        NoFax = None,
        FAX_TYPE_NONE = None,
    }

    public enum PasswordPolicyEnabled
    {
        PasswordPolicyDisabled,
    }

    public class UserEntry
    {
        /// <summary>
        /// Seconds until a call is forwarded on no answer, when the user has not chosen.
        /// </summary>
        private const int DefaultFwdOnNoAnswerTimeout = 15;

        public UserEntry() : this(new User())
        {
        }

        internal UserEntry(User user)
        {
            this.Entity = user;
            this.UserNTAccountEntryCollection = new UserNTAccountEntryCollection(this);
            this.UserDeviceEntryCollection = new UserDeviceEntryCollection(this);
        }

        internal User Entity { get; private set; }

        public int UserID => this.Entity.UserID;

        public string Name { get => this.Entity.Name; set => this.Entity.Name = value; }

        public string ShortName { get => this.Entity.ShortName; set => this.Entity.ShortName = value; }

        public string Login { get => this.Entity.Login; set => this.Entity.Login = value; }

        public string Comment { get => this.Entity.Comment; set => this.Entity.Comment = value; }

        public bool IsCommentNull => this.Entity.Comment == null;

        public bool CodecG711 { get => this.Entity.CodecG711; set => this.Entity.CodecG711 = value; }

        public bool CodecG729 { get => this.Entity.CodecG729; set => this.Entity.CodecG729 = value; }

        public bool CodecT38 { get => this.Entity.CodecT38; set => this.Entity.CodecT38 = value; }

        public bool ConferenceUser { get => this.Entity.ConferenceUser; set => this.Entity.ConferenceUser = value; }

        public FaxType FaxType { get => (FaxType)this.Entity.FaxType; set => this.Entity.FaxType = (int)value; }

        public bool Locked { get => this.Entity.Locked; set => this.Entity.Locked = value; }

        public LoginDeviceType LoginDeviceType { get => (LoginDeviceType)this.Entity.LoginDeviceType; set => this.Entity.LoginDeviceType = (int)value; }

        public int ProfileID { get => this.Entity.ProfileID; set => this.Entity.ProfileID = value; }

        public int AdminProfileID { get => this.Entity.AdminProfileID; set => this.Entity.AdminProfileID = value; }

        public int FeatureProfileID { get => this.Entity.FeatureProfileID ?? 0; set => this.Entity.FeatureProfileID = value; }

        public bool IsFeatureProfileIDNull => this.Entity.FeatureProfileID == null;

        public int LocationID { get => this.Entity.LocationID ?? 0; set => this.Entity.LocationID = value; }

        public bool IsLocationIDNull => this.Entity.LocationID == null;

        public bool SIPLoginAllowed { get => this.Entity.SIPLoginAllowed; set => this.Entity.SIPLoginAllowed = value; }

        public bool WindowsLoginAllowed { get => this.Entity.WindowsLoginAllowed; set => this.Entity.WindowsLoginAllowed = value; }

        public bool IpPbxLoginAllowed { get => this.Entity.IpPbxLoginAllowed; set => this.Entity.IpPbxLoginAllowed = value; }

        public bool H323LoginAllowed { get => this.Entity.H323LoginAllowed; set => this.Entity.H323LoginAllowed = value; }

        public int DefaultFwd { get => this.Entity.DefaultFwd ?? 0; set => this.Entity.DefaultFwd = value; }

        public int FwdOnBusy { get => this.Entity.FwdOnBusy ?? 0; set => this.Entity.FwdOnBusy = value; }

        public int FwdOnNoAnswer { get => this.Entity.FwdOnNoAnswer ?? 0; set => this.Entity.FwdOnNoAnswer = value; }

        public int FwdSecCall { get => this.Entity.FwdSecCall ?? 0; set => this.Entity.FwdSecCall = value; }

        public int MaxPhoneCallListLen { get => this.Entity.MaxPhoneCallListLen; set => this.Entity.MaxPhoneCallListLen = value; }

        public int MaxRedialListLen { get => this.Entity.MaxRedialListLen; set => this.Entity.MaxRedialListLen = value; }

        public PasswordPolicyEnabled PasswordPolicyEnabled { get => (PasswordPolicyEnabled)this.Entity.PasswordPolicyEnabled; set => this.Entity.PasswordPolicyEnabled = (int)value; }

        public string VoiceMailFile { get => this.Entity.VoiceMailFile; set => this.Entity.VoiceMailFile = value; }

        public bool IsVoiceMailFileNull => this.Entity.VoiceMailFile == null;

        public UserNTAccountEntryCollection UserNTAccountEntryCollection { get; }

        public UserDeviceEntryCollection UserDeviceEntryCollection { get; }

        public void SetH323AliasNull() => this.Entity.H323Alias = null;

        public void SetDefaultFwdNull() => this.Entity.DefaultFwd = null;

        public void SetFwdOnBusyNull() => this.Entity.FwdOnBusy = null;

        public void SetFwdOnNoAnswerNull() => this.Entity.FwdOnNoAnswer = null;

        public void SetFwdOnNoAnswerTimeoutNull() => this.Entity.FwdOnNoAnswerTimeout = null;

        public void SetFwdOnNoAnswerTimeoutDefaultValue() => this.Entity.FwdOnNoAnswerTimeout = DefaultFwdOnNoAnswerTimeout;

        public void SetFwdSecCallNull() => this.Entity.FwdSecCall = null;

        /// <summary>
        /// Saves the user; with refresh it then reads back what the store holds.
        /// </summary>
        public void Update(bool refresh)
        {
            StoreList.Update<User>(User.StoreKey, users => Save(users, this.Entity));
            if (refresh)
            {
                this.Entity = StoreList.Read<User>(User.StoreKey).Find(x => x.UserID == this.Entity.UserID);
            }
        }

        /// <summary>
        /// Replaces the stored user of the same ID, or adds a new user (UserID 0) with the next ID.
        /// </summary>
        internal static void Save(List<User> users, User user)
        {
            StoreList.Save(users, user, x => x.UserID, id => user.UserID = id);
        }
    }

    /// <summary>
    /// A Windows account (its SID) a user logs on with.
    /// </summary>
    public sealed class UserNTAccountEntry : IDisposable
    {
        public string NTAccount { get; set; }

        public void SetDefaultValues()
        {
            this.NTAccount = string.Empty;
        }

        public void Dispose()
        {
        }
    }

    public class UserNTAccountEntryCollection
    {
        private readonly UserEntry user;

        internal UserNTAccountEntryCollection(UserEntry user)
        {
            this.user = user;
        }

        public void RemoveAll() => this.user.Entity.NTAccounts.Clear();

        public void Add(UserNTAccountEntry account) => this.user.Entity.NTAccounts.Add(account.NTAccount);
    }

    public class UserDeviceEntryCollection
    {
        private readonly UserEntry user;

        internal UserDeviceEntryCollection(UserEntry user)
        {
            this.user = user;
        }

        public void Clear() => this.user.Entity.Devices.Clear();
    }
}
