/*
 * Holds a file's general track (raw duration text, size, extension and container format) and
 * converts the duration to whole seconds or minutes; both getters report a stored "BUP" as "ISO".
 */
using System;
using Utils;

namespace MediaInfoLib
{
	public class MediaGeneralObj
	{
		public string duration = "";

		private string _fileExtension = "";

		public long fileSize;

		private string _format = "";

		public string fileExtension
		{
			get
			{
				return (this._fileExtension == "BUP") ? "ISO" : this._fileExtension;
			}
			set
			{
				this._fileExtension = value;
			}
		}

		public string format
		{
			get
			{
				return (this._format == "BUP") ? "ISO" : this._format;
			}
			set
			{
				this._format = value;
			}
		}

		public int GetInSeconds()
		{
			int num = 0;
			try
			{
				// Drops anything after ';' and then reads hours, minutes and seconds:
				// "01:32:15;12" gives 3600+1920+15 = 5535. Fewer than three parts gives 0, and a
				// parse failure is logged and returns whatever was summed so far.
				string[] array = this.duration.Split(new char[]
				{
					';'
				})[0].Split(new char[]
				{
					':'
				});
				if (array.Length > 2)
				{
					num += int.Parse(array[0]) * 60 * 60;
					num += int.Parse(array[1]) * 60;
					num += int.Parse(array[2]);
				}
			}
			catch (Exception)
			{
				Log.Write(Log.Level.MINOR, "MIL-ERR: Could not convert duration (" + this.duration + ") in minutes.");
			}
			return num;
		}

		public int GetInMinutes()
		{
			int result = 0;
			try
			{
				string[] array = this.duration.Split(new char[]
				{
					';'
				})[0].Split(new char[]
				{
					':'
				});
				if (array.Length > 2)
				{
					result += int.Parse(array[0]) * 60;
					result += int.Parse(array[1]);
					// Seconds of 30 or more round the minute up: "01:32:45" gives 93 and
					// "01:32:15" gives 92.
					result += ((int.Parse(array[2]) < 30) ? 0 : 1);
				}
			}
			catch (Exception)
			{
				Log.Write(Log.Level.MINOR, "MIL-ERR: Could not convert duration (" + this.duration + ") in minutes.");
			}
			return result;
		}

		public override string ToString()
		{
			return "duration_min: " + this.GetInMinutes().ToString() + "\nfileSize: " + this.fileSize.ToString() + "\n";
		}
	}
}
