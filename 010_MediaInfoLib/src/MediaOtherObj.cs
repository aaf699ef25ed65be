/*
 * Holds a text or other track's format and language; "PGS" is replaced by the LanguageOptions text
 * for "DataFieldSubtitel", and an empty language becomes "STD".
 */
using CrypTool.AppLogic;

namespace MediaInfoLib
{
	public class MediaOtherObj
	{
		public string _format = "";

		private string _language = "";

		public string format
		{
			get
			{
				return this._format;
			}
			set
			{
                this._format = (value == "PGS") ? LanguageOptions.GetText("DataFieldSubtitel", false) : value;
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

		public override string ToString()
		{
			return "format: " + this.format.ToString() + "\n language: " + this.language.ToString() + "\n";
		}
	}
}
