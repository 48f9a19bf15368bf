using System.Runtime.Serialization;
using Rendario.Stitching.Types;

namespace Rendario.Stitching.ServiceInterfaces
{
    /// <summary>
    /// Service response with a registration collection object.
    /// </summary>
    [DataContract]
    public class ImageRegistrationResults : ServiceResults
    {
        /// <summary>
        /// Gets or sets the TileSet.
        /// </summary>
        [DataMember]
        public TileSet TileSet { get; set; }

        /// <summary>
        /// Gets or sets the registrations derived from the operation.
        /// </summary>
        [DataMember]
        public TileRegistrationCollection Registrations { get; set; }
    }
}
