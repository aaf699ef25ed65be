namespace Utils {
	/// <summary>
	/// Layout settings backed by the "ContentArrangement" section; every setter saves that section
	/// immediately.
	/// </summary>
	public class ContentArrangementPreferences : Preferences {
		/// <summary>
		/// ActiveTab is stored under this enum's member names, so renaming a member stops older
		/// saved values from reading back.
		/// </summary>
		public enum Tab {COMMENTS, DESCRIPTION, STARS, TECHS, GENRE, WRITERS, DIRECTORS, ACTORS};

		private ContentArrangementSection ExtendedSection;

		public ContentArrangementPreferences() : base("ContentArrangementPreferences") {
			// The cast yields null when the section is absent or of another type, and every
			// property then throws on access.
			this.ExtendedSection = configFile.Sections["ContentArrangement"] as ContentArrangementSection;
		}

        public bool TabCommentsExpanded {
            get { return this.ExtendedSection.TabCommentsExpanded; }
            set { this.ExtendedSection.TabCommentsExpanded = value; SaveSection("ContentArrangement"); }
        }

        public bool TabDescriptionExpanded
        {
            get { return this.ExtendedSection.TabDescriptionExpanded; }
            set { this.ExtendedSection.TabDescriptionExpanded = value; SaveSection("ContentArrangement"); }
        }

        public bool TabStarsExpanded {
            get { return this.ExtendedSection.TabStarsExpanded; }
            set { this.ExtendedSection.TabStarsExpanded = value; SaveSection("ContentArrangement"); }
        }

        public bool TabTechsExpanded {
            get { return this.ExtendedSection.TabTechsExpanded; }
            set { this.ExtendedSection.TabTechsExpanded = value; SaveSection("ContentArrangement"); }
        }

        /// <summary>
        /// This pairs with the GENRE tab and the TabGenresExpanded setting; the singular and plural
        /// names do not match.
        /// </summary>
        public bool TabGenresExpanded {
            get { return this.ExtendedSection.TabGenresExpanded; }
            set { this.ExtendedSection.TabGenresExpanded = value; SaveSection("ContentArrangement"); }
        }

        public bool TabWritersExpanded {
            get { return this.ExtendedSection.TabWritersExpanded; }
            set { this.ExtendedSection.TabWritersExpanded = value; SaveSection("ContentArrangement"); }
        }

        public bool TabDirectorsExpanded {
            get { return this.ExtendedSection.TabDirectorsExpanded; }
            set { this.ExtendedSection.TabDirectorsExpanded = value; SaveSection("ContentArrangement"); }
        }

        public bool TabActorsExpanded {
            get { return this.ExtendedSection.TabActorsExpanded; }
            set { this.ExtendedSection.TabActorsExpanded = value; SaveSection("ContentArrangement"); }
        }

        public bool CoverSmall {
            get { return this.ExtendedSection.CoverSmall; }
            set { this.ExtendedSection.CoverSmall = value; SaveSection("ContentArrangement"); }
        }

        public bool TileList {
            get { return this.ExtendedSection.TileList; }
            set { this.ExtendedSection.TileList = value; SaveSection("ContentArrangement"); }
        }

        public Tab ActiveTab {
            get { return this.ExtendedSection.ActiveTab; }
            set { this.ExtendedSection.ActiveTab = value; SaveSection("ContentArrangement"); }
        }

        /// <summary>
        /// The three Last* values are free text with no check against any list of known values.
        /// </summary>
        public string LastAddedStorageType {
            get { return this.ExtendedSection.LastAddedStorageType; }
            set {this.ExtendedSection.LastAddedStorageType = value; SaveSection("ContentArrangement");}
        }
		
		public string LastAddedMetaType {
			get { return this.ExtendedSection.LastAddedMetaType; }
			set {this.ExtendedSection.LastAddedMetaType = value; SaveSection("ContentArrangement");}
		}

        public string LastStoragePlace {
            get { return this.ExtendedSection.LastStoragePlace; }
            set { this.ExtendedSection.LastStoragePlace = value; SaveSection("ContentArrangement"); }
        }

	}

}
