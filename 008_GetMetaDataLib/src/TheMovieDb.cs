/*
 * Fetches movie and TV episode metadata from the TheMovieDb web API, turns the JSON into DboMeta
 * records, and stores any newly seen cast and crew as DboPerson rows. Every HTTP call goes through
 * DoRequest, which paces requests within a rolling window and retries once after a 429 reply.
 * While DoRequest is waiting, it runs a background worker that fetches missing cover images.
 * Search results and raw detail responses are kept in static in-memory lists that are dropped
 * after a day, so repeated lookups of the same title or id skip the network. UpdateDboMeta
 * re-fetches an existing record and copies only the requested fields onto it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Threading;
using DetectRecordings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Database;
using Utils;
using Image = System.Drawing.Image;
using System.IO.Compression;

namespace GetMetaDataLib
{
    /// <summary>
    /// Each instance carries its own request-pacing state, so calls that should share one request
    /// budget must go through the same object. The caches below are static and shared by all
    /// instances.
    /// </summary>
    public class TheMovieDb
    {
        // SEARCH SETTING
        int requestCounter = 1;
        /// <summary>
        /// Ceiling for the counter in one window. DoRequest holds a call once requestCounter passes
        /// this value before requestMaxTimespan has elapsed.
        /// </summary>
        int requestMax = 40;
        /// <summary>
        /// Length of one pacing window, 10000 ms. The 429 retry also sleeps for this long.
        /// </summary>
        TimeSpan requestMaxTimespan = new TimeSpan(0, 0, 0, 0, 10000);
        /// <summary>
        /// Start of the current pacing window. DoRequest moves it to the current time whenever it
        /// resets the counter.
        /// </summary>
        DateTime requestDateTimeFirst = DateTime.Now;

        /// <summary>
        /// One cached search: the query key (type, title, year) and the ordered id list that GetIds
        /// produced for it.
        /// </summary>
        private class GetIdsOptimizerObj
        {
            public SearchType type;
            public string title;
            public string year;
            public List<string> moviesIdList;
        }

        /// <summary>
        /// Process-wide cache of search results, shared by every TheMovieDb instance. Entries are
        /// found by a linear scan, and the whole list is discarded once it is more than a day old.
        /// </summary>
        static class GetIdsOptimizerList
        {
            static List<GetIdsOptimizerObj> getIdsOptimizerList = new List<GetIdsOptimizerObj>();
            static DateTime lastUpdate = DateTime.Now; 

            /// <summary>
            /// Returns the cached id list for an exact, case-sensitive match on type, title and
            /// year, or null on a miss. Before searching, it drops the whole cache if the last
            /// reset was over a day ago, so no entry outlives that reset.
            /// </summary>
            public static List<string> GetIds(SearchType type, string title, string year)
            {
                if (lastUpdate.AddDays(1) < DateTime.Now)
                {
                    getIdsOptimizerList = new List<GetIdsOptimizerObj>();
                    lastUpdate = DateTime.Now;
                }

                foreach (GetIdsOptimizerObj item in getIdsOptimizerList)
                {
                    if (item.type == type)
                    {
                        if (item.title == title)
                        {
                            if (item.year == year)
                            {
                                return item.moviesIdList;
                            }
                        }
                    }
                }
                // Null signals a miss. GetIds also treats an empty cached list as a miss and
                // queries the API again.
                return null;
            }
            /// <summary>
            /// Adds an entry without checking for an existing key or for expiry. GetIds returns the
            /// first match in the list, so an earlier entry for the same key shadows any later one.
            /// </summary>
            public static void Append(SearchType type, string title, string year, List<string> moviesIdList)
            {
                GetIdsOptimizerObj obj = new GetIdsOptimizerObj();
                obj.type = type;
                obj.title = title;
                obj.year = year;
                obj.moviesIdList = moviesIdList;
                getIdsOptimizerList.Add(obj);
            }
        }

        /// <summary>
        /// Image base URL, read from the preferences on each access. Poster paths from the API are
        /// appended directly to it.
        /// </summary>
        public static string API_IMGPATH => global::Utils.Preferences.Settings.TmdbImagePath;

        /// <summary>
        /// Key, API base path and language are read from settings every time a URL is built, so a
        /// changed setting applies to the next request without recreating this object.
        /// </summary>
        private static string API_KEY => global::Utils.Preferences.Settings.TmdbApiKey;
        private static string API_PATH => global::Utils.Preferences.Settings.TmdbApiPath;
        public string API_LANG() { return global::Utils.Preferences.Settings.LanguageTmdb; }


        /// <summary>
        /// Builds the public web page address for a movie id. No request is made.
        /// </summary>
        public static string GetWebLinkMovie(string id) 
            => "https://www.themoviedb.org/movie/" + id;
        /// <summary>
        /// Builds the public web page address of one episode by concatenating the series, season
        /// and episode ids as given.
        /// </summary>
        public static string GetWebLinkSeries(string series_id, string season_id, string episode_id) 
            => "https://www.themoviedb.org/tv/" + series_id + "/season/" + season_id + "/episode/" + episode_id;

        /// <summary>
        /// Convenience overloads. A timeout of -1 keeps the HttpWebRequest default, and false
        /// allows one retry after a 429 reply.
        /// </summary>
        private WebResponse DoRequest(string requestUrl)
        {
            return DoRequest(requestUrl, -1);
        }
        private WebResponse DoRequest(string requestUrl, int timeoutMilli) 
        { 
            return DoRequest(requestUrl, timeoutMilli, false); 
        }
        /// <summary>
        /// Sends a GET request while keeping to the pacing limit and returns the response, which
        /// the caller must dispose. Any failure is rethrown as a plain Exception whose message
        /// carries the original exception text. The one exception is a first 429 reply, which is
        /// retried once after sleeping a full window.
        /// </summary>
        private WebResponse DoRequest(string requestUrl, int timeoutMilli, bool isRetryOnTooManyRequestEx)
        {
            string ex = "";
            try
            {
                Log.Write(Log.Level.DEBUG, "TheMovieDb.DoRequest() - url: " + requestUrl);
                // The counter is incremented before the limit check, so it already includes this
                // request. Starting from 1, the call that raises it to 41 is the first one held
                // while less than 10 seconds have passed since requestDateTimeFirst.
                requestCounter++;

                double timeDiffInMilliSec = (DateTime.Now - requestDateTimeFirst).TotalMilliseconds;
                bool firstSleepDone = false;
                
                //restriction: 40 queries in 10 sec
                while (requestCounter > requestMax && timeDiffInMilliSec < requestMaxTimespan.TotalMilliseconds)
                {
                    // On the first pass through the wait loop, the image worker is started, so the
                    // time spent waiting for the window to expire is used for cover downloads.
                    if (!firstSleepDone)
                    {
                        firstSleepDone = true;
                        enableImgDwn = true;
                        enableImgDwn = true;
                        LoadImages();
                    }
                    // Polls every 50 ms until 10 seconds have elapsed since requestDateTimeFirst.
                    int theSleepTimeMilli = 50;
                    Thread.Sleep(theSleepTimeMilli);
                    timeDiffInMilliSec = (DateTime.Now - requestDateTimeFirst).TotalMilliseconds;
                }
                // Clearing the flag tells the image worker to stop after its current item, so
                // downloads run only while requests are being held back.
                enableImgDwn = false;

                // Starts a new window when the budget was used up (the wait above has then run out
                // the clock) or when the old window has expired. The counter restarts at 1 and the
                // window start moves to now, so this request is not counted in the new window.
                if (requestCounter > requestMax || timeDiffInMilliSec > requestMaxTimespan.TotalMilliseconds)
                {
                    requestCounter = 1;
                    requestDateTimeFirst = DateTime.Now;
                }
                var request = WebRequest.Create(requestUrl) as HttpWebRequest;
                // Only positive values are applied. GetPersonByName passes 2000 ms; the other
                // callers keep the default.
                if (timeoutMilli > 0) request.Timeout = timeoutMilli;

                Log.Write(Log.Level.DEBUG, "TheMovieDb.DoRequest() - cnt:{0} | timeDiffInMilliSec:{1}", requestCounter, timeDiffInMilliSec);

                // GetResponse throws a WebException for HTTP error statuses as well as for network
                // failures, and the catch below handles both.
                HttpWebResponse retVal = request.GetResponse() as HttpWebResponse;
                return retVal;
            }
            catch (Exception e)
            {
                // Keeps the full text so that the rethrown exception carries the cause.
                ex = e.ToString();

                if (!isRetryOnTooManyRequestEx)
                {
                    // The 429 status is recognised from the text of the exception message. The
                    // retry passes true, so a second 429 is not retried; any failure of the retry
                    // is thrown from the nested call.
                    if (e.Message.Contains("(429)")) // code 429: To many requests
                    {
                        Log.Write(Log.Level.DEBUG, "TheMovieDb.DoRequest() - Server Err 429: Retry in 10sec");
                        // Sleeps one full pacing window (10000 ms) before the single retry.
                        Thread.Sleep(Convert.ToInt32(Math.Floor(requestMaxTimespan.TotalMilliseconds)));
                        return DoRequest(requestUrl, timeoutMilli, true);
                    }
                }
            }

            // Reached for every failure that is not retried.
            throw new Exception("DoRequestEx: " + ex);
        }

        //#############################################################
        //#############################################################
        //DOWNLOAD IMAGES
        readonly BackgroundWorker workerImgDwn = new BackgroundWorker();
        /// <summary>
        /// Set and cleared only by DoRequest. The worker thread reads it after each item to decide
        /// whether to continue.
        /// </summary>
        bool enableImgDwn = false;

        /// <summary>
        /// Runs on the BackgroundWorker thread. For each meta record whose image is not yet
        /// checked, it looks for a local backup under the image folder's manImgBck subfolder. If
        /// none exists, it reuses the image of an already-processed record with the same cover URL,
        /// and only otherwise downloads it.
        /// </summary>
        void workerImgDwn_DoWork(object sender, DoWorkEventArgs e)
        {
            SQLiteDatabase db = SQLiteDatabase.SqlInstance();

            // Two lists are loaded up front: records still needing an image, and those that
            // already have one. The second list serves as a lookup of cover URLs already fetched.
            List<MetaImageLoadObj> objListUnChecked = ImageDownloader.GetLoadObjListByDboMetaWithoutImage(db);
            List<MetaImageLoadObj> objListCheckedCoverPath = ImageDownloader.GetLoadObjListByDboMetaWithImage(db, "");

            foreach (MetaImageLoadObj objUnChecked in objListUnChecked)
            {//iterate list where imagePath is not checked
                // Backup file names follow "<meta_id>_coverOri.jpg"; for example, meta 57 looks
                // for manImgBck/57_coverOri.jpg.
                string path = Path.Combine(Preferences.Settings.ImageFolder, "manImgBck");

                //find a local original image                
                string coverPath = Path.Combine(path, objUnChecked.meta_id + "_coverOri.jpg");
                MetaImageLoadObj objCheckOriPath = new MetaImageLoadObj();
                objCheckOriPath.coverPath = coverPath;
                objCheckOriPath.meta_id = objUnChecked.meta_id;
                // A true result means a local backup for this meta id was found, so neither a copy
                // nor a download happens.
                if (!ImageLocalLoader.LocalImageForMeta(objCheckOriPath))
                {//if it doesnt exist

                    //iterate list where coverPath is checked
                    bool originalImageFound = false;
                    // Comparing cover URLs lets several records that share one poster reuse a
                    // single download.
                    foreach (MetaImageLoadObj objCheckedCoverPath in objListCheckedCoverPath)
                    {
                        if (objCheckedCoverPath.coverPath == objUnChecked.coverPath)
                        {//if same url found
                            ImageLocalLoader.CopyImageForMeta(objCheckedCoverPath, objCheckOriPath.meta_id);
                            originalImageFound = true;
                            break;
                        }
                    }

                    //download and save original image to manual folder
                    if (!originalImageFound)
                        ImageDownloader.DownloadImageForMeta(objUnChecked);
                }

                // Added after processing, so later records with the same cover URL in this run
                // find it and copy instead of downloading.
                objListCheckedCoverPath.Add(objUnChecked);

                // Checked after each item, so the item in progress is always finished before the
                // worker stops when DoRequest resumes.
                if (!enableImgDwn)
                    break;
            }
        }

        /// <summary>
        /// Does nothing while a run is still in progress. The handler is detached before being
        /// attached, so repeated calls leave exactly one subscription and one DoWork call per run.
        /// </summary>
        void LoadImages()
        {
            if (workerImgDwn.IsBusy)
                return;
            workerImgDwn.DoWork -= workerImgDwn_DoWork;
            workerImgDwn.DoWork += workerImgDwn_DoWork;
            workerImgDwn.RunWorkerAsync();
        }

        /// <summary>
        /// Re-fetches the record from TheMovieDb and copies onto dboMeta only the field names
        /// listed in fields; for example, {"genres","fsk"} updates just those two. Records from
        /// another source, or a failed fetch that yields null, leave dboMeta untouched.
        /// </summary>
        public void UpdateDboMeta(DboMeta dboMeta, List<string> fields) 
        {
            DboMeta newMeta = null;
            // Series records need season and episode numbers, so they use the three-argument
            // lookup. All other types go through the movie lookup by id.
            if (dboMeta.metaSrc == GetMetaData.META_SRC.TheMovieDb.ToString() && dboMeta.type == DboMeta.Type.series)
            {
                newMeta = GetMetaData.theMovieDb.GetDboMeta(dboMeta.metaSrc_id, 
                    dboMeta.seriesSeasonNo.ToString(),
                    dboMeta.seriesEpisodeNo.ToString());
            }

            if (dboMeta.metaSrc == GetMetaData.META_SRC.TheMovieDb.ToString() &&
                dboMeta.type != DboMeta.Type.series)
            {
                newMeta = GetMetaData.theMovieDb.GetDboMeta(dboMeta.metaSrc_id);
            }

            if (newMeta != null)
            {
                if (fields.Contains("actors")) dboMeta.actors = newMeta.actors;
                if (fields.Contains("averageVote")) dboMeta.averageVote = newMeta.averageVote;
                if (fields.Contains("coverPath")) dboMeta.coverPath = newMeta.coverPath;
                if (fields.Contains("description")) dboMeta.description = newMeta.description;
                if (fields.Contains("directors")) dboMeta.directors = newMeta.directors;
                if (fields.Contains("fsk")) dboMeta.fsk = newMeta.fsk;
                if (fields.Contains("genres")) dboMeta.genres = newMeta.genres;
                // The update time is copied whenever a fetch succeeded, regardless of fields.
                dboMeta.metaUpdateTime = newMeta.metaUpdateTime;
                // For episodes, the fetched name goes into nameSub, and either "name" or "nameSub"
                // in fields triggers this. The main name is left alone.
                if (dboMeta.type == DboMeta.Type.episode)
                {
                    if (fields.Contains("nameSub") || fields.Contains("name"))
                        dboMeta.nameSub = newMeta.name;
                }
                else
                {
                    if (fields.Contains("name")) dboMeta.name = newMeta.name;
                    if (fields.Contains("nameSub")) dboMeta.nameSub = newMeta.nameSub;
                }
                if (fields.Contains("published")) dboMeta.published = newMeta.published;
                if (fields.Contains("videos")) dboMeta.videos = newMeta.videos;
                if (fields.Contains("writers")) dboMeta.writers = newMeta.writers;
            }
        }

        /// <summary>
        /// Its ToString value ("tv" or "movie") is used as the search path segment in GetIds.
        /// </summary>
        public enum SearchType
        {
            tv, movie
        }
        /// <summary>
        /// Relase the most matching id at first item
        /// </summary>
        /// <param name="type">Choose: tv or movie</param>
        /// <param name="title"></param>
        /// <param name="year"></param>
        /// <returns>A list with all relased possibly ids</returns>
        public List<string> GetIds(SearchType type, string title, string year = "")
        {
            string area = "search";
            string includeAdult = "";

            // Only a non-empty cached list is returned. An empty result is looked up again on the
            // next call.
            List<string> cachedList = GetIdsOptimizerList.GetIds(type, title, year);
            if (cachedList != null && cachedList.Count > 0)
                return cachedList;

            // Movies and TV shows filter by year through different query parameters. With an empty
            // or whitespace year, no year filter is sent.
            string yearApiString = type == SearchType.movie ? "primary_release_year" : "first_air_date_year";
            string searchYear = year.Trim() != "" ? '&' + yearApiString + '=' + year : "";
            string searchParam = '?' + 
                "api_key=" + API_KEY + '&'+
                "query=" + WebUtility.UrlEncode(title) + '&'+
                "language=" + API_LANG() + '&'+
                "include_adult=true" + searchYear + includeAdult;            
            // The URL takes the form API_PATH/search/movie?api_key=...&query=...; the title is
            // URL-encoded, and the other values are inserted as stored in the settings.
            string requestUrl = API_PATH + '/' + area + '/' + type + searchParam;
            string respone_result;
            // Request failures are not caught here, so the exception from DoRequest reaches the
            // caller and nothing is cached.
            using (WebResponse mRes = DoRequest(requestUrl))
            using (StreamReader mReader = new StreamReader(mRes.GetResponseStream()))
                respone_result = mReader.ReadToEnd();


            List<string> moviesIdList = new List<string>();
            try
            {
                bool mostMatchingId = false;
                JObject jsonObj = JObject.Parse(respone_result);
                foreach (JObject resultObj in (JArray)jsonObj["results"])
                {
                    JToken jToken = resultObj["id"];
                    string movieId = jToken.ToString();
                    // Only the first result whose title (movies) or name (TV) equals the query
                    // exactly is moved to the front; the rest keep API order. For the query "Heat"
                    // and results [A "Heat 2", B "Heat", C "Heat"], the list becomes [B, A, C].
                    if (mostMatchingId == false && ((string)resultObj["title"] == title || (string)resultObj["name"] == title))
                    {
                        mostMatchingId = true;
                        moviesIdList.Insert(0, movieId);
                    }
                    else
                        moviesIdList.Add(movieId);
                }
            }            
            catch (Exception e) 
            {
                // A malformed response is logged, and whatever ids were collected before the error
                // are returned.
                Log.Write(Log.Level.WARNING, "TheMovieDb.GetMoviesIdList() - Broken");
                Log.Write(Log.Level.WARNING, e.ToString());
            }

            // The list is cached even when it is empty or partial.
            GetIdsOptimizerList.Append(type, title, year, moviesIdList);
            return moviesIdList;
        }

        /// <summary>
        /// Raw movie detail JSON, kept under its movie id.
        /// </summary>
        private class GetResponseOptimizerObj
        {
            public string movieId;
            public string responseContent;
        }

        /// <summary>
        /// Process-wide cache of raw movie detail responses, keyed by movie id. It is discarded
        /// when more than a day old or on ClearResponseOptimizerList.
        /// </summary>
        static class GetResponseOptimizerList
        {
            /// <summary>
            /// Replaces the list and restarts the one-day expiry clock.
            /// </summary>
            public static void ResetOptimizerList()
            {                
                getDboMetaOptimizerList = new List<GetResponseOptimizerObj>();
                lastUpdate = DateTime.Now;
            }

            static List<GetResponseOptimizerObj> getDboMetaOptimizerList = new List<GetResponseOptimizerObj>();
            static DateTime lastUpdate = DateTime.Now;

            /// <summary>
            /// Returns the cached JSON, or the empty string on a miss. Expiry is checked only here,
            /// not in Append.
            /// </summary>
            public static string GetResponse(string movieId)
            {
                if (lastUpdate.AddDays(1) < DateTime.Now)
                {
                    ResetOptimizerList();
                }

                foreach(GetResponseOptimizerObj item in getDboMetaOptimizerList)
                {
                    if (item.movieId == movieId)                    
                        return item.responseContent;                                            
                }
                return "";
            }

            /// <summary>
            /// The first response stored for an id is kept; later calls with the same id are
            /// ignored until the cache is reset.
            /// </summary>
            public static void Append(string movieId, string responseContent)
            {
                foreach (GetResponseOptimizerObj item in getDboMetaOptimizerList)
                {
                    if (item.movieId == movieId)
                        return;
                }

                GetResponseOptimizerObj obj = new GetResponseOptimizerObj();
                obj.movieId = movieId;
                obj.responseContent = responseContent;
                getDboMetaOptimizerList.Add(obj);
            }
        }

        private class GetResponseSeriesOptimizerObj
        {
            public string seriesId;
            public string responseSeriesContent;
        }

        /// <summary>
        /// Same caching scheme as the movie cache, but keyed by series id and holding only the
        /// series-level response. Episode responses are never cached.
        /// </summary>
        static class GetResponseSeriesOptimizerList
        {
            public static void ResetOptimizerList()
            {
                getDboMetaSeriesOptimizerList = new List<GetResponseSeriesOptimizerObj>();
                lastUpdate = DateTime.Now;
            }

            static List<GetResponseSeriesOptimizerObj> getDboMetaSeriesOptimizerList = new List<GetResponseSeriesOptimizerObj>();
            static DateTime lastUpdate = DateTime.Now;

            public static string GetResponseSeries(string seriesId)
            {
                if (lastUpdate.AddDays(1) < DateTime.Now)
                {
                    ResetOptimizerList();
                }

                foreach (GetResponseSeriesOptimizerObj item in getDboMetaSeriesOptimizerList)
                {
                    if (item.seriesId == seriesId)
                        return item.responseSeriesContent;
                }
                return "";
            }

            public static void Append(string seriesId, string responseSeriesContent)
            {
                foreach (GetResponseSeriesOptimizerObj item in getDboMetaSeriesOptimizerList)
                {
                    if (item.seriesId == seriesId)
                        return;
                }

                GetResponseSeriesOptimizerObj obj = new GetResponseSeriesOptimizerObj();
                obj.seriesId = seriesId;
                obj.responseSeriesContent = responseSeriesContent;
                getDboMetaSeriesOptimizerList.Add(obj);
            }
        }

        /// <summary>
        /// Fetches one movie's details, with credits, release dates and videos, in a single request
        /// and builds a DboMeta from them, reusing a cached response when present. Returns null on
        /// any request or parse failure, after logging it.
        /// </summary>
        public DboMeta GetDboMeta(string movieId)
        {
            try
            {
                string includeAdult = "&include_adult=true";
                string searchParam = '?' + "api_key=" + API_KEY + '&' + "language=" + API_LANG() + includeAdult + "&append_to_response=mpaa,credits,crew,release_dates,videos";
                string requestMovieUrl = API_PATH + '/' + "movie" + '/' + movieId + searchParam;

                // The raw response is looked up in the cache before any request is sent.
                string respone_movieJson = GetResponseOptimizerList.GetResponse(movieId);
                if (respone_movieJson == "")
                {
                    using (WebResponse mRes = DoRequest(requestMovieUrl))
                    using (StreamReader mReader = new StreamReader(mRes.GetResponseStream()))
                        respone_movieJson = mReader.ReadToEnd();
                }
                // Fields not found in the JSON keep their DboMeta defaults.
                DboMeta movie = new DboMeta();
                try
                {
                    JObject jsonObj = JObject.Parse(respone_movieJson);

                    //averageVote
                    try
                    {
                        // vote_average is scaled by ten and rounded to an integer, so 7.26 becomes
                        // 73. A missing or non-numeric value leaves averageVote unset without
                        // failing the whole parse.
                        float temp = (float)((float)jsonObj["vote_average"]);
                        movie.averageVote = int.Parse(Math.Round(temp * 10d).ToString());
                    }
                    catch (Exception) { }

                    //metaSrc_Id
                    movie.metaSrc_id = (string)jsonObj["id"];

                    //name
                    movie.name = (string)jsonObj["title"];

                    // description
                    movie.description = (string)jsonObj["overview"];
                    // A missing overview is stored as the empty string.
                    if (movie.description == null)
                        movie.description = "";

                    // genres
                    // "id":28,"name":"Action"
                    foreach (JObject node in (JArray)jsonObj["genres"])
                    {
                        // Each genre name is appended after a bar and a closing bar follows the
                        // loop, so Action and Drama add "|Action|Drama|".
                        movie.genres += "|" + (string)node["name"];
                    }
                    movie.genres += "|";

                    // coverPath
                    movie.coverPath = API_IMGPATH + (string)jsonObj["poster_path"];

                    // publishingDate
                    //SQLiteDateTimes
                    DateTime tmpTime;
                    // Release date and runtime are set only when they parse; otherwise the
                    // existing values stay.
                    if (DateTime.TryParse((string)jsonObj["release_date"], out tmpTime))
                        movie.published = tmpTime;

                    // runtime
                    int numb;
                    if (int.TryParse((string)jsonObj["runtime"], out numb))
                        movie.durationPreset = numb;

                    // metaSrc
                    movie.metaSrc = GetMetaData.META_SRC.TheMovieDb.ToString();

                    //##############################################
                    //ACTORS
                    StringBuilder actorSb_push = new StringBuilder();
                    // All cast ids are gathered first, so existing people are loaded with one
                    // GetDboPersonList call instead of one lookup per actor.
                    List<string> actors_source_ids = new List<string>();
                    foreach (JObject node in (JArray)jsonObj["credits"]["cast"])
                    {
                        actors_source_ids.Add((string)node["id"]);
                    }
                    List<DboPerson> newPeople = DboPerson.GetDboPersonList("TheMovieDb", actors_source_ids);
                    foreach (JObject node in (JArray)jsonObj["credits"]["cast"])
                    {
                        DboPerson apearedPerson = new DboPerson();
                        // Picks the stored person with the same source id. If several match, the
                        // last one wins.
                        foreach (DboPerson personCheck in newPeople)
                        {
                            if (personCheck.source_id == (string)node["id"])
                                apearedPerson = personCheck;
                        }

                        // A person_id of zero or less is treated as not stored yet, so a new row
                        // is saved with name, source and image. An existing person only gets the
                        // image link refreshed and is saved again.
                        if (apearedPerson.person_id <= 0)
                        {   //Insert
                            if ((string)node["profile_path"] != null && (string)node["profile_path"] != "")
                                apearedPerson.imagePath = "http://image.tmdb.org/t/p/w185" + (string)node["profile_path"];
                            apearedPerson.name = (string)node["name"];
                            apearedPerson.source = "TheMovieDb";
                            apearedPerson.source_id = (string)node["id"];
                            apearedPerson.Save();
                        }
                        else
                        {   //Update Image
                            if ((string)node["profile_path"] != null && (string)node["profile_path"] != "")
                                apearedPerson.imagePath = "http://image.tmdb.org/t/p/w185" + (string)node["profile_path"];
                            apearedPerson.Save();
                        }

                        // Each entry has the form "|[person_id]Name (Character)", and a closing
                        // bar is added after the loop, giving for example "|[12]Name (Role)|".
                        actorSb_push.Append("|" + '[' + apearedPerson.person_id + ']' +
                            (string)node["name"] + " (" +
                            (string)node["character"] + ")");
                    }
                    movie.actors = actorSb_push.ToString() + "|";

                    //##############################################
                    //DIRECTORS
                    StringBuilder directorsSb_push = new StringBuilder();
                    // Ids of the whole crew are loaded, although only Directing entries are used
                    // below. Unlike actors, existing directors are not re-saved.
                    List<string> dir_source_ids = new List<string>();
                    foreach (JObject node in (JArray)jsonObj["credits"]["crew"])
                    {
                        dir_source_ids.Add((string)node["id"]);
                    }
                    List<DboPerson> dirCheckedList = DboPerson.GetDboPersonList("TheMovieDb", dir_source_ids);
                    foreach (JObject node in (JArray)jsonObj["credits"]["crew"])
                    {
                        if ((string)node["department"] == "Directing")
                        {
                            DboPerson apearedPerson = new DboPerson();
                            foreach (DboPerson personCheck in dirCheckedList)
                            {
                                if (personCheck.source_id == (string)node["id"])
                                    apearedPerson = personCheck;
                            }

                            if (apearedPerson.person_id <= 0)
                            {   //Insert
                                if ((string)node["profile_path"] != null && (string)node["profile_path"] != "")
                                    apearedPerson.imagePath = "http://image.tmdb.org/t/p/w185" + (string)node["profile_path"];
                                apearedPerson.name = (string)node["name"];
                                apearedPerson.source = "TheMovieDb";
                                apearedPerson.source_id = (string)node["id"];
                                apearedPerson.Save();
                            }

                            // Entries have the form "|[person_id]Name", and a closing bar is added
                            // after the loop.
                            directorsSb_push.Append("|" + '[' +
                                        apearedPerson.person_id + ']' +
                                        (string)node["name"]);
                        }
                    }
                    movie.directors = directorsSb_push.ToString() + "|";

                    //##############################################
                    //WRITERS
                    StringBuilder writersSb_push = new StringBuilder();
                    List<string> wrt_source_ids = new List<string>();
                    foreach (JObject node in (JArray)jsonObj["credits"]["crew"])
                    {
                        wrt_source_ids.Add((string)node["id"]);
                    }
                    List<DboPerson> wrtCheckedList = DboPerson.GetDboPersonList("TheMovieDb", wrt_source_ids);
                    foreach (JObject node in (JArray)jsonObj["credits"]["crew"])
                    {
                        // Same scheme as for directors, applied to crew in the Writing department.
                        // Someone listed in both departments appears in both lists.
                        if ((string)node["department"] == "Writing")
                        {
                            DboPerson apearedPerson = new DboPerson();
                            foreach (DboPerson personCheck in wrtCheckedList)
                            {
                                if (personCheck.source_id == (string)node["id"])
                                    apearedPerson = personCheck;
                            }

                            if (apearedPerson.person_id <= 0)
                            {   //Insert
                                if ((string)node["profile_path"] != "" && (string)node["profile_path"] != null)
                                    apearedPerson.imagePath = "http://image.tmdb.org/t/p/w185" + (string)node["profile_path"];
                                apearedPerson.name = (string)node["name"];
                                apearedPerson.source = "TheMovieDb";
                                apearedPerson.source_id = (string)node["id"];
                                apearedPerson.Save();
                            }

                            writersSb_push.Append("|" + '[' +
                                        apearedPerson.person_id + ']' +
                                        (string)node["name"]);
                        }
                    }
                    movie.writers = writersSb_push.ToString() + "|";

                    // The value 19 marks "no rating found". The German block below stops the
                    // search only once the value differs from it.
                    movie.fsk = 19;
                    foreach (JToken content in jsonObj["release_dates"]["results"])
                    {
                        JObject result = (JObject)content;
                        // For German releases, a type "1" entry with a numeric certification is
                        // taken and ends the scan of that country's dates. A type "3" entry is
                        // taken but the scan continues, so a later type 1 or 3 entry replaces it.
                        // Non-numeric certifications are skipped.
                        if ((string)result["iso_3166_1"] == "DE")
                        {
                            foreach (JToken subContent in result["release_dates"])
                            {
                                JObject tmpResult = (JObject)subContent;
                                if ((string)tmpResult["type"] == "1")
                                {
                                    int tempNumb;
                                    if (int.TryParse((string)tmpResult["certification"], out tempNumb))
                                        movie.fsk = tempNumb;
                                    break;
                                }
                                else if ((string)tmpResult["type"] == "3")
                                {
                                    int tempNumb;
                                    if (int.TryParse((string)tmpResult["certification"], out tempNumb))
                                        movie.fsk = tempNumb;
                                }
                            }
                            // Ends the search once a German value is found. A US value set earlier
                            // is overwritten by it.
                            if (movie.fsk != 19)
                            {
                                break;
                            }
                        }
                        // US certifications are mapped to numbers; for example, "R" becomes 16 and
                        // "PG-13" becomes 12, and any other value gives 19. The US block never
                        // stops the outer loop, so a German entry later in the list still replaces
                        // its result.
                        if ((string)result["iso_3166_1"] == "US")
                        {
                            foreach (JToken subContent in result["release_dates"])
                            {
                                JObject tmpResult = (JObject)subContent;
                                string tmpReleaseDate = (string)tmpResult["certification"];
                                int fsk = 19;
                                if (tmpReleaseDate == "NC-17") fsk = 18;
                                else if (tmpReleaseDate == "R") fsk = 16;
                                else if (tmpReleaseDate == "PG-13") fsk = 12;
                                else if (tmpReleaseDate == "PG") fsk = 6;
                                else if (tmpReleaseDate == "G") fsk = 0;
                                // As for Germany, type 1 is taken and ends this country's scan,
                                // while type 3 is taken but may be replaced later. Other types are
                                // ignored.
                                if ((string)tmpResult["type"] == "1")
                                {
                                    movie.fsk = fsk;
                                    break;
                                }
                                else if ((string)tmpResult["type"] == "3")
                                {
                                    movie.fsk = fsk;
                                }
                            }
                        }
                    }

                    // videos
                    foreach (JToken content in jsonObj["videos"]["results"])
                    {
                        JObject result = (JObject)content;
                        // Only YouTube entries are kept, each as an embed URL wrapped in bars, so
                        // two videos give "|url1||url2|".
                        if ((string)result["site"] == "YouTube")
                        {
                            string tempKey = (string)result["key"];
                            string tempUrl = "https://www.youtube.com/embed/" + tempKey;
                            movie.videos += "|" + tempUrl + '|';
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any shape mismatch, such as a missing credits or release_dates section,
                    // lands here and yields null. The response is then not cached.
                    Log.Write(Log.Level.WARNING, "TheMovieDb.GetDboMeta({0}) - Broken", movieId);
                    Log.Write(Log.Level.WARNING, e.ToString());
                    return null;
                }

                // Cached only after a complete parse, so a response that failed to parse is
                // fetched again next time.
                GetResponseOptimizerList.Append(movieId, respone_movieJson);
                return movie;
            }
            catch(Exception ee) 
            {
                // Catches request failures from DoRequest, including a 429 that persisted through
                // the retry.
                Log.Write(Log.Level.WARNING, "TheMovieDb.GetDboMeta({0}) - Broken", movieId);
                Log.Write(Log.Level.WARNING, ee.ToString());
                return null;
            }
        }

        /// <summary>
        /// Builds a DboMeta for one episode from two responses: the episode details, which are
        /// always requested, and the series details, which are taken from the series cache when
        /// present. Vote, subtitle, description, date, credits and leading videos come from the
        /// episode; id, name, genres, cover fallback and ratings come from the series. Returns null
        /// on any failure.
        /// </summary>
        public DboMeta GetDboMeta(string seriesId, string season, string episode)
        {
            try
            {
                //GetDetails of the episode in a season.
                //http://api.themoviedb.org/3/tv/62688/season/1/episode/15?api_key=<<api_key>>&append_to_response=credits,crew,release_dates
                string includeAdult = "&include_adult=true";
                string episodeParam = '?' + "api_key=" + API_KEY + '&' + "language=" + API_LANG() + includeAdult + "&append_to_response=credits,crew,release_dates,videos";
                string episodeRequest = API_PATH + "/tv/" + seriesId + "/season/" + season + "/episode/" + episode + episodeParam;

                string responseEpisodeContent;
                // The episode request is issued on every call, so each episode lookup costs one or
                // two counted requests.
                using (WebResponse mRes = DoRequest(episodeRequest))
                using (StreamReader mReader = new StreamReader(mRes.GetResponseStream()))
                    responseEpisodeContent = mReader.ReadToEnd();

                //Get Details of the TV show.
                //http://api.themoviedb.org/3/tv/62688?api_key=<<api_key>>&append_to_response=release_dates,credits,crew,content_ratings
                string seriesParam = '?' + "api_key=" + API_KEY + '&' + "language=" + API_LANG() + includeAdult + "&append_to_response=content_ratings,credits,crew,release_dates,videos";
                string seriesRequest = API_PATH + '/' + "tv" + '/' + seriesId + seriesParam;

                // A cache hit skips the second request. The series JSON is shared by all episodes
                // of the show.
                string responseSeriesContent = GetResponseSeriesOptimizerList.GetResponseSeries(seriesId);
                if (responseSeriesContent == "")
                {
                    using (WebResponse mRes = DoRequest(seriesRequest))
                    using (StreamReader mReader = new StreamReader(mRes.GetResponseStream()))
                        responseSeriesContent = mReader.ReadToEnd();
                }

                DboMeta movie = new DboMeta();
                try
                {
                    JObject jsonEpisodeObj = JObject.Parse(responseEpisodeContent);
                    JObject jsonObj = JObject.Parse(responseSeriesContent);

                    //averageVote
                    try
                    {
                        // The vote comes from the episode, scaled by ten and rounded as in the
                        // movie lookup.
                        float temp = (float)((float)jsonEpisodeObj["vote_average"]);
                        movie.averageVote = int.Parse(Math.Round(temp * 10d).ToString());
                    }
                    catch (Exception) { }

                    //metaSrc_Id
                    movie.metaSrc_id = (string)jsonObj["id"];

                    //name, nameSub
                    movie.name = (string)jsonObj["name"];
                    // The series name goes into name and the episode title into nameSub, which
                    // UpdateDboMeta relies on.
                    movie.nameSub = (string)jsonEpisodeObj["name"]; ;

                    // description
                    movie.description = (string)jsonEpisodeObj["overview"];

                    // genres - "id":28,"name":"Action"
                    foreach (JObject node in (JArray)jsonObj["genres"])
                    {
                        movie.genres += "|" + (string)node["name"];
                    }
                    movie.genres += "|";

                    // coverPath
                    foreach (JObject node in (JArray)jsonObj["seasons"])
                    {
                        // The season poster is chosen by comparing the JSON season number as text
                        // with the season argument, so "1" matches but "01" does not.
                        if ((string)node["season_number"] == season)
                        {
                            movie.coverPath = API_IMGPATH + (string)node["poster_path"];
                            break;
                        }
                    }
                    // Falls back to the series poster when no season matched and coverPath is
                    // still the empty string.
                    if (movie.coverPath == "")
                        movie.coverPath = API_IMGPATH + (string)jsonObj["poster_path"];

                    // publishingDate
                    //https://msdn.microsoft.com/de-de/library/system.data.sqlite.datetimes(v=vs.90).aspx
                    DateTime tmpTime;
                    // The episode's air date is used as the publication date when it parses.
                    if (DateTime.TryParse((string)jsonEpisodeObj["air_date"], out tmpTime))
                        movie.published = tmpTime;

                    // metaSrc
                    movie.metaSrc = GetMetaData.META_SRC.TheMovieDb.ToString();

                    //##############################################
                    //ACTORS
                    foreach (JObject node in (JArray)jsonEpisodeObj["credits"]["cast"])
                    {
                        string actor_ider = (string)node["id"];
                        string actor_name = (string)node["name"];
                        string actor_role = (string)node["character"];
                        string actor_picLink = "";
                        if ((string)node["profile_path"] != "" && (string)node["profile_path"] != null)
                            actor_picLink = "http://image.tmdb.org/t/p/w185" + (string)node["profile_path"];


                        // Each cast member is looked up individually by source and id. Unknown
                        // people are inserted; known ones are used as stored, without updating
                        // their image.
                        DboPerson dboPerson = new DboPerson("TheMovieDb", actor_ider);
                        if (dboPerson.person_id <= 0)
                        {   //Insert
                            dboPerson.imagePath = actor_picLink;
                            dboPerson.name = actor_name;
                            dboPerson.source = "TheMovieDb";
                            dboPerson.source_id = actor_ider;
                            dboPerson.Save();
                        }

                        // Uses the same "|[person_id]Name (Character)|" format as movie actors.
                        movie.actors += "|" + '[' + dboPerson.person_id + ']' + actor_name + " (" + actor_role + ")";
                    }
                    movie.actors += "|";

                    //##############################################
                    ////DIRECTORS
                    foreach (JObject node in (JArray)jsonEpisodeObj["credits"]["crew"])
                    {
                        // Directors and writers come from the episode's crew, in the same
                        // "|[person_id]Name|" form.
                        if ((string)node["department"] == "Directing")
                        {
                            string director_ider = (string)node["id"];
                            string director_name = (string)node["name"];
                            string director_picLink = "http://image.tmdb.org/t/p/w185" + (string)node["profile_path"];

                            
                            DboPerson dboPerson = new DboPerson("TheMovieDb", director_ider);
                            if (dboPerson.person_id <= 0)
                            {   //Insert
                                dboPerson.imagePath = director_picLink;
                                dboPerson.name = director_name;
                                dboPerson.source = "TheMovieDb";
                                dboPerson.source_id = director_ider;
                                dboPerson.Save();
                            }
                            movie.directors += "|" + '[' + dboPerson.person_id + ']' + director_name;
                        }
                    }
                    movie.directors += "|";

                    //##############################################
                    ////WRITERS
                    foreach (JObject node in (JArray)jsonEpisodeObj["credits"]["crew"])
                    {
                        if ((string)node["department"] == "Writing")
                        {
                            string writer_ider = (string)node["id"];
                            string writer_name = (string)node["name"];
                            string writer_picLink = "http://image.tmdb.org/t/p/w185" + (string)node["profile_path"];

                            DboPerson dboPerson = new DboPerson("TheMovieDb", writer_ider);
                            if (dboPerson.person_id <= 0)
                            {   //Insert
                                dboPerson.imagePath = writer_picLink;
                                dboPerson.name = writer_name;
                                dboPerson.source = "TheMovieDb";
                                dboPerson.source_id = writer_ider;
                                dboPerson.Save();
                            }
                            movie.writers += "|" + '[' + dboPerson.person_id + ']' + writer_name;
                        }
                    }
                    movie.writers += "|";

                    // Uses the same 19 "not found" marker as for movies, but ratings come from the
                    // series content_ratings, with one rating per country.
                    movie.fsk = 19;
                    foreach (JToken content in jsonObj["content_ratings"]["results"])
                    {
                        JObject result = (JObject)content;
                        // A numeric German rating is taken and ends the search.
                        if ((string)result["iso_3166_1"] == "DE")
                        {
                            int tempNumb;
                            if (int.TryParse((string)result["rating"], out tempNumb))
                                movie.fsk = tempNumb;
                            if (movie.fsk != 19)
                            {
                                break;
                            }
                        }
                        // US entries always set fsk, mapping both film and TV ratings; for
                        // example, "TV-14" becomes 12 and "TV-MA" becomes 18, and an unknown
                        // rating sets 19. There is no break, so a later German entry can still
                        // replace it.
                        if ((string)result["iso_3166_1"] == "US")
                        {
                            string tmpReleaseDate = (string)result["rating"];
                            int fsk = 19;
                            if (tmpReleaseDate == "NC-17" || tmpReleaseDate == "TV-MA") fsk = 18;
                            else if (tmpReleaseDate == "R" || tmpReleaseDate == "TV-M") fsk = 16;
                            else if (tmpReleaseDate == "PG-13" || tmpReleaseDate == "TV-14") fsk = 12;
                            else if (tmpReleaseDate == "PG" || tmpReleaseDate == "TV-Y7" || tmpReleaseDate == "TV-PG") fsk = 6;
                            else if (tmpReleaseDate == "G" || tmpReleaseDate == "TV-Y" || tmpReleaseDate == "TV-G") fsk = 0;
                            movie.fsk = fsk;
                        }
                    }

                    // Non-numeric season or episode arguments make int.Parse throw here, which
                    // returns null through the catch below.
                    movie.seriesEpisodeNo = int.Parse(episode);

                    movie.seriesSeasonNo = int.Parse(season);

                    // videos
                    foreach (JToken content in jsonEpisodeObj["videos"]["results"])
                    {
                        JObject result = (JObject)content;
                        if ((string)result["site"] == "YouTube")
                        {
                            string tempKey = (string)result["key"];
                            string tempUrl = "https://www.youtube.com/embed/" + tempKey;
                            movie.videos += "|" + tempUrl + '|';
                        }
                    }
                    // Series videos are appended after the episode's own videos, in the same
                    // "|url|" form.
                    foreach (JToken content in jsonObj["videos"]["results"])
                    {
                        JObject result = (JObject)content;
                        if ((string)result["site"] == "YouTube")
                        {
                            string tempKey = (string)result["key"];
                            string tempUrl = "https://www.youtube.com/embed/" + tempKey;
                            movie.videos += "|" + tempUrl + '|';
                        }
                    }

                    // Marks the result as series, so UpdateDboMeta routes later refreshes through
                    // this three-argument lookup.
                    movie.type = DboMeta.Type.series;
                }
                catch (Exception e) 
                {
                    Log.Write(Log.Level.WARNING, "TheMovieDb.GetDboMeta({0}, {1}, {2}) - Broken", seriesId, season, episode);
                    Log.Write(Log.Level.WARNING, e.ToString());
                    return null;
                }

                // Only the series response is cached, and only after a successful parse.
                GetResponseSeriesOptimizerList.Append(seriesId, responseSeriesContent);
                return movie;
            }
            catch(Exception ee) 
            {
                Log.Write(Log.Level.WARNING, "TheMovieDb.GetDboMeta({0}, {1}, {2}) - Broken", seriesId, season, episode);
                Log.Write(Log.Level.WARNING, ee.ToString());
                return null;
            }
        }

        /// <summary>
        /// Empties both detail-response caches. The search-id cache is not touched.
        /// </summary>
        public static void ClearResponseOptimizerList()
        {
            GetResponseOptimizerList.ResetOptimizerList();
            GetResponseSeriesOptimizerList.ResetOptimizerList();
        }

        /// <summary>
        /// Searches people by name and returns the first hit, inserting it as a new DboPerson if
        /// unknown. With no results it returns an empty DboPerson; on any failure it returns null
        /// after logging.
        /// </summary>
        public DboPerson GetPersonByName(string name)
        {
            try
            {
                DboPerson person = new DboPerson();
                //http://api.themoviedb.org/3/search/person?api_key=<<api_key>>&append_to_response=releases,cast,crew,external_ids,images,person,videos&name=Brad+Pitt&query=Brad+Pitt&page=1
                string includeAdult = "";
                string searchParam = "?api_key=" + API_KEY + "&Name=" + WebUtility.UrlEncode(name) + '&' + "query=" + WebUtility.UrlEncode(name) + '&' + "page=1" + "&language=" + API_LANG() ?? "" + includeAdult;
                string reqUrl = API_PATH + "/search/person" + searchParam;

                string respone;
                // Uses a 2000 ms timeout instead of the request default.
                using (WebResponse mRes = DoRequest(reqUrl, 2000))
                using (StreamReader mReader = new StreamReader(mRes.GetResponseStream()))                
                    respone = mReader.ReadToEnd();

                try
                {
                    JObject jsonObj = JObject.Parse(respone);
                    foreach (JObject result in (JArray)jsonObj["results"])
                    {
                        string perId = (string)result["id"];
                        string perName = (string)result["name"];
                        string imgPath = "";
                        if ((string)result["profile_path"] != "" && (string)result["profile_path"] != null) imgPath = "http://image.tmdb.org/t/p/w185" + (string)result["profile_path"];

                        // Looks the person up by source and id. A stored person is returned as is;
                        // otherwise a new row is saved.
                        person = new DboPerson("TheMovieDb", perId);
                        if (person.person_id <= 0)
                        {   //Insert
                            person.imagePath = imgPath;
                            person.name = perName;
                            person.source = "TheMovieDb";
                            person.source_id = perId;
                            person.Save();
                        }
                        // Only the first search result is considered.
                        break;
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(Log.Level.WARNING, "TheMovieDb.GetPersonByName({0}) - Broken", name);
                    Log.Write(Log.Level.WARNING, ex.ToString());
                    return null;
                }

                return person;
            }
            catch(Exception e) 
            {
                Log.Write(Log.Level.WARNING, "TheMovieDb.GetPersonByName({0}) - Broken", name);
                Log.Write(Log.Level.WARNING, e.ToString());
                return null;
            }
        }
    }
}
