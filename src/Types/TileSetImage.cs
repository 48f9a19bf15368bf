using System.Runtime.Serialization;

namespace Rendario.Stitching.Types
{
    /// <summary>One tile of a TileSet: its image and its stage position.</summary>
    [DataContract]
    public class TileSetImage
    {
        /// <summary>The column of the tile.</summary>
        [DataMember]
        public int Column { get; set; }

        /// <summary>The row of the tile.</summary>
        [DataMember]
        public int Row { get; set; }

        /// <summary>The image file.</summary>
        [DataMember]
        public string FileName { get; set; }

        /// <summary>The stage X position of the top-left corner, in micrometers.</summary>
        [DataMember]
        public double X { get; set; }

        /// <summary>The stage Y position of the top-left corner, in micrometers.</summary>
        [DataMember]
        public double Y { get; set; }

        /// <summary>Whether X and Y are valid.</summary>
        [DataMember]
        public bool IsPositionValid { get; set; }
    }
}
