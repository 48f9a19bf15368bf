using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Rendario.Stitching.Types
{
    /// <summary>One image for every column and row of a TileSet.</summary>
    [CollectionDataContract]
    public class TileSetImageCover : List<TileSetImage>
    {
        /// <summary>The image at the column and row, or null.</summary>
        public TileSetImage this[int column, int row] => Find(i => i.Column == column && i.Row == row);
    }
}
