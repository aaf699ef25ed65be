/*
 * A serialisable resolution whose X, Y and interlace flag are XML attributes; ToString gives, for
 * example, 1920x1080.
 */
using System.Xml.Serialization;

namespace TORBENIX.Projects
{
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
            return X + "x" + Y;
        }
    }
}
