/*
 * Holds the primary video track's size, scan type, aspect ratio and HDR text, normalizing height
 * and reducing the HDR format to one marker as values are set.
 */
namespace MediaInfoLib
{
	public class MediaVideoObj
	{
		private string _dolbyVision = "";

		private string _hdr = "";

		public bool isSecondVideoTrack;

		public int width;
		public int _height;

		public bool progressive = true;

		public string aspectRatio = "";

		public string dolbyVision
		{
			get
			{
				return this._dolbyVision;
			}
			set
			{
				// A second track also accepts "SMPTE ST 2086"; the stored value is either the
				// marker with a leading space or "", so callers test it with Contains.
				if (isSecondVideoTrack)
					this._dolbyVision = (value.Contains("Dolby Vision") || value.Contains("SMPTE ST 2086")) ? " Dolby Vision" : "";
				else
					this._dolbyVision = value.Contains("Dolby Vision") ? " Dolby Vision" : "";
			}
		}

		public string hdr
		{
			get
			{
				return this._hdr;
			}
			set
			{
				this._hdr = value;
			}
		}

		public int height
		{
			get
			{
				return this._height;
			}
			set
			{
				this._height = value;
				// 1088 is stored as 1080, and 1606 or 1640 as 1600; other heights are kept.
				if (this._height == 1088)
				{
					this._height = 1080;
				}
				if (this._height == 1606)
				{
					this._height = 1600;
				}
				if (this._height == 1640)
				{
					this._height = 1600;
				}
			}
		}

		public string GetScanType()
		{
			return this.progressive ? "p" : "i";
		}

		public override string ToString()
		{
			return this.height.ToString() + this.GetScanType() + " " + this.aspectRatio + "\n";
		}
	}
}
