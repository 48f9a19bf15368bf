/*
 * Outcome of an operation; its order maps it to the reported end state.
 */
namespace Rendario.Stitching.Types
{
    public enum TileSetWorkerResults
    {
        Success,
        Failed,
        Aborted
    }
}
