using System;
using System.Windows;
using System.Windows.Controls;

namespace Utils
{
    /// <summary>
    /// Every setter saves the whole configuration file at once, and only when the value actually
    /// changes, so setting the same value again writes nothing. Save errors are not caught here and
    /// reach the caller.
    /// </summary>
    public class ContentArrangementPreferences : Preferences
    {
        /// <summary>
        /// Stored in the configuration by name, so renaming a member stops older saved values from
        /// reading back. One member per tab of the movie detail tree; the singular names are the
        /// same tabs as the plural ones.
        /// </summary>
        public enum Tab { COMMENTS, DESCRIPTION, STARS, TECHS, GENRE, WRITERS, DIRECTORS, ACTORS, ACTOR = ACTORS, WRITER = WRITERS, DIRECTOR = DIRECTORS }

        private ContentArrangementSection Section;

        public ContentArrangementPreferences() : base("ContentArrangementPreferences")
        {
            // If the section is missing, a default one is added and saved right away, so later
            // saves write it along with the rest.
            this.Section = this.Configuration.GetSection("contentArrangement") as ContentArrangementSection;
            if (this.Section == null)
            {
                this.Section = new ContentArrangementSection();
                this.Configuration.Sections.Add("contentArrangement", this.Section);
                this.Configuration.Save();
            }
        }

        /// <summary>
        /// is the in the MovieDetails tree on the right expanded?
        /// </summary>
        public bool TabCommentsExpanded
        {
            get
            {
                return this.Section.TabCommentsExpanded;
            }
            set
            {
                // The comparison skips needless file writes when a view sets the same state again.
                if (value != this.Section.TabCommentsExpanded)
                {
                    this.Section.TabCommentsExpanded = value;
                    this.Configuration.Save();
                }
            }
        }
        /// <summary>
        /// is the in the MovieDetails tree on the right expanded?
        /// </summary>
        public bool TabDescriptionExpanded
        {
            get
            {
                return this.Section.TabDescriptionExpanded;
            }
            set
            {
                if (value != this.Section.TabDescriptionExpanded)
                {
                    this.Section.TabDescriptionExpanded = value;
                    this.Configuration.Save();
                }
            }
        }
        /// <summary>
        /// is the in the MovieDetails tree on the right expanded?
        /// </summary>
        public bool TabStarsExpanded
        {
            get
            {
                return this.Section.TabStarsExpanded;
            }
            set
            {
                if (value != this.Section.TabStarsExpanded)
                {
                    this.Section.TabStarsExpanded = value;
                    this.Configuration.Save();
                }
            }
        }
        /// <summary>
        /// is the in the MovieDetails tree on the right expanded?
        /// </summary>
        public bool TabTechsExpanded
        {
            get
            {
                return this.Section.TabTechsExpanded;
            }
            set
            {
                if (value != this.Section.TabTechsExpanded)
                {
                    this.Section.TabTechsExpanded = value;
                    this.Configuration.Save();
                }
            }
        }
        /// <summary>
        /// is the in the MovieDetails tree on the right expanded? This pairs with the GENRE tab;
        /// the singular and plural names do not match.
        /// </summary>
        public bool TabGenresExpanded
        {
            get
            {
                return this.Section.TabGenresExpanded;
            }
            set
            {
                if (value != this.Section.TabGenresExpanded)
                {
                    this.Section.TabGenresExpanded = value;
                    this.Configuration.Save();
                }
            }
        }
        /// <summary>
        /// is the in the MovieDetails tree on the right expanded?
        /// </summary>
        public bool TabWritersExpanded
        {
            get
            {
                return this.Section.TabWritersExpanded;
            }
            set
            {
                if (value != this.Section.TabWritersExpanded)
                {
                    this.Section.TabWritersExpanded = value;
                    this.Configuration.Save();
                }
            }
        }
        /// <summary>
        /// is the in the MovieDetails tree on the right expanded?
        /// </summary>
        public bool TabDirectorsExpanded
        {
            get
            {
                return this.Section.TabDirectorsExpanded;
            }
            set
            {
                if (value != this.Section.TabDirectorsExpanded)
                {
                    this.Section.TabDirectorsExpanded = value;
                    this.Configuration.Save();
                }
            }
        }
        /// <summary>
        /// is the in the MovieDetails tree on the right expanded?
        /// </summary>
        public bool TabActorsExpanded
        {
            get
            {
                return this.Section.TabActorsExpanded;
            }
            set
            {
                if (value != this.Section.TabActorsExpanded)
                {
                    this.Section.TabActorsExpanded = value;
                    this.Configuration.Save();
                }
            }
        }
        /// <summary>
        /// should the small movie poster be shown for movies in list mode?
        /// </summary>
        public bool CoverSmall
        {
            get
            {
                return this.Section.CoverSmall;
            }
            set
            {
                if (value != this.Section.CoverSmall)
                {
                    this.Section.CoverSmall = value;
                    this.Configuration.Save();
                }
            }
        }
        /// <summary>
        /// show movies in list mode? If false, tile mode is used
        /// </summary>
        public bool TileList
        {
            // True means list mode and false means tile mode; CoverSmall applies to list mode.
            get
            {
                return this.Section.TileList;
            }
            set
            {
                if (value != this.Section.TileList)
                {
                    this.Section.TileList = value;
                    this.Configuration.Save();
                }
            }
        }
        /// <summary>
        /// which tab in the movie detail tree is expanded
        /// </summary>
        public Tab ActiveTab
        {
            get
            {
                Tab activeTab;
                // Parsing ignores case. An empty or unknown stored name reads as GENRE.
                if (!Enum.TryParse(this.Section.ActiveTab, true, out activeTab))
                    return Tab.GENRE;
                return activeTab;
            }
            set
            {
                // Compared with the exact enum spelling, so a stored "genre" is rewritten as
                // "GENRE" the next time GENRE is set.
                if (value.ToString() != this.Section.ActiveTab)
                {
                    this.Section.ActiveTab = value.ToString();
                    this.Configuration.Save();
                }
            }
        }

        /// <summary>
        /// remember the last chosen storage type in "Add new storage" window. The three Last*
        /// values are free text with no check against any list of known values.
        /// </summary>
        public string LastAddedStorageType
        {
            get
            {
                return this.Section.LastAddedStorageType;
            }
            set
            {
                // Ordinal string equality, so null and "" count as different and cause a save.
                if (value != this.Section.LastAddedStorageType)
                {
                    this.Section.LastAddedStorageType = value;
                    this.Configuration.Save();
                }
            }
        }

        /// <summary>
        /// remember the last chosen meta search provider in "Add new storage" window
        /// </summary>
        public string LastAddedMetaType
        {
            get
            {
                return this.Section.LastAddedMetaType;
            }
            set
            {
                if (value != this.Section.LastAddedMetaType)
                {
                    this.Section.LastAddedMetaType = value;
                    this.Configuration.Save();
                }
            }
        }

        /// <summary>
        /// remember the last chosen folder/network path for a new storage
        /// </summary>
        public string LastStoragePlace
        {
            get
            {
                return this.Section.LastStoragePlace;
            }
            set
            {
                if (value != this.Section.LastStoragePlace)
                {
                    this.Section.LastStoragePlace = value;
                    this.Configuration.Save();
                }
            }
        }
    }
}
