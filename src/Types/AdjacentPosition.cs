namespace Rendario.Stitching.Types
{
    /// <summary>A neighbor of a tile.</summary>
    public enum AdjacentPosition
    {
        /// <summary>Column - 1.</summary>
        Left,
        /// <summary>Row - 1.</summary>
        Top,
        /// <summary>Column + 1.</summary>
        Right,
        /// <summary>Row + 1.</summary>
        Bottom
    }
}
