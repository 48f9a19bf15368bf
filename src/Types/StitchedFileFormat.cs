namespace Rendario.Stitching.Types
{
    /// <summary>File format of a stitched image.</summary>
    public enum StitchedFileFormat
    {
        /// <summary>TIFF with OME-XML metadata (.ome.tif).</summary>
        OMETiff,
        /// <summary>TIFF (.tif).</summary>
        Tiff,
        /// <summary>PNG (.png).</summary>
        Png,
        /// <summary>JPEG (.jpg).</summary>
        Jpeg
    }
}
