using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rendario.Stitching.Types;

namespace Rendario.Stitching.Algorithms.Alignment
{
    /// <summary>Registers a tile to its neighbors by correlating their overlapping borders.</summary>
    public class BorderOverlapAligner
    {
        /// <summary>The kind of image data, which selects what is correlated.</summary>
        public enum TypeOfImageDataType
        {
            /// <summary>Transmitted light: the intensity gradients are correlated.</summary>
            Brightfield,
            /// <summary>Emitted light: the intensities are correlated.</summary>
            Fluorescence
        }

        private readonly TypeOfImageDataType typeOfImageData;

        /// <summary>Creates an aligner for the kind of image data.</summary>
        public BorderOverlapAligner(TypeOfImageDataType typeOfImageData)
        {
            this.typeOfImageData = typeOfImageData;
        }

        /// <summary>Loads an image file as one luminance per pixel, indexed [x, y].</summary>
        public static double[,] LoadIntensities(string fileName)
        {
            using (var bitmap = (Bitmap)Image.FromFile(fileName))
            {
                var intensities = new double[bitmap.Width, bitmap.Height];
                for (var x = 0; x < bitmap.Width; x++)
                {
                    for (var y = 0; y < bitmap.Height; y++)
                    {
                        var color = bitmap.GetPixel(x, y);
                        intensities[x, y] = 0.299 * color.R + 0.587 * color.G + 0.114 * color.B;
                    }
                }

                return intensities;
            }
        }

        /// <summary>The image of the registration's neighbor, or null where there is none.</summary>
        public static TileSetImage GetNeighbor(TileSetImageCover images, TileRegistration registration)
        {
            var neighbor = registration.Neighbor;
            return images[registration.Column + (neighbor == AdjacentPosition.Right ? 1 : neighbor == AdjacentPosition.Left ? -1 : 0),
                registration.Row + (neighbor == AdjacentPosition.Bottom ? 1 : neighbor == AdjacentPosition.Top ? -1 : 0)];
        }

        /// <summary>Registers each tile to the neighbor that its registration names, where that neighbor exists.</summary>
        public TileRegistrationCollection Register(TileSet tileSet, IEnumerable<TileRegistration> registrations, Action<int, string> progress)
        {
            var results = new TileRegistrationCollection();
            results.AddRange(registrations.Where(r => GetNeighbor(tileSet.Images, r) != null));
            for (var i = 0; i < results.Count; i++)
            {
                Align(tileSet, results[i]);
                progress(100 * (i + 1) / results.Count, $"Registered {results[i].Column},{results[i].Row} to {results[i].Neighbor}");
            }

            return results;
        }

        /// <summary>Finds the offset, within half the nominal overlap of the nominal one, that correlates best.</summary>
        private void Align(TileSet tileSet, TileRegistration registration)
        {
            var tile = Load(tileSet.Images[registration.Column, registration.Row].FileName);
            var neighbor = Load(GetNeighbor(tileSet.Images, registration).FileName);
            var horizontal = registration.Neighbor == AdjacentPosition.Left || registration.Neighbor == AdjacentPosition.Right;
            var sign = registration.Neighbor == AdjacentPosition.Left || registration.Neighbor == AdjacentPosition.Top ? -1 : 1;
            var size = tile.GetLength(horizontal ? 0 : 1);
            var nominal = sign * (size - (int)Math.Round(tileSet.Overlap * size));
            var margin = (int)Math.Round(tileSet.Overlap * size / 2);
            registration.Correlation = double.NegativeInfinity;
            for (var dx = -margin; dx <= margin; dx++)
            {
                for (var dy = -margin; dy <= margin; dy++)
                {
                    int x = horizontal ? nominal + dx : dx, y = horizontal ? dy : nominal + dy;
                    var correlation = Correlate(tile, neighbor, x, y);
                    if (correlation > registration.Correlation)
                    {
                        registration.Correlation = correlation;
                        registration.OffsetX = x;
                        registration.OffsetY = y;
                    }
                }
            }
        }

        /// <summary>The normalized cross-correlation of the pixels that overlap when b lies at (dx, dy) from a.</summary>
        private static double Correlate(double[,] a, double[,] b, int dx, int dy)
        {
            double n = 0, sumA = 0, sumB = 0, sumAA = 0, sumBB = 0, sumAB = 0;
            for (var x = Math.Max(0, dx); x < Math.Min(a.GetLength(0), dx + b.GetLength(0)); x++)
            {
                for (var y = Math.Max(0, dy); y < Math.Min(a.GetLength(1), dy + b.GetLength(1)); y++)
                {
                    double u = a[x, y], v = b[x - dx, y - dy];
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

        /// <summary>The intensities of an image file, or for Brightfield their gradient magnitude.</summary>
        private double[,] Load(string fileName)
        {
            var intensities = LoadIntensities(fileName);
            if (typeOfImageData == TypeOfImageDataType.Fluorescence)
            {
                return intensities;
            }

            int width = intensities.GetLength(0), height = intensities.GetLength(1);
            var gradient = new double[width, height];
            for (var x = 0; x < width; x++)
            {
                for (var y = 0; y < height; y++)
                {
                    gradient[x, y] = Math.Abs(intensities[Math.Min(x + 1, width - 1), y] - intensities[x, y])
                        + Math.Abs(intensities[x, Math.Min(y + 1, height - 1)] - intensities[x, y]);
                }
            }

            return gradient;
        }
    }
}
