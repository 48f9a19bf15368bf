using System.Runtime.Serialization;

using Rendario.Stitching.Types;

namespace Rendario.Stitching.ServiceInterfaces
{
    /// <summary>
    /// Base class for service operation responses.
    /// </summary>
    [DataContract]
    public abstract class ServiceResults
    {
        /// <summary>
        /// Gets or sets the operation result state.
        /// </summary>
        [DataMember]
        public TileSetWorkerResults OperationResults { get; set; }
    }
}
