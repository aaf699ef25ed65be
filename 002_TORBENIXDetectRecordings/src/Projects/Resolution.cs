/*
 * A picture size with an interlace flag, written as XML attributes; ToString gives, for example,
 * "1920 x 1080, isInterlaced True".
 */
using System.Xml.Serialization;
using PvLogiciels.dotNetProtector;

namespace TORBENIX.DetectRecordings.Projects
{
	[ObfuscationAttribute( Exclude=true, Feature = "xml-member-accessors" )]
	public struct Resolution
	{
		[XmlAttribute]
		public int X;
		[XmlAttribute]
		public int Y;
		[XmlAttribute]
		public bool IsInterlaced;

		public override string ToString()
		{
			return string.Format("{0} x {1}, isInterlaced {2}", X, Y, IsInterlaced);
		}
	}
}
