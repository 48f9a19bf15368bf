using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Rendario.Stitching.Types
{
    [CollectionDataContract]
    public class TileSetImageCover : List<TileSetImage>
    {
        public TileSetImage this[int column, int row] => Find(i => i.Column == column && i.Row == row);
    }
}
