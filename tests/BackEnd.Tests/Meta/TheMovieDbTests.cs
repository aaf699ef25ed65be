/*
 * These tests exercise the TheMovieDb source against the TmdbStub server. They search ids, map
 * movie and episode details to DboMeta, update chosen fields, and store persons. The expected ids
 * and texts are the server's canned answers. Persons met while mapping are saved as DboPerson
 * rows, and the actors, directors and writers strings embed their person_id values.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Database;
using GetMetaDataLib;
using Xunit;

namespace BackEnd.Tests.Meta
{
    [Collection("Global")]
    public class TheMovieDbTests : IClassFixture<TmdbStub>
    {
        readonly TmdbStub stub;

        public TheMovieDbTests(TmdbStub stub)
        {
            this.stub = stub;
            // The database handle is dropped; it is opened so persons can be stored.
            MetaEnv.Db();
        }

        [Fact]
        public void GetIds_PutsTheExactTitleFirstAndFiltersByYear()
        {
            var tmdb = GetMetaData.theMovieDb;
            // The exact title comes first. Passing a year as well leaves only 9102.
            Assert.Equal(new[] { "9100", "9101", "9102" }, tmdb.GetIds(TheMovieDb.SearchType.movie, "The Quiet Harbor"));
            Assert.Equal(new[] { "9102" }, tmdb.GetIds(TheMovieDb.SearchType.movie, "The Quiet Harbor", "2019"));
            Assert.Equal(new[] { "7200" }, tmdb.GetIds(TheMovieDb.SearchType.tv, "Northern Tides", "2015"));
        }

        [Fact]
        public void Search_UrlEncodesTitlesAndNamesWithUmlauts()
        {
            // A match on both requests shows that the umlauts reached the server intact.
            Assert.Equal(new[] { "9110" }, GetMetaData.theMovieDb.GetIds(TheMovieDb.SearchType.movie, "Zwölf Brücken", "2010"));
            Assert.Equal("506", GetMetaData.theMovieDb.GetPersonByName("Jörg Übel").source_id);
        }

        [Fact]
        public void GetIds_UnknownTitleGivesNoIds()
        {
            Assert.Empty(GetMetaData.theMovieDb.GetIds(TheMovieDb.SearchType.movie, "No Such Film Anywhere"));
        }

        [Fact]
        public void GetDboMeta_Movie_MapsDetailsCreditsAndRating()
        {
            var m = GetMetaData.theMovieDb.GetDboMeta("9100");

            Assert.Equal("The Quiet Harbor", m.name);
            Assert.Equal("9100", m.metaSrc_id);
            Assert.Equal("TheMovieDb", m.metaSrc);
            Assert.Equal("|Drama|Mystery|", m.genres);
            Assert.Equal(stub.BaseUrl + "/t/p/original/harbor.png", m.coverPath);
            Assert.Equal(new DateTime(2001, 9, 7), m.published);
            Assert.Equal(112, m.durationPreset);
            Assert.Equal(72, m.averageVote); // 7.25 -> 72.5, rounded to even
            Assert.Equal(12, m.fsk); // the DE certification wins over the US one
            Assert.Equal("|https://www.youtube.com/embed/qh1trailer|", m.videos);
            // Loading by source and source id shows that mapping the movie stored both actors; a
            // stored person has an id above 0.
            var ada = new DboPerson("TheMovieDb", "501");
            var bruno = new DboPerson("TheMovieDb", "502");
            Assert.True(ada.person_id > 0 && bruno.person_id > 0);
            // Each entry takes the form "[person_id]Name (Role)", and every entry is closed by a
            // bar.
            Assert.Equal("|[" + ada.person_id + "]Ada Lindqvist (Mira)|[" + bruno.person_id + "]Bruno Castell (Tom)|", m.actors);
            Assert.Matches(@"^\|\[\d+\]Dario Fenk\|$", m.directors);
            Assert.Matches(@"^\|\[\d+\]Clara Weyland\|$", m.writers);
        }

        [Fact]
        public void GetDboMeta_Episode_JoinsEpisodeAndSeries()
        {
            // Series id, season and episode are all passed as strings.
            var m = GetMetaData.theMovieDb.GetDboMeta("7200", "2", "3");

            Assert.Equal("Northern Tides", m.name);
            Assert.Equal("Spring Tide", m.nameSub);
            Assert.Equal("7200", m.metaSrc_id);
            // The episode lookup marks the Meta as series, not EpisodeSeries.
            Assert.Equal(DboMeta.Type.series, m.type);
            Assert.Equal(2, m.seriesSeasonNo);
            Assert.Equal(3, m.seriesEpisodeNo);
            Assert.Equal(84, m.averageVote);
            Assert.Equal(new DateTime(2016, 2, 21), m.published);
            Assert.Equal(stub.BaseUrl + "/t/p/original/tides_s2.png", m.coverPath); // the season's poster
            Assert.Equal(12, m.fsk); // US TV-14
            // Each URL is wrapped in its own bars, which leaves "||" between the episode's video
            // and the series' video.
            Assert.Equal("|https://www.youtube.com/embed/springtide||https://www.youtube.com/embed/tidesintro|", m.videos);
            Assert.Matches(@"^\|\[\d+\]Ada Lindqvist \(Harbour Master\)\|\[\d+\]Elin Marsh \(Pilot\)\|$", m.actors);
        }

        [Fact]
        public void GetDboMeta_EpisodeOfASeasonWithoutPosterTakesTheSeriesPoster()
        {
            Assert.Equal(stub.BaseUrl + "/t/p/original/tides.png", GetMetaData.theMovieDb.GetDboMeta("7200", "3", "1").coverPath);
        }

        [Fact]
        public void GetDboMeta_UnknownIdGivesNull()
        {
            // An unknown movie id and an unknown episode of a known series both yield null.
            Assert.Null(GetMetaData.theMovieDb.GetDboMeta("1"));
            Assert.Null(GetMetaData.theMovieDb.GetDboMeta("7200", "9", "9"));
        }

        [Fact]
        public void UpdateDboMeta_CopiesOnlyTheChosenFields()
        {
            var movie = new DboMeta { metaSrc = "TheMovieDb", metaSrc_id = "9101", type = DboMeta.Type.movie, name = "Kept", description = "old" };
            // Only the listed fields are overwritten; name keeps its local value.
            GetMetaData.theMovieDb.UpdateDboMeta(movie, new List<string> { "description", "genres" });
            Assert.Equal("Kept", movie.name);
            Assert.Equal("The keeper comes back to the harbor.", movie.description);
            Assert.Equal("|Drama|", movie.genres);

            // Season and episode numbers on the Meta select the episode whose data is copied.
            var series = new DboMeta { metaSrc = "TheMovieDb", metaSrc_id = "7200", type = DboMeta.Type.series, seriesSeasonNo = 1, seriesEpisodeNo = 1, name = "x", description = "old" };
            GetMetaData.theMovieDb.UpdateDboMeta(series, new List<string> { "name", "nameSub" });
            Assert.Equal("Northern Tides", series.name);
            Assert.Equal("Low Water", series.nameSub);
            Assert.Equal("old", series.description);
        }

        [Fact]
        public void GetPersonByName_StoresTheFirstHitOnce()
        {
            var first = GetMetaData.theMovieDb.GetPersonByName("Elin Marsh");
            var stored = new DboPerson(first.person_id);
            Assert.Equal("505", stored.source_id);
            Assert.Equal("Elin Marsh", stored.name);
            Assert.EndsWith("/p505.png", stored.imagePath);
            // A second lookup of the same name returns the stored person instead of adding
            // another.
            Assert.Equal(first.person_id, GetMetaData.theMovieDb.GetPersonByName("Elin Marsh").person_id);
            // A name with no hit yields a person with id 0, not null.
            Assert.Equal(0, GetMetaData.theMovieDb.GetPersonByName("Nobody Known").person_id);
        }
    }
}
