/*
 * Grid and tiles shared by all operations; PixelWidth and PixelHeight convert pixel offsets into
 * the units of tile X and Y.
 */
using System.Runtime.Serialization;

namespace Rendario.Stitching.Types
{
    [DataContract]
    public class TileSet
    {
        [DataMember]
        public int Columns { get; set; }

        [DataMember]
        public int Rows { get; set; }

        /// <summary>
        /// Fraction of a tile's size shared with its neighbor; it sets the registration search
        /// window.
        /// </summary>
        [DataMember]
        public double Overlap { get; set; }

        [DataMember]
        public double PixelWidth { get; set; }

        [DataMember]
        public double PixelHeight { get; set; }

        [DataMember]
        public TileSetImageCover Images { get; set; }
    }
}
