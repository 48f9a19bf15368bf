namespace Rendario.Stitching.Algorithms.Alignment
{
    /// <summary>Registers a tile to its neighbors by correlating their overlapping borders.</summary>
    public class BorderOverlapAligner
    {
        /// <summary>The kind of image data, which selects what is correlated.</summary>
        public enum TypeOfImageDataType
        {
            /// <summary>Transmitted light: the intensity gradients are correlated.</summary>
            Brightfield,
            /// <summary>Emitted light: the intensities are correlated.</summary>
            Fluorescence
        }
    }
}
