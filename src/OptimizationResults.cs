using System.Runtime.Serialization;
using Rendario.Stitching.Types;

namespace Rendario.Stitching.ServiceInterfaces
{
    /// <summary>
    /// Results from an optimization call.
    /// </summary>
	[DataContract]
    public class OptimizationResults : ServiceResults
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
