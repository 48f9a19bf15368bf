using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Rendario.Stitching.Types
{
    /// <summary>A list of tile registrations.</summary>
    [CollectionDataContract]
    public class TileRegistrationCollection : List<TileRegistration>
    {
    }
}
