using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using Rendario.Stitching.Types;

namespace Rendario.Stitching.ServiceInterfaces
{
    /// <summary>
    /// Stitching options passed from client to Stitching service.
    /// </summary>
    [DataContract]
    public class StitchingOptions
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StitchingOptions"/> class.
        /// </summary>
        public StitchingOptions()
        {
            SetDefaults(default(StreamingContext));
        }

        [OnDeserializing]
        private void SetDefaults(StreamingContext context)
        {
            // Set defaults for server-side initialization
            EnableBlending = true;
            // Zero is written out although it is already the int default, so the pixel width needs
            // no explicit value from the client.
            ImagePixelWidth = 0;
        }

        /// <summary>
        /// Gets or sets a value indicating whether there was manual intervention of the images before stitching.
        /// This information is persisted in the OMETiff metadata when stitched.
        /// </summary>
        [DataMember]
        public bool AfterManualIntervention { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether alpha blending should be used in overlapping image areas.
        /// If false, the last image in each overlapping area will be copied into the result image when stitching.
        /// </summary>
        [DataMember]
        public bool EnableBlending { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether target image is cropped to where images overlap.
        /// </summary>
        [DataMember]
        public bool EnableCropping { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the scale bar in the target image should be shown,
        /// when stitching to an OMETiff format.
        /// </summary>
        [DataMember]
        public bool EnableScaleBar { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the images have different brightness levels.
        /// Because image registration is based on (only) the spatial relation/similarity between 2 images it is
        /// desireable for those input images to be normalized.
        /// This normalization does _not_ take place in the data that gets stored in the client data store.
        /// It does not alter the underlying image data in any way.
        /// </summary>
        [DataMember]
        public bool NormalizeBrightness { get; set; }

        /// <summary>
        /// Gets or sets the physical TileSet width of the stitched output image, in micrometers.
        /// </summary>
        [DataMember]
        public double PhysicalWidth { get; set; }

        /// <summary>
        /// Gets or sets the physical TileSet height of the stitched output image, in micrometers.
        /// </summary>
        [DataMember]
        public double PhysicalHeight { get; set; }

        /// <summary>
        /// Gets or sets the physical TileSet pixel width, in micrometers.
        /// </summary>
        [DataMember]
        public double PixelWidth { get; set; }

        /// <summary>
        /// Gets or sets the physical TileSet pixel height, in micrometers.
        /// </summary>
        [DataMember]
        public double PixelHeight { get; set; }

        /// <summary>
        /// Gets or sets the resolution at which the stitched image should be generated in pixels.
        /// This limits the number of pixels in only the larger dimension and the smaller dimension
        /// is then scaled based on the aspect ratio.
        /// </summary>
        [DataMember]
        public int ImagePixelWidth { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether multi-channel image are to be flattened to a single channel.
        /// </summary>
        [DataMember]
        public bool Flattened { get; set; }
        
        /// <summary>
        /// Gets or sets the list of individual channels' stitching properties. Used when Flattened == false.
        /// </summary>
        [DataMember]
        public List<StitchingChannel> Channels { get; set; }

        /// <summary>
        /// Gets or sets the real number of channels. Used when Flattened == true.
        /// </summary>
        [DataMember]
        public int RealNumChannels { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the operation should compute histograms for the stitched data.
        /// </summary>
        /// <value>
        ///   <c>true</c> if calculate histograms; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool CalculateHistograms { get; set; }

        /// <summary>
        /// Gets or sets the  size of the custom.
        /// </summary>
        /// <value>
        /// The size of the custom.
        /// </value>
        [DataMember]
        public Size? CustomSize { get; set; }      
    }
}
