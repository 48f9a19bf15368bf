/*
 * Output format; its position picks the file extension, and Png onward are written as bitmaps.
 */
namespace Rendario.Stitching.Types
{
    public enum StitchedFileFormat
    {
        OMETiff,
        Tiff,
        Png,
        Jpeg
    }
}
