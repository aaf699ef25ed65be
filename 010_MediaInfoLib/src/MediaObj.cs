/*
 * Collects one parsed file: a general track, one primary video track, and lists of audio and other
 * tracks; ToString joins each part's own ToString.
 */
using System.Collections.Generic;

namespace MediaInfoLib
{
	public class MediaObj
	{
		public MediaGeneralObj general = new MediaGeneralObj();

		/// <summary>
		/// Starts with height 0, which GetMediaInfo reads as no video yet.
		/// </summary>
		public MediaVideoObj video = new MediaVideoObj();

		public List<MediaAudioObj> audioList = new List<MediaAudioObj>();

		public List<MediaOtherObj> otherList = new List<MediaOtherObj>();

		public override string ToString()
		{
			string text = "";
			foreach (MediaAudioObj audio in this.audioList)
			{
				text = text + "audio: " + audio.ToString() + "\n";
			}
			string text2 = "";
			foreach (MediaOtherObj other in this.otherList)
			{
				text2 = text2 + "audio: " + other.ToString() + "\n";
			}
			return "general: " + this.general.ToString() + "\nvideo: " + this.video.ToString() + "\n" + text + "\n" + text2;
		}
	}
}
