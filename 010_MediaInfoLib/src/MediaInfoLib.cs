/*
 * Runs the MediaInfo command-line program on a path with full JSON output, parses the result with
 * Json.NET and maps its tracks into a MediaObj. In GetMediaInfo, StartProcess supplies the JSON
 * and the Get...Infos helpers fill one object per track. The result is then checked and, for a
 * BDMV folder, completed from its largest stream file. Two static values are shared by every call:
 * miExePath picks the executable, and UseLogging switches on both the program's own log file and
 * the per-key value logs written by LogValueTypes. Failures come back as null rather than as
 * exceptions.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Utils;

namespace MediaInfoLib
{
	public class MediaInfoLib
	{
		/// <summary>
		/// Off by default; when set, StartProcess passes a log file to the program and
		/// LogValueTypes records each distinct value it sees.
		/// </summary>
		public static bool UseLogging = false;

		// The program name comes from the settings ("MediaInfo.exe" by default); a rooted value such as
		// "/usr/bin/mediainfo" stands for itself.
		public static string miExePath = Path.Combine(GetAppInstallPath(), Preferences.Settings.MediaInfoProgram);

		/// <summary>
		/// Reads only the general track; output under 20 characters, or any exception, yields null.
		/// The top level is cast to a single object, so array output ends in the catch.
		/// </summary>
		public static object GetMediaInfoFromIso(string path)
		{
			try
			{
				MediaObj mediaObj = new MediaObj();
				string text = MediaInfoLib.StartProcess(path);
				if (text.Length < 20)
				{
					return null;
				}
				foreach (JToken track in (IEnumerable<JToken>)((JObject)JsonConvert.DeserializeObject(text))["media"]["track"])
				{
					string type = track["@type"].Value<string>();
					if (type == "General")
					{
						mediaObj.general = MediaInfoLib.GetGeneralInfos(track);
					}
				}
				return mediaObj;
			}
			catch (System.Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Returns null for too-short output, for any exception, or for an ISO that fails the
		/// validity check; ignoreValidity skips that check, as the BDMV recursion below does.
		/// </summary>
		public static MediaObj GetMediaInfo(string filePath = "", bool ignoreValidity = false)
		{
            try
            {
                MediaObj mediaObj = new MediaObj();
                string str = StartProcess(filePath);

                if (str.Length < 20)
                    return null;

                JToken jTokens = null;

                // Disc folders and multi-part inputs come back as a JSON array with one "media"
                // object per part; plain files, even one inside a VIDEO_TS folder, as a single object.
                if (str.StartsWith("["))
                {
                    JArray jArray = (JArray)JsonConvert.DeserializeObject(str);
                    // Takes the track list of the first part that holds an Audio track and stops
                    // there. If no part has one, jTokens stays null and the loop below throws into
                    // the outer catch, giving null.
                    bool containsAudio = false;
                    foreach (var mediaToken in jArray)
                    {
                        if (containsAudio)
                            break;
                        var trackTokens = mediaToken["media"]["track"];
                        foreach (var trackToken in trackTokens)
                        {
                            if (containsAudio)
                                break;
                            string text = trackToken["@type"].Value<string>();
                            if (text == "Audio")
                            {
                                containsAudio = true;
                                jTokens = trackTokens;
                            }
                        }
                    }
                }
                else
                {
                    jTokens = ((JObject)JsonConvert.DeserializeObject(str))["media"]["track"];
                }

                // A later General track replaces an earlier one, every Audio track is appended in
                // order, and Text and Other tracks share otherList.
                foreach (var jToken in (IEnumerable<JToken>)jTokens)
                {
                    var text2 = jToken["@type"].Value<string>();
                    switch (text2)
                    {
                        case "General":
                            mediaObj.general = GetGeneralInfos(jToken);
                            break;

                        case "Video":
                            // Height 0 is the default of a new MediaVideoObj and means no primary
                            // video yet, so a track becomes primary while the stored height is
                            // still 0. Later tracks are parsed as second tracks and only lend
                            // their HDR fields when their marker was found; all others are
                            // skipped.
                            if (mediaObj.video.height == 0)
                            {
                                mediaObj.video = GetVideoInfos(jToken, false);
                            }
                            else
                            {
                                var mediaVideoObj = GetVideoInfos(jToken, true);
                                if (!mediaVideoObj.dolbyVision.Contains("Dolby Vision")) continue;
                                mediaObj.video.hdr = mediaVideoObj.hdr;
                                mediaObj.video.dolbyVision = mediaVideoObj.dolbyVision;
                            }

                            break;

                        case "Audio":
                            mediaObj.audioList.Add(GetAudioInfos(jToken));
                            break;

                        case "Text":
                        case "Other":
                            mediaObj.otherList.Add(GetOtherInfos(jToken));
                            break;
                    }
                }

                // Each value is logged in its own try, so a file error on one key neither skips
                // the rest nor loses the parsed result; these calls return at once unless
                // UseLogging is set.
                try
                {
                    LogValueTypes("mi_videoHdrFormatCommercial", mediaObj.video.hdr);
                }
                catch
                {
                }

                try
                {
                    LogValueTypes("mi_videoAspectRatio", mediaObj.video.aspectRatio);
                }
                catch
                {
                }

                try
                {
                    LogValueTypes("mi_videoHeight", mediaObj.video.height.ToString());
                }
                catch
                {
                }

                try
                {
                    LogValueTypes("mi_videoScanType", mediaObj.video.GetScanType());
                }
                catch
                {
                }

                foreach (MediaAudioObj audio in mediaObj.audioList)
                {
                    try
                    {
                        LogValueTypes("mi_audioFormatCommercial", audio.formatCommercial);
                    }
                    catch
                    {
                    }

                    try
                    {
                        LogValueTypes("mi_audioFormat", audio.format);
                    }
                    catch
                    {
                    }

                    try
                    {
                        LogValueTypes("mi_audioChannels", audio.channels);
                    }
                    catch
                    {
                    }

                    try
                    {
                        LogValueTypes("mi_audioChannelSetup", audio.GetChannelSetup());
                    }
                    catch
                    {
                    }

                    try
                    {
                        LogValueTypes("mi_audioLanguage", audio.language);
                    }
                    catch
                    {
                    }
                }
                foreach (MediaOtherObj other in mediaObj.otherList)
                {
                    try
                    {
                        LogValueTypes("mi_otherFormat", other.format);
                    }
                    catch
                    {
                    }

                    try
                    {
                        LogValueTypes("mi_otherLanguage", other.language);
                    }
                    catch
                    {
                    }
                }

                // Because fileExtension reports "BUP" as "ISO", both kinds go through this check,
                // which rejects results with no audio track or no video height.
                if (!ignoreValidity && mediaObj.general.fileExtension.ToLower() == "iso")
                {
                    if (mediaObj.audioList.Count() == 0 || mediaObj.video.height == 0)
                    {
                        return null;
                    }
                }

                // A BDMV folder reporting under two minutes is filled in from the largest file in
                // its STREAM folder, parsed with the validity check off. Its duration is taken
                // only if it reaches two minutes. Its audio and other lists replace the folder's
                // when the folder has none, or when the stream file has fewer but at least one,
                // e.g. 3 audio tracks against 8.
                if (filePath.EndsWith("BDMV") && mediaObj.general.GetInMinutes() < 2)
                {
                    string stream = Path.Combine(filePath, "STREAM");
                    if (Directory.Exists(stream))
                    {
                        MediaObj mediaInfo = MediaInfoLib.GetMediaInfo(new System.IO.DirectoryInfo(stream).EnumerateFiles().OrderByDescending(f => f.Length).FirstOrDefault().FullName, true);
                        if (mediaInfo.general.GetInMinutes() >= 2)
                        {
                            mediaObj.general.duration = mediaInfo.general.duration;
                        }
                        if (mediaObj.audioList.Count == 0 || (mediaInfo.audioList.Count != 0 && mediaInfo.audioList.Count < mediaObj.audioList.Count))
                        {
                            mediaObj.audioList = mediaInfo.audioList;
                        }
                        if (mediaObj.otherList.Count == 0 || (mediaInfo.otherList.Count != 0 && mediaInfo.otherList.Count < mediaObj.otherList.Count))
                        {
                            mediaObj.otherList = mediaInfo.otherList;
                        }
                    }
                }

                return mediaObj;
            }
            catch (Exception ex)
            {
                // Logging the failing path is itself wrapped so that a log error cannot escape the
                // catch.
                try
                {
                    LogValueTypes("mi_null", filePath);
                }
                catch { }
                Log.Write(filePath);
                Log.Write(ex);
                return null;
            }
        }

		/// <summary>
		/// Keeps one "&lt;type&gt;.log" file per key in the MediaInfo folder and appends value only
		/// when no existing line equals it, so each file lists distinct values; the whole file is
		/// read on every call.
		/// </summary>
		private static void LogValueTypes(string type, string value)
		{
			if (!MediaInfoLib.UseLogging)
			{
				return;
			}
			string text = Path.Combine(Preferences.MediaInfoFolder, type + ".log");
			if (!File.Exists(text))
			{
				// File.Create leaves a stream open; closing it lets ReadAllLines open the file
				// next.
				File.Create(text).Close();
			}
			foreach (string line in File.ReadAllLines(text))
			{
				if (line == value)
				{
					return;
				}
			}
			System.IO.StreamWriter streamWriter = System.IO.File.AppendText(text);
			streamWriter.WriteLine(value);
			streamWriter.Close();
		}

		/// <summary>
		/// Each field is read in its own try, so a missing or unconvertible value leaves only that
		/// field at its default.
		/// </summary>
		private static MediaGeneralObj GetGeneralInfos(JToken track)
		{
			MediaGeneralObj mediaGeneralObj = new MediaGeneralObj();
			try
			{
				// This text is what GetInSeconds and GetInMinutes parse, splitting on ';' and ':'.
				mediaGeneralObj.duration = track["Duration_String4"].Value<string>();
			}
			catch (System.Exception)
			{
			}
			try
			{
				mediaGeneralObj.fileSize = track["FileSize"].Value<long>();
			}
			catch (System.Exception)
			{
			}
			try
			{
				mediaGeneralObj.fileExtension = track["FileExtension"].Value<string>();
			}
			catch (System.Exception)
			{
			}
			try
			{
				mediaGeneralObj.format = track["Format"].Value<string>();
			}
			catch (System.Exception)
			{
			}
			return mediaGeneralObj;
		}

		private static MediaVideoObj GetVideoInfos(JToken track, bool isSecondVideoTrack)
		{
			MediaVideoObj mediaVideoObj = new MediaVideoObj();
			try
			{
				// Must be set before dolbyVision below, because that setter reads it to decide
				// which markers count.
				mediaVideoObj.isSecondVideoTrack = isSecondVideoTrack;
			}
			catch (System.Exception)
			{
			}
			try
			{
				mediaVideoObj.dolbyVision = track["HDR_Format"].Value<string>();
			}
			catch (System.Exception)
			{
			}
			try
			{
				mediaVideoObj.hdr = track["HDR_Format_Commercial"].Value<string>();
			}
			catch (System.Exception)
			{
			}
			try
			{
				mediaVideoObj.width = track["Width"].Value<int>();
			}
			catch (System.Exception)
			{
			}
			try
			{
				mediaVideoObj.height = track["Height"].Value<int>();
			}
			catch (System.Exception)
			{
			}
			try
			{
				// Any scan type other than "Progressive" gives false; a failed read leaves the
				// default true.
				mediaVideoObj.progressive = (track["ScanType"].Value<string>() == "Progressive");
			}
			catch (System.Exception)
			{
			}
			try
			{
				mediaVideoObj.aspectRatio = track["DisplayAspectRatio_String"].Value<string>();
			}
			catch (System.Exception)
			{
			}
			return mediaVideoObj;
		}

		private static MediaAudioObj GetAudioInfos(JToken track)
		{
			MediaAudioObj mediaAudioObj = new MediaAudioObj();
			try
			{
				mediaAudioObj.formatCommercial = track["Format_Commercial"].Value<string>();
			}
			catch (System.Exception)
			{
			}
			try
			{
				mediaAudioObj.format = track["Format"].Value<string>();
			}
			catch (System.Exception)
			{
			}
			try
			{
				// The layout is preferred; only if reading it throws is the channel count used,
				// which GetChannelSetup then returns unchanged as a single token.
				mediaAudioObj.channels = track["ChannelLayout"].Value<string>();
			}
			catch (System.Exception)
			{
				try
				{
					mediaAudioObj.channels = track["Channels"].Value<string>();
				}
				catch (System.Exception)
				{
				}
			}
			try
			{
				mediaAudioObj.language = track["Language"].Value<string>();
			}
			catch (System.Exception)
			{
			}
			return mediaAudioObj;
		}

		private static MediaOtherObj GetOtherInfos(JToken track)
		{
			MediaOtherObj mediaOtherObj = new MediaOtherObj();
			try
			{
				mediaOtherObj.format = track["Format"].Value<string>();
			}
			catch (System.Exception)
			{
			}
			try
			{
				mediaOtherObj.language = track["Language"].Value<string>();
			}
			catch (System.Exception)
			{
			}
			return mediaOtherObj;
		}

		public static string StartProcess(string mediaFile)
		{
			// The log is named after the input's file name and placed in the MediaInfo folder; the
			// arguments are "--Full --Output=JSON", the optional log argument, and the quoted
			// path.
			string logFile = Path.Combine(Preferences.MediaInfoFolder, System.IO.Path.GetFileName(mediaFile) + ".log");
			string logArgument = "";
			if (MediaInfoLib.UseLogging)
			{
				logArgument = "--LogFile=\"" + logFile + "\"";
			}
			System.Diagnostics.Process process = new System.Diagnostics.Process();
			System.Diagnostics.ProcessStartInfo startInfo = process.StartInfo;
			startInfo.UseShellExecute = false;
			startInfo.CreateNoWindow = true;
			startInfo.RedirectStandardOutput = true;
			startInfo.FileName = MediaInfoLib.miExePath;
			startInfo.Arguments = "--Full --Output=JSON " + logArgument + " \"" + mediaFile + "\"";
			process.Start();
			// Standard output is read to the end before WaitForExit, since waiting first could
			// block once the program fills the output pipe.
			string result = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			return result;
		}

		/// <summary>
		/// Tries the AppDomain base directory, then the main module's folder if that is empty or
		/// throws; returns "" if both fail, in which case Path.Combine leaves the program name
		/// alone.
		/// </summary>
		private static string GetAppInstallPath()
		{
			string text = "";
			try
			{
				text = System.AppDomain.CurrentDomain.BaseDirectory;
			}
			catch (System.Exception)
			{
			}
			if (text == "")
			{
				try
				{
					text = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
				}
				catch (System.Exception)
				{
				}
			}
			return text;
		}
	}
}
