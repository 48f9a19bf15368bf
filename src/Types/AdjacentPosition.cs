/*
 * Direction of a neighbor. The order matters, because code indexes offset tables by it and tests
 * its parity.
 */
namespace Rendario.Stitching.Types
{
    public enum AdjacentPosition
    {
        Left,
        Top,
        Right,
        Bottom
    }
}
