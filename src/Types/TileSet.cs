using System.Runtime.Serialization;

namespace Rendario.Stitching.Types
{
    /// <summary>A grid of overlapping image tiles.</summary>
    [DataContract]
    public class TileSet
    {
        /// <summary>The number of columns.</summary>
        [DataMember]
        public int Columns { get; set; }

        /// <summary>The number of rows.</summary>
        [DataMember]
        public int Rows { get; set; }

        /// <summary>The nominal overlap of neighboring tiles, as a fraction of a tile's width or height.</summary>
        [DataMember]
        public double Overlap { get; set; }

        /// <summary>The width of a tile pixel, in micrometers.</summary>
        [DataMember]
        public double PixelWidth { get; set; }

        /// <summary>The height of a tile pixel, in micrometers.</summary>
        [DataMember]
        public double PixelHeight { get; set; }

        /// <summary>The tiles and their positions.</summary>
        [DataMember]
        public TileSetImageCover Images { get; set; }
    }
}
