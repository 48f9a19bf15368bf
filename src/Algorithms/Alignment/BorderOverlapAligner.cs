/*
 * Finds, for each pair of adjacent tiles, the pixel offset at which their overlapping borders
 * match best. Register makes one TileRegistration per tile and existing neighbor, loads both
 * images as grey intensity grids, and scans a window of candidate offsets around the nominal
 * overlap. Each offset is scored by the Pearson correlation of Value, which is the raw intensity
 * for fluorescence and a gradient magnitude for brightfield. New results then replace any stored
 * registrations that join the same two tiles.
 */
using System;
using System.Drawing;
using System.Linq;
using Rendario.Stitching.Types;

namespace Rendario.Stitching.Algorithms.Alignment
{
    public class BorderOverlapAligner
    {
        public enum TypeOfImageDataType
        {
            Brightfield,
            Fluorescence
        }

        /// <summary>
        /// Chooses in Value whether correlation compares raw intensities or local gradients.
        /// </summary>
        private readonly TypeOfImageDataType typeOfImageData;

        public BorderOverlapAligner(TypeOfImageDataType typeOfImageData)
        {
            this.typeOfImageData = typeOfImageData;
        }

        /// <summary>
        /// Returns an [x, y] grid of luma 0.299 R + 0.587 G + 0.114 B, so 8-bit channels give
        /// values from 0 to 255. The flat index i walks row by row, with x = i % width and y = i /
        /// width.
        /// </summary>
        public static double[,] LoadIntensities(string fileName)
        {
            using (var bitmap = (Bitmap)Image.FromFile(fileName))
            {
                var width = bitmap.Width;
                var intensities = new double[width, bitmap.Height];
                for (var i = 0; i < intensities.Length; i++)
                {
                    var color = bitmap.GetPixel(i % width, i / width);
                    intensities[i % width, i / width] = 0.299 * color.R + 0.587 * color.G + 0.114 * color.B;
                }

                return intensities;
            }
        }

        /// <summary>
        /// Looks up the tile one step away in the direction of registration.Neighbor. Left and
        /// Right change the column by -1 and +1, and Top and Bottom change the row. The indexer
        /// gives null when no tile has that column and row.
        /// </summary>
        public static TileSetImage GetNeighbor(TileSetImageCover images, TileRegistration registration)
        {
            return images[registration.Column + new[] { -1, 0, 1, 0 }[(int)registration.Neighbor], registration.Row + new[] { 0, -1, 0, 1 }[(int)registration.Neighbor]];
        }

        public TileRegistrationCollection Register(TileSet tileSet, TileRegistrationCollection existing, TileSetImage[] images, AdjacentPosition[] neighbors, Action<int, string> progress)
        {
            // Makes one candidate per image and requested direction, and drops it when no tile
            // lies there, so edge tiles get fewer registrations.
            var results = images.SelectMany(i => neighbors.Select(n => new TileRegistration { Column = i.Column, Row = i.Row, Neighbor = n }))
                .Where(r => GetNeighbor(tileSet.Images, r) != null).ToList();
            foreach (var registration in results)
            {
                var tile = LoadIntensities(tileSet.Images[registration.Column, registration.Row].FileName);
                var neighbor = LoadIntensities(GetNeighbor(tileSet.Images, registration).FileName);
                // Even enum values are Left and Right, so the search runs along x; for Top and
                // Bottom it runs along y.
                var horizontal = (int)registration.Neighbor % 2 == 0;
                var size = tile.GetLength(horizontal ? 0 : 1);
                // With size 160 and Overlap 0.25 the overlap is 40 pixels, so nominal is 120 for
                // Right or Bottom and -120 for Left or Top. Margin is 20, so 41 × 41 offsets are
                // tried: 100 to 140 along and -20 to 20 across.
                var nominal = (registration.Neighbor < AdjacentPosition.Right ? -1 : 1) * (size - (int)Math.Round(tileSet.Overlap * size));
                var margin = (int)Math.Round(tileSet.Overlap * size / 2);
                // Starting at negative infinity lets the first finite score win. NaN scores never
                // pass the strict comparison, and ties keep the earlier offset.
                registration.Correlation = double.NegativeInfinity;
                for (var along = nominal - margin; along <= nominal + margin; along++)
                {
                    for (var across = -margin; across <= margin; across++)
                    {
                        int x = horizontal ? along : across, y = horizontal ? across : along;
                        var correlation = Correlate(tile, neighbor, x, y);
                        if (correlation > registration.Correlation)
                        {
                            registration.Correlation = correlation;
                            registration.OffsetX = x;
                            registration.OffsetY = y;
                        }
                    }
                }

                // The progress callback may throw to stop the run, and it is called only after
                // each finished registration.
                progress(100 * (results.IndexOf(registration) + 1) / results.Count, $"{registration.Column},{registration.Row}");
            }

            // pair gives both tiles of a registration, so a Left registration of one tile and a
            // Right registration of its neighbor count as the same pair.
            Func<TileRegistration, TileSetImage[]> pair = r => new[] { tileSet.Images[r.Column, r.Row], GetNeighbor(tileSet.Images, r) };
            var merged = new TileRegistrationCollection();
            // An existing registration is kept only when no new result joins the same two tiles.
            // When existing is null, the still-empty merged list is used and nothing is kept. Kept
            // entries come first and new results last.
            merged.AddRange((existing ?? merged).Where(e => !results.Any(r => !pair(r).Except(pair(e)).Any())).ToList());
            merged.AddRange(results);
            return merged;
        }

        /// <summary>
        /// Computes the Pearson correlation over the overlap where a[x, y] lies over b[x - dx, y -
        /// dy], so dx, dy is b's origin in a's pixels. An empty overlap makes n zero and the result
        /// NaN.
        /// </summary>
        private double Correlate(double[,] a, double[,] b, int dx, int dy)
        {
            double n = 0, sumA = 0, sumB = 0, sumAA = 0, sumBB = 0, sumAB = 0;
            for (var x = Math.Max(0, dx); x < Math.Min(a.GetLength(0), dx + b.GetLength(0)); x++)
            {
                for (var y = Math.Max(0, dy); y < Math.Min(a.GetLength(1), dy + b.GetLength(1)); y++)
                {
                    double u = Value(a, x, y), v = Value(b, x - dx, y - dy);
                    n++;
                    sumA += u;
                    sumB += v;
                    sumAA += u * u;
                    sumBB += v * v;
                    sumAB += u * v;
                }
            }

            return (sumAB - sumA * sumB / n) / Math.Sqrt((sumAA - sumA * sumA / n) * (sumBB - sumB * sumB / n));
        }

        /// <summary>
        /// Brightfield uses |right - here| + |below - here|. At the last column or row the index is
        /// clamped, so that term is zero.
        /// </summary>
        private double Value(double[,] a, int x, int y)
        {
            return typeOfImageData == TypeOfImageDataType.Fluorescence ? a[x, y]
                : Math.Abs(a[Math.Min(x + 1, a.GetLength(0) - 1), y] - a[x, y]) + Math.Abs(a[x, Math.Min(y + 1, a.GetLength(1) - 1)] - a[x, y]);
        }
    }
}
