/*
 * Holds the descriptive record of one recording: its video and audio formats, cataloguing fields
 * such as rank, genre, cast and season, and dates. ReadXML loads a record from the file named
 * after a fingerprint in an archive folder with XmlSerializer. It returns null when the file is
 * missing, and reads are serialized on one shared lock.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;
using Utils.Properties;
using TORBENIX.Projects;

namespace Utils
{
    /// <summary>
    /// XmlSerializer maps the public read/write properties and the structs' public fields, and
    /// needs the public parameterless constructor below.
    /// </summary>
    [Serializable]
    public class RecordingMetadata
    {
        #region Structures

        /// <summary>
        /// One entry of the AudioFormat list.
        /// </summary>
        public struct AudioFormatStruct
        {
            public string Type;
            public string Language;
        }

        public struct VideoFormatStruct
        {
            public Resolution Resolution;
            public FramesPerSecond FPS;
            public AspectRatio AR;
        }

        #endregion Structures

        #region Member

        /// <summary>
        /// Returned by XmlVersion. That property has no setter, so XmlSerializer neither writes nor
        /// reads it, and every loaded record reports this value whatever its file holds.
        /// </summary>
        private string xmlVersionString = "6.0";

        /// <summary>
        /// One lock object for every instance, so only one ReadXML deserializes at a time in the
        /// process.
        /// </summary>
        private static object syncObject;

        private VideoFormatStruct videoFormat;

        private List<AudioFormatStruct> audioFormat;

        private string medium;

        private int rank;

        private int seenBefore;

        private string comment;

        private string storagePlace;

        private string title;

        private string description;

        private List<string> genre;

        private List<string> actors;

        private List<string> directors;

        private int fsk;

        private DateTime publishedDate;

        private int season;

        private int episode;

        private int duration;

        private string xmlVersion;

        private DateTime lastModificationDatetime;

        #endregion Member

        #region Methodes

        /// <summary>
        /// List properties stay null here until they are set or filled by deserialization.
        /// </summary>
        public RecordingMetadata()
        {
        }

        static RecordingMetadata()
        {
            syncObject = new object();
        }

        public static RecordingMetadata ReadXML(string archivePath, string fingerPrint)
        {
            // The record is the file <fingerPrint>.arcml in the archive folder.
            var file = System.IO.Path.Combine(archivePath, fingerPrint + ".arcml");
            // A missing file gives null and not an exception; malformed XML still makes
            // Deserialize throw InvalidOperationException.
            if (!System.IO.File.Exists(file))
                return null;
            lock (syncObject)
            {
                using (var stream = System.IO.File.OpenRead(file))
                    return (RecordingMetadata)new XmlSerializer(typeof(RecordingMetadata)).Deserialize(stream);
            }
        }

        #endregion Methodes

        #region Properties

        /// <summary>
        /// A struct is returned as a copy, so changing one of its fields means reading it, editing
        /// it and assigning the whole struct back.
        /// </summary>
        public VideoFormatStruct VideoFormat
        {
            get { return videoFormat; }
            set { videoFormat = value; }
        }

        public List<AudioFormatStruct> AudioFormat
        {
            get { return audioFormat; }
            set { audioFormat = value; }
        }

        public string Medium
        {
            get { return medium; }
            set { medium = value; }
        }

        public int Rank
        {
            get { return rank; }
            set { rank = value; }
        }

        public int SeenBefore
        {
            get { return seenBefore; }
            set { seenBefore = value; }
        }

        public string Comment
        {
            get { return comment; }
            set { comment = value; }
        }

        public string StoragePlace
        {
            get { return storagePlace; }
            set { storagePlace = value; }
        }

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public List<string> Genre
        {
            get { return genre; }
            set { genre = value; }
        }

        public List<string> Actors
        {
            get { return actors; }
            set { actors = value; }
        }

        public List<string> Directors
        {
            get { return directors; }
            set { directors = value; }
        }

        public int Fsk
        {
            get { return fsk; }
            set { fsk = value; }
        }

        public DateTime PublishedDate
        {
            get { return publishedDate; }
            set { publishedDate = value; }
        }

        public int Season
        {
            get { return season; }
            set { season = value; }
        }

        public int Episode
        {
            get { return episode; }
            set { episode = value; }
        }

        public int Duration
        {
            get { return duration; }
            set { duration = value; }
        }

        public string XmlVersion => xmlVersionString;

        public DateTime LastModificationDatetime
        {
            get { return lastModificationDatetime; }
            set { lastModificationDatetime = value; }
        }

        #endregion Properties
    }
}
