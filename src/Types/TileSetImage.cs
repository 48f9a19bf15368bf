/*
 * One tile image with its grid cell and position, plus a list indexed by column and row.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Rendario.Stitching.Types
{
    [DataContract]
    public class TileSetImage
    {
        [DataMember]
        public int Column { get; set; }

        [DataMember]
        public int Row { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public double X { get; set; }

        [DataMember]
        public double Y { get; set; }

        /// <summary>
        /// Marks whether X and Y are placed; positioning sets it, and stitching skips tiles without
        /// it.
        /// </summary>
        [DataMember]
        public bool IsPositionValid { get; set; }
    }

    [CollectionDataContract]
    public class TileSetImageCover : List<TileSetImage>
    {
        /// <summary>
        /// Linear search that returns null when no tile has that column and row.
        /// </summary>
        public TileSetImage this[int column, int row] => Find(i => i.Column == column && i.Row == row);
    }
}
