/*
 * Declares the stored licence values: three unsigned customer numbers, a signed tester number and
 * string fields that default to empty. Each property reads and writes the base indexer under the
 * same key as its attribute, so the two must change together.
 */
using System.Configuration;

namespace Utils
{
    /// <summary>
    /// Internal to its assembly; LicencePreferences reads it as the section named "Licence".
    /// </summary>
    class LicenceSection : ConfigurationSection {
        [ConfigurationProperty("CustomerId")]
        public uint CustomerId {
            get { return (uint) this["CustomerId"]; }
            set { this["CustomerId"] = value; }
        }

        [ConfigurationProperty("CustomerIdComp2")]
        public uint CustomerIdComp2 {
            get { return (uint) this["CustomerIdComp2"]; }
            set { this["CustomerIdComp2"] = value; }
        }

        [ConfigurationProperty("CustomerIdRecode1")]
        public uint CustomerIdRecode1 {
            get { return (uint) this["CustomerIdRecode1"]; }
            set { this["CustomerIdRecode1"] = value; }
        }

        [ConfigurationProperty("LicenceKey", DefaultValue = "")]
        public string LicenceKey {
            get { return (string) this["LicenceKey"]; }
            set { this["LicenceKey"] = value; }
        }

        [ConfigurationProperty("LicenceName", DefaultValue = "")]
        public string LicenceName {
            get { return (string) this["LicenceName"]; }
            set { this["LicenceName"] = value; }
        }

        [ConfigurationProperty("Password", DefaultValue = "")]
        public string Password {
            get { return (string) this["Password"]; }
            set { this["Password"] = value; }
        }

        /// <summary>
        /// LicencePreferences has no wrapper for this or PasswordRecode1, so they change only
        /// through this class.
        /// </summary>
        [ConfigurationProperty("PasswordComp2", DefaultValue = "")]
        public string PasswordComp2 {
            get { return (string) this["PasswordComp2"]; }
            set { this["PasswordComp2"] = value; }
        }

        [ConfigurationProperty("PasswordRecode1", DefaultValue = "")]
        public string PasswordRecode1 {
            get { return (string) this["PasswordRecode1"]; }
            set { this["PasswordRecode1"] = value; }
        }

        /// <summary>
        /// TesterId is a signed int, unlike the three unsigned customer numbers.
        /// </summary>
        [ConfigurationProperty("TesterId")]
        public int TesterId {
            get { return (int) this["TesterId"]; }
            set { this["TesterId"] = value; }
        }

        [ConfigurationProperty("PassCode", DefaultValue = "")]
        public string PassCode {
            get { return (string) this["PassCode"]; }
            set { this["PassCode"] = value; }
        }
    }
}
