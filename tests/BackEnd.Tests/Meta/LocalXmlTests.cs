/*
 * LocalXml.Import reads the .nfo file belonging to a video and maps it to a DboMeta; these tests
 * check that mapping field by field. Each test writes its nfo text into a new folder first. For an
 * episode, the show's tvshow.nfo one folder above the season folder is merged with the episode
 * nfo. A folder without any nfo makes Import throw LocalXmlSourceException.
 */
using System;
using System.IO;
using Database;
using GetMetaDataLib;
using Xunit;

namespace BackEnd.Tests.Meta
{
    [Collection("Global")]
    public class LocalXmlTests
    {
        /// <summary>
        /// Opens the shared test database before each test and drops the handle; Import stores
        /// actors through it.
        /// </summary>
        public LocalXmlTests() { MetaEnv.Db(); }

        [Fact]
        public void Import_Movie()
        {
            var video = Path.Combine(MetaEnv.NewFolder(), "Harbor.ts");
            // Path.ChangeExtension turns Harbor.ts into Harbor.nfo. The URL line after the closing
            // movie tag means the file is not pure XML, yet Import is expected to read it.
            File.WriteAllText(Path.ChangeExtension(video, "nfo"),
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<movie><title>Harbor Lights</title>" +
                "<ratings><rating name=\"themoviedb\"><value>7.36</value><votes>40</votes></rating></ratings>" +
                "<plot>A keeper.</plot><runtime>95</runtime><thumb aspect=\"poster\">/covers/harbor.jpg</thumb>" +
                "<certification>DE:FSK-12 / US:PG-13</certification><premiered>2001-09-07</premiered>" +
                "<trailer>plugin://plugin.video.youtube/?action=play_video&amp;videoid=abc123</trailer>" +
                "<genre>Drama</genre><genre>Mystery</genre><director>Dario Fenk</director>" +
                "<actor><name>Ines Local</name><role>Mira</role><thumb>/people/ines.jpg</thumb></actor></movie>\n" +
                "https://www.themoviedb.org/movie/9100");

            var m = new LocalXml().Import(video);

            Assert.Equal("LocalXml", m.metaSrc);
            // metaSrc_id holds only the nfo's file name, not its folder.
            Assert.Equal("Harbor.nfo", m.metaSrc_id);
            Assert.Equal("Harbor Lights", m.name);
            Assert.Equal("", m.nameSub);
            Assert.Equal(DboMeta.Type.SingleMovie, m.type);
            // A rating of 7.36 becomes 73, not 74, so the part beyond the first decimal is dropped
            // rather than rounded.
            Assert.Equal(73, m.averageVote);
            // From "DE:FSK-12 / US:PG-13" the German value 12 is taken.
            Assert.Equal(12, m.fsk);
            Assert.Equal(95, m.durationPreset);
            Assert.Equal(new DateTime(2001, 9, 7), m.published);
            Assert.Equal("/covers/harbor.jpg", m.coverPath);
            // The trailer plugin URL is reduced to its videoid and rebuilt as a YouTube embed URL.
            // Here the value has no surrounding bars, unlike genres.
            Assert.Equal("https://www.youtube.com/embed/abc123", m.videos);
            Assert.Equal("|Drama|Mystery|", m.genres);
            Assert.Equal("|Dario Fenk|", m.directors);
            Assert.Matches(@"^\|\[[1-9]\d*\]Ines Local \(Mira\)\|$", m.actors); // the actor was stored

            // the nfo is closed again, so it can be edited and imported anew
            File.WriteAllText(Path.ChangeExtension(video, "nfo"), "<movie><title>Harbor Nights</title></movie>");
            Assert.Equal("Harbor Nights", new LocalXml().Import(video).name);
        }

        [Fact]
        public void Import_EpisodeMergesTheShowNfoOfTheParentFolder()
        {
            // The show folder holds tvshow.nfo, and its "Season 2" subfolder holds the video and
            // the episode nfo.
            var show = MetaEnv.NewFolder("Northern Tides");
            var season = Path.Combine(show, "Season 2");
            Directory.CreateDirectory(season);
            File.WriteAllText(Path.Combine(show, "tvshow.nfo"),
                "<tvshow><title>Northern Tides</title><genre>Drama</genre><genre>Island</genre>" +
                "<certification>DE:FSK-16 / US:TV-14</certification><premiered>2015-01-10</premiered>" +
                "<thumb season=\"1\">s1.jpg</thumb><thumb season=\"2\">s2.jpg</thumb></tvshow>");
            var video = Path.Combine(season, "S02E03.ts");
            File.WriteAllText(Path.Combine(season, "S02E03.nfo"),
                "<episodedetails><title>Spring Tide</title><showtitle>Northern Tides</showtitle>" +
                "<season>2</season><episode>3</episode><genre>Drama</genre><premiered>2016-02-21</premiered>" +
                "</episodedetails>");

            var m = new LocalXml().Import(video);

            // The name comes from the show and nameSub from the episode's title.
            Assert.Equal("Northern Tides", m.name);
            Assert.Equal("Spring Tide", m.nameSub);
            Assert.Equal(DboMeta.Type.EpisodeSeries, m.type);
            Assert.Equal(2, m.seriesSeasonNo);
            Assert.Equal(3, m.seriesEpisodeNo);
            // Island appears only in tvshow.nfo, so its presence shows the show's genres were
            // used.
            Assert.Equal("|Drama|Island|", m.genres);
            Assert.Equal(16, m.fsk);
            Assert.Equal("s2.jpg", m.coverPath); // the thumb of the episode's season
            // The episode's premiered date wins over the show's date in 2015.
            Assert.Equal(new DateTime(2016, 2, 21), m.published);
        }

        [Fact]
        public void Import_FolderWithoutNfoThrows()
        {
            // The fresh folder has no nfo at all and no parent show nfo.
            var video = Path.Combine(MetaEnv.NewFolder(), "Plain.ts");
            Assert.Throws<LocalXmlSourceException>(() => new LocalXml().Import(video));
        }
    }
}
