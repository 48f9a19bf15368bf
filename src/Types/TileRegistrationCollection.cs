using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Rendario.Stitching.Types
{
    [CollectionDataContract]
    public class TileRegistrationCollection : List<TileRegistration>
    {
    }
}
