using System;
using System.Collections.Generic;
using System.Linq;
using EloixClient.IndexServer;

namespace Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects
{
    /// <summary>
    /// A user or a group of the access manager.
    /// </summary>
    public class ELOUserInfo
    {
        /// <summary>-1 for a new user or group: WriteUser finds no record by it and the save gives the next id.</summary>
        public int ID { get; set; } = -1;
        public string Guid { get; set; }
        public string UserName { get; set; }
        public string NTName { get; set; }
        public string Email { get; set; }
        public string Action { get; set; }
        public string E2 { get; set; }
        public string E3 { get; set; }
        public string E4 { get; set; }
        public string E5 { get; set; }
        public string[] Properties { get; set; } = new string[8];
        public bool IsGroup { get; set; }
        public int? SuperiorId { get; set; }
        public int Flags { get; set; }
        public int Flags2 { get; set; }
        public int Parent { get; set; }
        public string Annotation { get; set; }
        public string Postbox { get; set; }
        public string Password { get; set; }
        public string NewPassword { get; set; }
        public int[] GroupList { get; set; }
        public string[] GroupListString { get; set; }

        public UserType UserType
        {
            get { return IsGroup ? UserType.ELOGroup : UserType.ELOUser; }
            set { IsGroup = value == UserType.ELOGroup; }
        }
    }

    public class ELOUserInfoList : List<ELOUserInfo>
    {
    }

    /// <summary>
    /// The profile options of a user.
    /// </summary>
    public class ELOUserProfile
    {
        public ELOUserProfile(UserProfile profile)
        {
            InnerProfile = profile;
            Options = (profile.options ?? new KeyValue[0]).Select(i => new ELOKeyValue(i)).ToList();
        }

        public UserProfile InnerProfile { get; private set; }
        public string UserId { get { return InnerProfile.userId; } set { InnerProfile.userId = value; } }
        public List<ELOKeyValue> Options { get; private set; }

        /// <summary>Options changed since reading, by key; written instead of all options when not empty.</summary>
        public Dictionary<string, KeyValue> ChangedValues { get; } = new Dictionary<string, KeyValue>(StringComparer.OrdinalIgnoreCase);
    }
}
