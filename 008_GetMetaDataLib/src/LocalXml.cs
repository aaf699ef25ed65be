/*
 * Reads the .nfo file next to a media file and turns it into a DboMeta. Import selects a movie or
 * episodedetails reader from the root element. For an episode it also reads tvshow.nfo from the
 * same or the parent folder and merges the show's values into the episode's. It then maps the
 * fields and resolves actors to DboPerson records, saving new ones. LocalXmlSource and its nested
 * classes are XmlSerializer targets. Read errors are logged and surface as
 * LocalXmlSourceException.
 */
using Database;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using TORBENIX.DetectRecordings.Projects;
using System.Text;
using Utils;

namespace GetMetaDataLib
{
    public class LocalXml
    {
        /// <summary>
        /// The media path's extension is replaced, so "Movie.mkv" is read as "Movie.nfo".
        /// </summary>
        public Database.DboMeta Import(string path)
        {
            LocalXmlSource meta = null;
            LocalXmlSource metaShow = null;

            string file = Path.ChangeExtension(path, "nfo");
            FileStream myFileStream = null;
            try
            {
                if (File.Exists(file))
                {
                    // The root type is found by a text search of the whole file, so a file holding
                    // both tags is read as a movie.
                    if (File.ReadAllText(file).Contains("<movie>"))
                    {
                        // myFileStream is passed by value, so the stream opened inside
                        // ReadFragmentedXmls never reaches this variable. That stream is closed
                        // when its StreamReader is disposed.
                        meta = ReadFragmentedXmls(myFileStream, file, typeof(LocalXmlSource_movie));
                    }
                    else if (File.ReadAllText(file).Contains("<episodedetails>"))
                    {
                        meta = ReadFragmentedXmls(myFileStream, file, typeof(LocalXmlSource_episodedetails));

                        // TVshow
                        var showNfoPath = Path.Combine(Path.GetDirectoryName(file), "tvshow.nfo");
                        var showNfoPath2 = Path.Combine(Path.GetDirectoryName(file), "..", "tvshow.nfo");
                        // A tvshow.nfo in the same folder is preferred over one in the parent
                        // folder.
                        showNfoPath = File.Exists(showNfoPath) ? showNfoPath : showNfoPath2;
                        if (File.Exists(showNfoPath))
                        {
                            // SAFETY close opened file stream
                            if (myFileStream != null) myFileStream.Close();
                            myFileStream = File.OpenRead(showNfoPath);
                            var serializerTvShow = new XmlSerializer(typeof(LocalXmlSource_tvshow));
                            // The show file is deserialized directly, without fragment reading, so
                            // it must be a single well-formed document.
                            metaShow = (LocalXmlSource)serializerTvShow.Deserialize(myFileStream);
                            // SAFETY close opened file stream
                            if (myFileStream != null) myFileStream.Close();
                        }
                    }
                    else
                    {
                        throw new Exception("Unknown Root Element in nfo file - Provider can not deserialize");
                    }
                }
                else
                {
                    throw new Exception("nfo file does not exist - Provider can not deserialize");
                }
            }
            catch (Exception ex)
            {
                // If only the tvshow read fails, meta is already set, so the episode is still
                // imported without show data.
                Log.Write("LocalXmlSource - " + file);
                Log.Write("LocalXmlSource - Import ex:");
                Log.Write(ex);
            }
            finally
            {
                if (myFileStream != null) myFileStream.Close();
            }

            // Reached when the .nfo is missing, has an unknown root, or yields no element.
            if (meta == null) throw new LocalXmlSourceException();

            // An exception during the merge is swallowed and leaves meta partly merged.
            try
            {
                if (metaShow != null)
                {
                    // merge meta and show
                    meta.actor = meta.actor.Union(metaShow.actor).ToArray();
                    meta.certification = (meta.certification != null) ? meta.certification : metaShow.certification;
                    meta.director = meta.director.Union(metaShow.director).ToArray();
                    meta.genre = meta.genre.Union(metaShow.genre).ToArray();
                    // Keeps the later premiered date; when the dates are equal the show's string
                    // is used. An unparsable date counts as DateTime's default value, so a parsed
                    // date wins over it.
                    meta.premieredString = (meta.premiered > metaShow.premiered) ? meta.premieredString : metaShow.premieredString;
                    meta.trailer = String.IsNullOrEmpty(meta.trailer) ? metaShow.trailer : meta.trailer;
                    meta.thumb = meta.thumb.Union(metaShow.thumb).ToArray();
                }
            }
            catch (Exception) { }

            // import
            var m = new DboMeta();
            m.metaSrc = GetMetaData.META_SRC.LocalXml.ToString();
            m.metaSrc_id = Path.GetFileName(file);
            if (meta.ratings != null && meta.ratings.Count > 0)
            {
                // Only the first rating is used, scaled by 10 and truncated, so 7.85 becomes 78.
                m.averageVote = (int)(((double)meta.ratings[0].value) * 10);
            }
            m.name = meta.getMovieSeriesName() ?? meta.showtitle ?? meta.title ?? String.Empty; // movies Release title = meta.title. series release title local meta showtitle !!
            m.nameSub = meta.title ?? String.Empty;
            // A plain movie has title as both name and nameSub, so nameSub is cleared.
            if (m.nameSub == m.name) m.nameSub = "";
            m.description = meta.plot;
            m.published = meta.premiered;
            m.seriesEpisodeNo = meta.isMovieSeries() ? 1 : meta.episode; // avoid errorMsg "MovieSeries are only supported with seriesEpisodeNo = 1"
            m.seriesSeasonNo = meta.isMovieSeries() ? 0 : meta.season; // avoid errorMsg "MovieSeries are only supported with seriesEpisodeNo = 1"
            // A set element takes precedence; otherwise a positive episode means EpisodeSeries.
            m.type = meta.isMovieSeries() ? DboMeta.Type.MovieSeries : (meta.episode > 0 ? DboMeta.Type.EpisodeSeries : DboMeta.Type.SingleMovie);
            m.coverPath = meta.getThumb();
            m.videos = meta.trailer ?? String.Empty;
            m.fsk = meta.getFsk();
            m.durationPreset = meta.runtime;
            if (meta.genre != null)
            {
                // Unlike the Studio import, a trailing separator is added: [Drama, Crime] from an
                // empty start gives "|Drama|Crime|".
                foreach (var genre in meta.genre) m.genres = m.genres + "|" + genre;
                m.genres += "|";
            }
            if (meta.director != null)
            {
                foreach (var director in meta.director) m.directors = m.directors + "|" + director;
                m.directors += "|";
            }
            if (meta.actor != null)
            {
                var actors = new StringBuilder();
                // Ids are collected first so the stored persons are looked up with a single call.
                var tmdbids = new List<string>();
                foreach (var actor in meta.actor)
                {
                    if (actor.tmdbid != null && actor.tmdbid != "") tmdbids.Add(actor.tmdbid);
                }
                var persons = DboPerson.GetDboPersonList("TheMovieDb", tmdbids);
                
                foreach (var actor in meta.actor)
                {
                    try
                    {
                        var person = new DboPerson();
                        // If several stored persons share the id, the last one wins. An actor
                        // without a match keeps the new DboPerson, whose person_id of 0 or less
                        // sends it down the save path.
                        foreach (var p in persons)
                        {
                            if (p.source_id == actor.tmdbid) person = p;
                        }
                        
                        if (person.person_id <= 0)
                        {
                            // For TheMovieDb-hosted thumbs only the last path segment is kept,
                            // rebuilt on the w185 image size. A thumb ending in
                            // "/original/abc.jpg" becomes the w185 path with "abc.jpg".
                            if (actor.thumb != null && actor.thumb != "" && (actor.thumb.Contains(".tmdb.org") || actor.thumb.Contains(".themoviedb.org")))
                            {
                                var thumbs = actor.thumb.Split('/');
                                person.imagePath = "http://image.tmdb.org/t/p/w185/" + thumbs[thumbs.Length - 1];
                                person.source = GetMetaData.META_SRC.TheMovieDb.ToString();
                                person.source_id = actor.tmdbid;
                            }
                            else if (actor.thumb != null)
                            {
                                person.imagePath = actor.thumb;
                                person.source = GetMetaData.META_SRC.manual.ToString();
                            }
                            person.name = actor.name;
                            person.Save();
                        }
                        // Person 42 named Ann playing Kim gives "|[42]Ann (Kim)". If the lookup or
                        // the save throws, only "|Ann" is written.
                        actors.Append("|[" + person.person_id + "]" + actor.name + " (" + actor.role + ")");
                    }
                    catch (Exception)
                    {
                        actors.Append("|" + actor.name);
                    }
                }
                m.actors = actors.ToString() + "|";
            }


            return m;
        }

        /// <summary>
        /// The stream parameter is overwritten at once, so the caller's variable is unaffected.
        /// Fragment conformance accepts text before or between root elements. Only the first
        /// element's subtree is deserialized, and disposal closes the file. Null is returned when
        /// the file has no element.
        /// </summary>
        private LocalXmlSource ReadFragmentedXmls(FileStream stream, string nfoPath, Type objectType)
        {
            stream = File.OpenRead(nfoPath);
            var serializerMovie = new XmlSerializer(objectType);

            var readerSettings = new XmlReaderSettings();
            readerSettings.ConformanceLevel = ConformanceLevel.Fragment;

            using (var streamReader = new StreamReader(stream))
            using (var xmlReader = XmlReader.Create(streamReader, readerSettings))
            {
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        using (var xmlSubReader = xmlReader.ReadSubtree())
                        {
                            return (LocalXmlSource)serializerMovie.Deserialize(xmlSubReader);
                        }
                    }
                }
            }

            return null;
        }
    }

    /// <summary>
    /// The three subclasses differ only in the root element name the serializer expects; all share
    /// LocalXmlSource's fields.
    /// </summary>
    [XmlRoot("tvshow")]
    public class LocalXmlSource_tvshow : LocalXmlSource { }

    [XmlRoot("movie")]
    public class LocalXmlSource_movie : LocalXmlSource { }
    [XmlRoot("episodedetails")]
    public class LocalXmlSource_episodedetails : LocalXmlSource { }

    public class LocalXmlSource
    {
        public String showtitle { get; set; }
        public String title { get; set; }
        public int season { get; set; }
        public int episode { get; set; }
        public int runtime { get; set; }
        public List<rating> ratings { get; set; }
        public String plot { get; set; }
        public LocalXmlSource.Set set { get; set; }
        [XmlIgnore]
        public LocalXmlSource.Thumb[] _thumb { get; set; }
        [XmlElement("thumb")]
        public LocalXmlSource.Thumb[] thumb
        {
            get { return _thumb; }
            // A null assignment is stored as an empty array. The actor, genre and director setters
            // do the same.
            set { _thumb = value != null ? value : new Thumb[0]; }
        }
        public String certification { get; set; }
        [XmlIgnore]
        public String _trailer { get; set; }
        [XmlElement("trailer")]
        public String trailer
        {
            get
            {
                try
                {
                    if (_trailer != null)
                    {
                        if (_trailer.StartsWith("plugin://plugin.video.youtube/?"))
                        {
                            // The text after "videoid=" is appended to the embed prefix, so
                            // "...?videoid=abc" becomes the embed path with "abc". The result is
                            // written back to _trailer, so the next read sees the converted value.
                            _trailer = "https://www.youtube.com/embed/" + _trailer.Substring(_trailer.IndexOf("videoid=") + 8);
                        }
                    }
                }
                catch (Exception) { }
                return _trailer;
            }
            set { _trailer = value; }
        } // youtube?
        [XmlElement("premiered", IsNullable = true)]
        public String premieredString { get; set; }
        [XmlIgnore]
        public DateTime premiered
        {
            get {
                DateTime premiered;
                // A null or unparsable string yields default(DateTime). The empty setter discards
                // assigned values, so only premieredString changes the date.
                if (!DateTime.TryParse(premieredString, out premiered))
                {
                    premiered = default(DateTime);
                }
                return premiered;
            }
            set { }
        } // Date of first release for show

        [XmlIgnore]
        public Actor[] _actor { get; set; }
        [XmlElement("actor")]
        public Actor[] actor
        {
            get { return _actor; }
            set { _actor = value != null ? value : new Actor[0]; }
        }
        [XmlIgnore]
        public String[] _genre { get; set; }
        [XmlElement("genre")]
        public String[] genre
        {
            get { return _genre; }
            set { _genre = value != null ? value : new String[0]; }
        }
        [XmlIgnore]
        public String[] _director { get; set; }
        [XmlElement("director")]
        public String[] director
        {
            get { return _director; }
            set { _director = value != null ? value : new String[0]; }
        }

        public class Set
        {
            public String name { get; set; }
            public String overview { get; set; }

            public Set()
            {

            }
        }

        public class rating
        {
            public double value { get; set; }
            public int votes { get; set; }

            public rating()
            {

            }
        }

        public class Actor
        {
            [XmlElement(IsNullable = true)]
            public String tmdbid { get; set; }
            [XmlElement(IsNullable = true)]
            public String thumb { get; set; }

            public String name { get; set; }
            public String role { get; set; }

            public Actor()
            {
            }
        }

        public class Thumb
        {
            [XmlText]
            public String Value { get; set; }
            [XmlAttribute]
            public String aspect { get; set; }
            [XmlAttribute]
            public int season { get; set; }
        }

        /// <summary>
        /// Any set element counts, even one without a name.
        /// </summary>
        public bool isMovieSeries()
        {
            try
            {
                if (set != null)
                {
                    return true;
                }
            }
            catch (Exception) { }
            return false;
        }
        
        public String getMovieSeriesName()
        {
            try
            {
                if (set != null)
                {
                    // An empty set name returns null so that Import falls back to showtitle or
                    // title.
                    return (set.name != "") ? set.name : null;
                }
            }
            catch (Exception) { }
            return null;
        }

        public int getFsk()
        {
            try
            {
                // The pattern needs a space after the digits: "FSK-12 " gives 12. "FSK-12" at the
                // end, or a null certification, throws and falls through to 19.
                var regex = new Regex("FSK-([0-9]+) ");
                var match = regex.Match(certification);

                return Int32.Parse(match.Groups[1].Value);
            }
            catch (Exception) { }
            return 19;
        }
        
        /// <summary>
        /// With one thumb, that thumb is used. With several, season 0 and season 1 episode 1 use
        /// the first. Other episodes use the thumb whose season attribute matches, else the first:
        /// season 2 with thumbs for seasons 0 and 2 picks the second. No thumbs gives "".
        /// </summary>
        public String getThumb()
        {
            if (thumb.Length == 1)
            {
                return thumb[0].Value;
            }
            else if (thumb.Length > 1)
            {
                if (season > 0)
                {
                    if (episode == 1 && season == 1)
                    {
                        return thumb[0].Value;
                    }
                    else
                    {
                        var t = Array.Find(thumb, element => element.season == season);
                        return t != null ? t.Value : thumb[0].Value;
                    }
                }
                else
                {
                    return thumb[0].Value;
                }

            }
            return "";
        }
    }
    public class LocalXmlSourceException : Exception { }
}
