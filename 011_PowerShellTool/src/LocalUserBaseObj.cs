/*
 * Typed view of one local account, filled by turning Get-LocalUser output into JSON and reading it
 * back. Only the description, enabled flag, full name and name take part in serialization.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace PowerShellTool
{
    public class LocalUserBaseObj
    {
        public string Description;
        public bool Enabled;
        public string FullName;
        public string Name;
        /// <summary>
        /// JsonIgnore makes Newtonsoft.Json skip this and each field marked below, so these fields
        /// keep their defaults when read back from JSON.
        /// </summary>
        [JsonIgnore]
        [IgnoreDataMember]
        public string ObjectClass;
        [JsonIgnore]
        [IgnoreDataMember]
        public DateTime PasswordChangeableDate;
        [JsonIgnore]
        [IgnoreDataMember]
        public object PasswordExpires;
        [JsonIgnore]
        [IgnoreDataMember]
        public DateTime PasswordLastSet;
        [JsonIgnore]
        [IgnoreDataMember]
        public bool PasswordRequired;
        [JsonIgnore]
        [IgnoreDataMember]
        public object PrincipalSource;
        [JsonIgnore]
        [IgnoreDataMember]
        public object SID;
        [JsonIgnore]
        [IgnoreDataMember]
        public bool UserMayChangePassword;
    }
}
