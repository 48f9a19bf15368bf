/*
 * Serializable record of how far one tile's neighbor in a given direction is offset from it, and
 * how well that offset matched.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Rendario.Stitching.Types
{
    [DataContract]
    public class TileRegistration
    {
        [DataMember]
        public int Column { get; set; }

        [DataMember]
        public int Row { get; set; }

        [DataMember]
        public AdjacentPosition Neighbor { get; set; }

        /// <summary>
        /// Pixel offset of the neighbor's origin from the tile's origin.
        /// </summary>
        [DataMember]
        public double OffsetX { get; set; }

        [DataMember]
        public double OffsetY { get; set; }

        /// <summary>
        /// Pearson score of the best offset; an exact match gives 1.
        /// </summary>
        [DataMember]
        public double Correlation { get; set; }
    }

    [CollectionDataContract]
    public class TileRegistrationCollection : List<TileRegistration>
    {
    }
}
