using System.Runtime.Serialization;

namespace Rendario.Stitching.Types
{
    /// <summary>How a tile lies against one of its neighbors.</summary>
    [DataContract]
    public class TileRegistration
    {
        /// <summary>The column of the tile.</summary>
        [DataMember]
        public int Column { get; set; }

        /// <summary>The row of the tile.</summary>
        [DataMember]
        public int Row { get; set; }

        /// <summary>The neighbor that the tile is registered to.</summary>
        [DataMember]
        public AdjacentPosition Neighbor { get; set; }

        /// <summary>The neighbor's left edge minus the tile's, in pixels.</summary>
        [DataMember]
        public double OffsetX { get; set; }

        /// <summary>The neighbor's top edge minus the tile's, in pixels.</summary>
        [DataMember]
        public double OffsetY { get; set; }

        /// <summary>The normalized cross-correlation at the offset.</summary>
        [DataMember]
        public double Correlation { get; set; }
    }
}
