/*
 * Turns pairwise registration offsets into absolute tile positions and then refines them.
 * CalculateTilePositions grows the set of placed tiles outward from an anchor, always following
 * the highest-correlation registration that joins a placed and an unplaced tile. OptimizeTileSet
 * then moves each linked tile, pass after pass, to the average of the positions its registrations
 * imply. Finally it rewrites the offsets to match those positions.
 */
using System;
using System.Linq;
using Rendario.Stitching.Algorithms.Alignment;
using Rendario.Stitching.ServiceInterfaces;
using Rendario.Stitching.Types;

namespace Rendario.Stitching.Algorithms
{
    public static class TilePositioner
    {
        public static TileSet CalculateTilePositions(TileSet tileSet, TileRegistrationCollection registrations, OptimizationOptions options, Action<int, string> progress)
        {
            var images = tileSet.Images;
            // Unless only invalid positions are to be filled, every tile is marked unplaced and
            // placed again.
            images.ForEach(i => i.IsPositionValid &= options == OptimizationOptions.InvalidPositionsOnly);
            // When nothing is placed, tile 0, 0 becomes the anchor and keeps its X and Y.
            images[0, 0].IsPositionValid |= !images.Any(i => i.IsPositionValid);
            // Links with a missing tile are dropped, and the descending order lets First below
            // take the best-matching link.
            var links = registrations.OrderByDescending(r => r.Correlation).Select(r => (r, Tile: images[r.Column, r.Row], Neighbor: BorderOverlapAligner.GetNeighbor(images, r)))
                .Where(l => l.Tile != null && l.Neighbor != null).ToList();
            // Each step places one tile, so the loop ends; tiles with no chain of links to a
            // placed tile stay invalid. For example, with all tiles at 7, 7 and pixel size 0.5, a
            // top-scoring Right offset of 100 puts tile 1, 0 at X = 7 + 100 × 0.5 = 57.
            while (links.Any(l => l.Tile.IsPositionValid != l.Neighbor.IsPositionValid))
            {
                var (registration, tile, neighbor) = links.First(l => l.Tile.IsPositionValid != l.Neighbor.IsPositionValid);
                // Offsets point from a tile to its neighbor, so placing the registration's own
                // tile from its neighbor subtracts them.
                var (from, to, sign) = tile.IsPositionValid ? (tile, neighbor, 1) : (neighbor, tile, -1);
                to.X = from.X + sign * registration.OffsetX * tileSet.PixelWidth;
                to.Y = from.Y + sign * registration.OffsetY * tileSet.PixelHeight;
                to.IsPositionValid = true;
                progress(100 * images.Count(i => i.IsPositionValid) / images.Count, $"{to.Column},{to.Row}");
            }

            return tileSet;
        }

        public static TileRegistrationCollection OptimizeTileSet(TileSet tileSet, TileRegistrationCollection registrations, int numberOfPasses, Action<int, string> progress)
        {
            // Only registrations with both tiles placed take part.
            var links = registrations.Select(r => (r, Tile: tileSet.Images[r.Column, r.Row], Neighbor: BorderOverlapAligner.GetNeighbor(tileSet.Images, r)))
                .Where(l => l.Tile?.IsPositionValid == true && l.Neighbor?.IsPositionValid == true).ToList();
            for (var pass = 1; pass <= numberOfPasses; pass++)
            {
                // Tile 0, 0 stays fixed as the anchor. Positions are updated in place, so later
                // tiles in a pass already see earlier moves.
                foreach (var image in tileSet.Images.Where(i => i != tileSet.Images[0, 0] && links.Any(l => l.Tile == i || l.Neighbor == i)))
                {
                    var estimates = links.Where(l => l.Tile == image || l.Neighbor == image)
                        .Select(l => l.Tile == image ? (X: l.Neighbor.X - l.r.OffsetX * tileSet.PixelWidth, Y: l.Neighbor.Y - l.r.OffsetY * tileSet.PixelHeight)
                            : (X: l.Tile.X + l.r.OffsetX * tileSet.PixelWidth, Y: l.Tile.Y + l.r.OffsetY * tileSet.PixelHeight)).ToList();
                    image.X = estimates.Average(e => e.X);
                    image.Y = estimates.Average(e => e.Y);
                }

                progress(100 * pass / numberOfPasses, $"Pass {pass}");
            }

            // Offsets are rewritten from the final positions, so offsets of 100 and 104 that
            // conflict around a loop become consistent values such as 101 and 103. Registrations
            // outside links keep theirs, and the same collection is returned.
            foreach (var (registration, tile, neighbor) in links)
            {
                registration.OffsetX = (neighbor.X - tile.X) / tileSet.PixelWidth;
                registration.OffsetY = (neighbor.Y - tile.Y) / tileSet.PixelHeight;
            }

            return registrations;
        }
    }
}
