using System.Runtime.Serialization;
using Rendario.Stitching.Types;

namespace Rendario.Stitching.ServiceInterfaces
{
    /// <summary>
    /// Results from a positioning service call.
    /// </summary>
    [DataContract]
    public class PositioningResults : ServiceResults
    {
        /// <summary>
        /// Gets or sets the TileSet.
        /// </summary>
        [DataMember]
        public TileSet TileSet { get; set; }
    }
}
