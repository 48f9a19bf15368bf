/*
 * Channel metadata; Name is written escaped into the OME-TIFF channel element.
 */
using System.Runtime.Serialization;

namespace Rendario.Stitching.Types
{
    [DataContract]
    public class ChannelParameters
    {
        [DataMember]
        public string Name { get; set; }
    }
}
