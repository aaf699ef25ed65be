/*
 * Holds one audio track's fields and normalizes them as they are set: codec names are rewritten,
 * separators stripped, and an empty language stored as "STD". GetChannelSetup turns the channel
 * layout into a count.
 */
using System.Linq;

namespace MediaInfoLib
{
	public class MediaAudioObj
	{
		private string _formatCommercial = "";

		private string _format = "";

		public string channels = "";

		private string _language = "";

		public string formatCommercial
		{
			get
			{
				return this._formatCommercial;
			}
			set
			{
				this._formatCommercial = value;
				this._formatCommercial = this._formatCommercial.Replace("|", " ");
				this._formatCommercial = this._formatCommercial.Replace("#", " ");
			}
		}

		public string format
		{
			get
			{
				return this._format;
			}
			set
			{
				this._format = value;
				// Order matters here: E-AC-3 is rewritten before AC-3, because replacing AC-3
				// first would rewrite only its tail and leave a stray "E-" prefix.
				this._format = this._format.Replace("MLP FBA", "Digital Atmos");
				this._format = this._format.Replace("E-AC-3", "Dolby Digital Plus");
				this._format = this._format.Replace("AC-3", "Dolby Digital");
				this._format = this._format.Replace("AC3", "Dolby Digital");
				this._format = this._format.Replace(" Audio", "");
			}
		}

		public string language
		{
			get
			{
				return this._language;
			}
			set
			{
				this._language = ((value == "") ? "STD" : value);
			}
		}

		public string GetChannelSetup()
		{
			// Counts space-separated speakers and splits out LFE: "L R C LFE Ls Rs" gives 5.1 and
			// "L R" gives 2.0. A single token, such as a bare count or an empty string, is
			// returned as is.
			string[] array = this.channels.Split(new char[]
			{
				' '
			});
			if (array.Length == 1)
			{
				return array[0];
			}
			int num = array.Contains("LFE") ? 1 : 0;
			return System.Convert.ToString(array.Length - num) + "." + System.Convert.ToString(num);
		}

		public override string ToString()
		{
			return "format: " + this.format.ToString() + "\nchannels: " + this.channels.ToString() + "\nlanguage: " + this.language.ToString() + "\n";
		}
	}
}
