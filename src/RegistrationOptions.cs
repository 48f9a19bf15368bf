using Rendario.Stitching.Algorithms.Alignment;

namespace Rendario.Stitching.ServiceInterfaces
{
    /// <summary>
    /// Options for image registration. These are client -> server properties.
    /// </summary>
    public class RegistrationOptions
    {
        /// <summary>
        /// Gets or sets the type of the image data.
        /// </summary>
        /// <value>
        /// The type of the image data.
        /// </value>
        public BorderOverlapAligner.TypeOfImageDataType TypeOfImageData { get; set; }
    }
}
