using System.Runtime.Serialization;
using Rendario.Stitching.Types;

namespace Rendario.Stitching.ServiceInterfaces
{
    /// <summary>
    /// Input image information used for stitching operations
    /// </summary>
    [DataContract]
    public class StitchingChannel
    {
        /// <summary>
        /// For given channel, the a TileSetImage for every row/column position in the TileSet.
        /// </summary>
        [DataMember]
        public TileSetImageCover TileSetImageCover { get; set; }

        /// <summary>
        /// The basename of line file to be associated with the stitched output files.
        /// When the Line file is specified in the StitchImages method, this channel's file
        /// name is overridden with the name of the stitched output file.
        /// </summary>
        [DataMember]
        public string TargetFilename { get; set; }

        /// <summary>
        /// For given the input file, the channel parameter for that channel.
        /// </summary>
        [DataMember]
        public ChannelParameters ChannelParameters { get; set; }

    }
}
