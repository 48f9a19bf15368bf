namespace Rendario.Stitching.Algorithms
{
    /// <summary>State of the stitch manager.</summary>
    public enum StitchManagerState
    {
        /// <summary>No operation runs.</summary>
        Idle,
        /// <summary>Registering images.</summary>
        Registering,
        /// <summary>Calculating tile positions.</summary>
        Positioning,
        /// <summary>Optimizing tile positions.</summary>
        Optimizing,
        /// <summary>Stitching images.</summary>
        Stitching,
        /// <summary>The last operation was aborted.</summary>
        Aborted,
        /// <summary>The last operation failed.</summary>
        Error
    }
}
