/*
 * Holds view settings as a configuration section: eight flags for whether tabs are expanded, two
 * further flags, the name of the active tab and three values remembered from the last item added.
 * Every property reads and writes through the base class indexer under a key equal to its
 * attribute name, so a value missing from the file comes back as the DefaultValue in its
 * attribute. Each key is written three times per property, and all three must change together when
 * one is renamed, or the getter would look up an undeclared key.
 */
using System.Configuration;

namespace Utils
{
    /// <summary>
    /// Declared without an access modifier, so the class is internal to its assembly; the casts in
    /// the getters hold because the configuration system types each value after the CLR type of its
    /// property.
    /// </summary>
    class ContentArrangementSection : ConfigurationSection {
        [ConfigurationProperty("TabCommentsExpanded", DefaultValue = true)]
        public bool TabCommentsExpanded {
            get { return (bool) this["TabCommentsExpanded"]; }
            set { this["TabCommentsExpanded"] = value; }
        }

        [ConfigurationProperty("TabDescriptionExpanded", DefaultValue = true)]
        public bool TabDescriptionExpanded
        {
            get { return (bool) this["TabDescriptionExpanded"]; }
            set { this["TabDescriptionExpanded"] = value; }
        }

        /// <summary>
        /// Stars is the only tab flag that starts collapsed when the file does not set it.
        /// </summary>
        [ConfigurationProperty("TabStarsExpanded", DefaultValue = false)]
        public bool TabStarsExpanded {
            get { return (bool) this["TabStarsExpanded"]; }
            set { this["TabStarsExpanded"] = value; }
        }

        [ConfigurationProperty("TabTechsExpanded", DefaultValue = true)]
        public bool TabTechsExpanded {
            get { return (bool) this["TabTechsExpanded"]; }
            set { this["TabTechsExpanded"] = value; }
        }

        [ConfigurationProperty("TabGenresExpanded", DefaultValue = true)]
        public bool TabGenresExpanded {
            get { return (bool) this["TabGenresExpanded"]; }
            set { this["TabGenresExpanded"] = value; }
        }

        [ConfigurationProperty("TabWritersExpanded", DefaultValue = true)]
        public bool TabWritersExpanded {
            get { return (bool) this["TabWritersExpanded"]; }
            set { this["TabWritersExpanded"] = value; }
        }

        [ConfigurationProperty("TabDirectorsExpanded", DefaultValue = true)]
        public bool TabDirectorsExpanded {
            get { return (bool) this["TabDirectorsExpanded"]; }
            set { this["TabDirectorsExpanded"] = value; }
        }

        [ConfigurationProperty("TabActorsExpanded", DefaultValue = true)]
        public bool TabActorsExpanded {
            get { return (bool) this["TabActorsExpanded"]; }
            set { this["TabActorsExpanded"] = value; }
        }

        [ConfigurationProperty("CoverSmall", DefaultValue = true)]
        public bool CoverSmall {
            get { return (bool)this["CoverSmall"]; }
            set { this["CoverSmall"] = value; }
        }

        [ConfigurationProperty("TileList", DefaultValue = true)]
        public bool TileList {
            get { return (bool)this["TileList"]; }
            set { this["TileList"] = value; }
        }

        /// <summary>
        /// The name of a ContentArrangementPreferences.Tab member, kept as text so that a name
        /// the enum does not know still loads.
        /// </summary>
        [ConfigurationProperty("ActiveTab", DefaultValue = "GENRE")]
        public string ActiveTab {
            get { return (string)this["ActiveTab"]; }
            set { this["ActiveTab"] = value; }
        }

        /// <summary>
        /// The three values from here on are plain strings with no check, so any text stored in the
        /// file is returned as it is.
        /// </summary>
        [ConfigurationProperty("LastAddedStorageType", DefaultValue = "BD")]
        public string LastAddedStorageType
        {
            get { return (string) this["LastAddedStorageType"]; }
            set { this["LastAddedStorageType"] = value; }
        }

        [ConfigurationProperty("LastAddedMetaType", DefaultValue = "TheMovieDb")]
        public string LastAddedMetaType {
            get { return (string)this["LastAddedMetaType"]; }
            set { this["LastAddedMetaType"] = value; }
        }

        [ConfigurationProperty("LastStoragePlace", DefaultValue = "Schrank 1 Regal 2")]
        public string LastStoragePlace {
            get { return (string)this["LastStoragePlace"]; }
            set { this["LastStoragePlace"] = value; }
        }
    }
}
