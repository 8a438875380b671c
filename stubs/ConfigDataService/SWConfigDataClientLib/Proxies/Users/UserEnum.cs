// Stand-in for the CDS client library's user enumeration: filters over the stand-in's store list
// "Users", user log-in credentials, and the value lists of the user settings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;
using SWConfigDataClientLib.Data;
using SWConfigDataSharedLib.Exceptions;

namespace SWConfigDataClientLib.Proxies.Users
{
    public enum ValueLists
    {
        FeatureProfile,
    }

    public class ValueListEntry
    {
        public int KeyInt { get; set; }

        public string Text { get; set; }

        public string Description { get; set; }
    }

    public class ValueList
    {
        public List<ValueListEntry> Values { get; } = new List<ValueListEntry>();
    }

    public class UserCollection : List<UserEntry>
    {
        public bool ContainsEntryInLocalCollectionByName(string name) => this.GetEntryFromLocalCollectionByName(name) != null;

        public UserEntry GetEntryFromLocalCollectionByName(string name) => this.Find(x => x.Name == name);
    }

    public class UserEnum : EntryEnum<UserEntry, UserCollection>
    {
        public void ExecuteInternalNameFilter(string internalName, OrderByList orderBy) => this.Filter(x => Like(x.ShortName, internalName));

        public void ExecuteNameFilter(string name, OrderByList orderBy) => this.Filter(x => Like(x.Name, name));

        /// <summary>
        /// Saves the users of the primary collection; new ones get their IDs.
        /// </summary>
        public void Update()
        {
            StoreList.Update<User>(User.StoreKey, users => this.PrimaryCollection.ForEach(x => UserEntry.Save(users, x.Entity)));
        }

        /// <summary>
        /// Sets the user's log-in and password (kept as a salted PBKDF2 hash).
        /// </summary>
        public void SetUserCredentials(int userId, string login, string password, bool mustChangePassword)
        {
            var salt = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }
            StoreList.Update<User>(User.StoreKey, users =>
            {
                var user = users.Find(x => x.UserID == userId) ?? throw new SBaseException("User " + userId + " does not exist");
                user.Login = login;
                user.PasswordHash = Convert.ToBase64String(salt.Concat(Hash(password, salt)).ToArray());
                user.PasswordMustChange = mustChangePassword;
            });
            this.PrimaryCollection.FindAll(x => x.UserID == userId).ForEach(x => x.Login = login);
        }

        /// <summary>
        /// The ID of the user with that log-in and password, 0 when there is none.
        /// </summary>
        internal static int FindUserId(string login, string password)
        {
            var user = StoreList.Read<User>(User.StoreKey).Find(x => x.PasswordHash != null && string.Equals(x.Login, login, StringComparison.OrdinalIgnoreCase));
            var stored = user == null ? null : Convert.FromBase64String(user.PasswordHash);
            return stored != null && Hash(password, stored.Take(16).ToArray()).SequenceEqual(stored.Skip(16)) ? user.UserID : 0;
        }

        private static byte[] Hash(string password, byte[] salt)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password ?? string.Empty, salt, 10000))
            {
                return pbkdf2.GetBytes(32);
            }
        }

        /// <summary>
        /// The choices of a user setting by list name; the feature profiles by ID with their display name.
        /// </summary>
        public Dictionary<string, ValueList> getValueLists(ValueLists list)
        {
            var valueList = new ValueList();
            valueList.Values.AddRange(StoreList.Read<FeatureProfile>(FeatureProfile.StoreKey).Select(x => new ValueListEntry
            {
                KeyInt = x.FeatureProfileID,
                Text = x.DisplayName ?? x.Name,
                Description = x.Description,
            }));
            return new Dictionary<string, ValueList> { { list.ToString(), valueList } };
        }

        private void Filter(Func<User, bool> match)
        {
            this.Fill(StoreList.Read<User>(User.StoreKey).Where(match).OrderBy(x => x.UserID).Select(x => new UserEntry(x)));
        }
    }
}
