/*
 * Exposes the "Licence" configuration section through typed properties, and each setter stores the
 * value and then calls SaveSection, so every assignment saves the section at once. HardwareId and
 * HardwareIdCalculated are kept only in memory and are never saved.
 */
namespace Utils {
	public class LicencePreferences : Preferences {
		private LicenceSection Section;
		private bool _hardwareIdCalculated = false;
		
		public LicencePreferences() : base("LicencePreferences") {
			// The as cast leaves Section null when the section is missing or of another type, and
			// every licence property then throws on access.
			this.Section = configFile.Sections["Licence"] as LicenceSection;
		}

        public uint CustomerId {
            get { return this.Section.CustomerId; }
            set {this.Section.CustomerId = value; SaveSection("Licence");}
        }

        public uint CustomerIdComp2 {
            get { return this.Section.CustomerIdComp2; }
            set { this.Section.CustomerIdComp2 = value; SaveSection("Licence"); }
        }

        public uint CustomerIdRecode1 {
            get { return this.Section.CustomerIdRecode1; }
            set { this.Section.CustomerIdRecode1 = value; SaveSection("Licence"); }
        }

		public string LicenceKey {
			get { return this.Section.LicenceKey; }
			set {this.Section.LicenceKey = value; SaveSection("Licence");}
		}
		
		public string LicenceName {
			get { return this.Section.LicenceName; }
			set {this.Section.LicenceName = value; SaveSection("Licence");}
		}
		
		public string Password {
			get { return this.Section.Password; }
			set {this.Section.Password = value; SaveSection("Licence");}
		}
		
		public int TesterId {
			get { return this.Section.TesterId; }
			set {
				this.Section.TesterId = value;
				this.SaveSection("Licence");
			}
		}
		
		public string PassCode {
			get { return this.Section.PassCode; }
			set {this.Section.PassCode = value; SaveSection("Licence");}
		}
		
		public ulong HardwareId { get; set; }
		
		public bool HardwareIdCalculated {
			get { return _hardwareIdCalculated; }
			set { _hardwareIdCalculated = value;}
		}
	}
}
