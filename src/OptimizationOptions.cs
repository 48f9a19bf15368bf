/*
 * Selects which tiles a position calculation covers, passed to CalculateTilePositions.
 */
namespace Rendario.Stitching.ServiceInterfaces
{
    public enum OptimizationOptions
    {
        AllTiles,
        InvalidPositionsOnly
    }
}
