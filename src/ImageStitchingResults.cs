using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Rendario.Stitching.ServiceInterfaces
{
    /// <summary>
    /// Service response with stitched image results.
    /// </summary>
	[DataContract]
    public class ImageStitchingResults : ServiceResults
    {
        /// <summary>
        /// Gets or sets a value indicating whether operation was successful.
        /// </summary>
        [DataMember]
        public bool Success { get; set; }

        /// <summary>
        /// Gets or sets the name of the stitched output file.
        /// </summary>
        [DataMember]
        public string TargetFilename { get; set; }

        /// <summary>
        /// Gets or sets the names of the individual stitched channels files.
        /// </summary>
        /// <value>
        /// The multi target filenames.
        /// </value>
        [DataMember]
        public IList<string> MultiTargetFilenames { get; set; }
  
        /// <summary>
        /// Gets or sets the height of the output image.
        /// </summary>
        [DataMember]
        public int TargetImageHeight { get; set; }

        /// <summary>
        /// Gets or sets the width of the output image.
        /// </summary>
        [DataMember]
        public int TargetImageWidth { get; set; }
    }
}
