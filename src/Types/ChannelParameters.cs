using System.Runtime.Serialization;

namespace Rendario.Stitching.Types
{
    /// <summary>Parameters of an image channel.</summary>
    [DataContract]
    public class ChannelParameters
    {
        /// <summary>The channel's name.</summary>
        [DataMember]
        public string Name { get; set; }
    }
}
