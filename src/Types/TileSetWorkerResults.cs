namespace Rendario.Stitching.Types
{
    /// <summary>Outcome of an operation.</summary>
    public enum TileSetWorkerResults
    {
        /// <summary>Completed.</summary>
        Success,
        /// <summary>Ended by an error.</summary>
        Failed,
        /// <summary>Ended by an abort.</summary>
        Aborted
    }
}
