/*
 * Builds stitched images from tiles whose positions are known and writes them to disk.
 * StitchImages first fills in missing tile positions through TilePositioner. For each channel, or
 * for one flattened channel of the tile set's own images, it calls Stitch to blend the tiles into
 * one byte grid and saves it as PNG, JPEG, plain TIFF or OME-TIFF. Stitch places each tile by its
 * position divided by the pixel size, sums weighted intensities, can crop to the area the border
 * tiles share, and resamples to the requested size. The OME path can draw a scale bar and records
 * options and a histogram in the image description.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security;
using BitMiracle.LibTiff.Classic;
using Rendario.Stitching.Algorithms.Alignment;
using Rendario.Stitching.ServiceInterfaces;
using Rendario.Stitching.Types;

namespace Rendario.Stitching.Algorithms
{
    public static class ImageStitcher
    {
        public static ImageStitchingResults StitchImages(TileSet tileSet, TileRegistrationCollection registrations, StitchedFileFormat format, StitchingOptions options, Action<int, string> progress)
        {
            // Only tiles lacking a position get one from the registrations; tiles that are already
            // placed keep theirs.
            if (tileSet.Images.Any(i => !i.IsPositionValid))
            {
                TilePositioner.CalculateTilePositions(tileSet, registrations, OptimizationOptions.InvalidPositionsOnly, progress);
            }

            // With no channels given, or with Flattened set, one output named Stitched is made
            // from the tile set's own images.
            var flattened = options.Flattened || !(options.Channels?.Count > 0);
            var channels = flattened ? new List<StitchingChannel> { new StitchingChannel { TileSetImageCover = tileSet.Images, TargetFilename = "Stitched" } } : options.Channels;
            var results = new ImageStitchingResults { Success = true, MultiTargetFilenames = flattened ? null : new List<string>() };
            foreach (var channel in channels)
            {
                var pixels = Stitch(tileSet, channel.TileSetImageCover, options, progress, out var pixelWidth, out var pixelHeight);
                // Each channel overwrites the reported size, so the results carry the size of the
                // last channel.
                int width = results.TargetImageWidth = pixels.GetLength(0), height = results.TargetImageHeight = pixels.GetLength(1);
                // The file goes into the folder of the channel's first image, and the format's
                // enum position picks the extension. The channel's TargetFilename is replaced by
                // this full path, which results.TargetFilename reports at the end.
                var file = channel.TargetFilename = Path.Combine(Path.GetDirectoryName(channel.TileSetImageCover[0].FileName), channel.TargetFilename + new[] { ".ome.tif", ".tif", ".png", ".jpg" }[(int)format]);
                results.MultiTargetFilenames?.Add(file);
                // PNG and JPEG write the grey values through a Bitmap and skip the scale bar, the
                // histogram and the TIFF writing.
                if (format >= StitchedFileFormat.Png)
                {
                    using (var bitmap = new Bitmap(width, height))
                    {
                        for (var i = 0; i < pixels.Length; i++)
                        {
                            var value = pixels[i % width, i / width];
                            bitmap.SetPixel(i % width, i / width, Color.FromArgb(value, value, value));
                        }

                        bitmap.Save(file, format == StitchedFileFormat.Png ? ImageFormat.Png : ImageFormat.Jpeg);
                    }

                    continue;
                }

                var ome = format == StitchedFileFormat.OMETiff;
                // The bar length is the largest of 5, 2 or 1 times a power of ten that fits in a
                // fifth of the image width in physical units, converted back to pixels. For width
                // 282 and pixel width 0.5, fifth is 28.2 and power is 10; 50 is too long and 20
                // fits, giving 40 pixels. Thickness is 282 / 50 = 5.
                var fifth = width * pixelWidth / 5;
                var power = Math.Pow(10, Math.Floor(Math.Log10(fifth)));
                int length = (int)(new[] { 5, 2, 1 }.Select(f => f * power).First(l => l <= fifth) / pixelWidth), thickness = Math.Max(1, height / 50);
                // The bar is white and is drawn only for OME-TIFF with EnableScaleBar, one
                // thickness in from the right and bottom edges.
                for (var i = 0; i < length * thickness && options.EnableScaleBar && ome; i++)
                {
                    pixels[width - thickness - length + i % length, height - 2 * thickness + i / length] = 255;
                }

                // The histogram is counted after the bar is drawn, so bar pixels fall in bin 255.
                var histogram = new int[256];
                foreach (var value in pixels)
                {
                    histogram[value]++;
                }

                using (var tiff = Tiff.Open(file, "w"))
                {
                    tiff.SetField(TiffTag.IMAGEWIDTH, width);
                    tiff.SetField(TiffTag.IMAGELENGTH, height);
                    tiff.SetField(TiffTag.BITSPERSAMPLE, 8);
                    tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
                    // FormattableString.Invariant keeps the physical sizes in invariant number
                    // format, and the channel name is XML-escaped. RealNumChannels is written only
                    // for flattened output, and the histogram only when asked for.
                    if (ome)
                    {
                        tiff.SetField(TiffTag.IMAGEDESCRIPTION, FormattableString.Invariant($"<OME xmlns='http://www.openmicroscopy.org/Schemas/OME/2016-06'><Image ID='Image:0'><Pixels ID='Pixels:0' DimensionOrder='XYCZT' Type='uint8' SizeX='{width}' SizeY='{height}' SizeC='1' SizeZ='1' SizeT='1' PhysicalSizeX='{pixelWidth}' PhysicalSizeY='{pixelHeight}'><Channel ID='Channel:0:0' Name='{SecurityElement.Escape(channel.ChannelParameters?.Name)}'/><TiffData/></Pixels></Image><StructuredAnnotations><MapAnnotation ID='Annotation:0'><Value>")
                            + $"<M K='AfterManualIntervention'>{options.AfterManualIntervention.ToString().ToLower()}</M>" + (flattened ? $"<M K='RealNumChannels'>{options.RealNumChannels}</M>" : "")
                            + (options.CalculateHistograms ? $"<M K='Histogram'>{string.Join(",", histogram)}</M>" : "") + "</Value></MapAnnotation></StructuredAnnotations></OME>");
                    }

                    // Writes one 8-bit scanline per row, taken column by column from the [x, y]
                    // grid.
                    for (var y = 0; y < height; y++)
                    {
                        tiff.WriteScanline(Enumerable.Range(0, width).Select(x => pixels[x, y]).ToArray(), y);
                    }
                }
            }

            results.TargetFilename = channels[0].TargetFilename;
            return results;
        }

        /// <summary>
        /// Returns a byte grid [x, y] of the stitched scene, and reports through out the physical
        /// size of one output pixel.
        /// </summary>
        private static byte[,] Stitch(TileSet tileSet, TileSetImageCover cover, StitchingOptions options, Action<int, string> progress, out double pixelWidth, out double pixelHeight)
        {
            // The origin is the smallest X and Y among all placed tiles of the tile set, so the
            // corner of the top-left-most tile lands at pixel 0, 0.
            var valid = tileSet.Images.Where(i => i.IsPositionValid).ToList();
            var tiles = new List<(TileSetImage Tile, double[,] Pixels, Rectangle Bounds)>();
            // Positions come from the tile set's tile with the same column and row; the channel
            // image only supplies pixels. Tiles without a valid position are left out.
            foreach (var image in cover.Where(i => tileSet.Images[i.Column, i.Row].IsPositionValid))
            {
                var tile = tileSet.Images[image.Column, image.Row];
                var intensities = BorderOverlapAligner.LoadIntensities(image.FileName);
                tiles.Add((tile, intensities, new Rectangle((int)Math.Round((tile.X - valid.Min(i => i.X)) / tileSet.PixelWidth), (int)Math.Round((tile.Y - valid.Min(i => i.Y)) / tileSet.PixelHeight), intensities.GetLength(0), intensities.GetLength(1))));
                progress(100 * tiles.Count / cover.Count, image.FileName);
            }

            // The mean of the per-tile mean intensities, used as the target for brightness
            // normalisation.
            var mean = tiles.Average(t => t.Pixels.Cast<double>().Average());
            var sum = new double[tiles.Max(t => t.Bounds.Right), tiles.Max(t => t.Bounds.Bottom)];
            var weight = new double[sum.GetLength(0), sum.GetLength(1)];
            foreach (var (tile, intensities, bounds) in tiles)
            {
                // With three tiles of mean 100 and one of mean 50, the overall mean is 87.5, so
                // the gains are 0.875 and 1.75.
                var gain = options.NormalizeBrightness ? mean / intensities.Cast<double>().Average() : 1;
                for (var i = 0; i < intensities.Length; i++)
                {
                    int x = i % bounds.Width, y = i / bounds.Width, left = bounds.X + x, top = bounds.Y + y;
                    // With blending, each pixel is weighted by its distance to the nearest tile
                    // edge plus one. On a 160-pixel tile, the edge gets 1 and the centre at x = y
                    // = 79 gets 80, so tile centres dominate overlaps. Without blending, sum and
                    // weight are overwritten, so the last tile in cover order wins.
                    var edge = options.EnableBlending ? Math.Min(Math.Min(x, bounds.Width - 1 - x), Math.Min(y, bounds.Height - 1 - y)) + 1 : 1;
                    sum[left, top] = (options.EnableBlending ? sum[left, top] : 0) + edge * gain * intensities[x, y];
                    weight[left, top] = (options.EnableBlending ? weight[left, top] : 0) + edge;
                }
            }

            // Cropping keeps the area covered on every side. Left is the largest left edge among
            // first-column tiles and top the largest top among first-row tiles. Right and bottom
            // are the smallest right and bottom edges of the last column and row. Each of those
            // columns and rows needs at least one placed tile.
            var crop = options.EnableCropping
                ? Rectangle.FromLTRB(tiles.Where(t => t.Tile.Column == 0).Max(t => t.Bounds.X), tiles.Where(t => t.Tile.Row == 0).Max(t => t.Bounds.Y),
                    tiles.Where(t => t.Tile.Column == tileSet.Columns - 1).Min(t => t.Bounds.Right), tiles.Where(t => t.Tile.Row == tileSet.Rows - 1).Min(t => t.Bounds.Bottom))
                : new Rectangle(0, 0, sum.GetLength(0), sum.GetLength(1));
            var larger = Math.Max(crop.Width, crop.Height);
            // CustomSize wins. Otherwise, a larger side above ImagePixelWidth is scaled down to
            // it, keeping the aspect ratio with integer division; 282 × 282 with 141 gives 141 ×
            // 141.
            var size = options.CustomSize ?? (options.ImagePixelWidth > 0 && larger > options.ImagePixelWidth
                ? new Size(crop.Width * options.ImagePixelWidth / larger, crop.Height * options.ImagePixelWidth / larger) : crop.Size);
            // The physical pixel size is the physical extent divided by the output pixel count.
            // The extent comes from the options, or from the crop times the pixel size.
            pixelWidth = (options.PhysicalWidth > 0 ? options.PhysicalWidth : crop.Width * (options.PixelWidth > 0 ? options.PixelWidth : tileSet.PixelWidth)) / size.Width;
            pixelHeight = (options.PhysicalHeight > 0 ? options.PhysicalHeight : crop.Height * (options.PixelHeight > 0 ? options.PixelHeight : tileSet.PixelHeight)) / size.Height;
            var pixels = new byte[size.Width, size.Height];
            for (var i = 0; i < pixels.Length; i++)
            {
                // Nearest-neighbour resampling: each output pixel maps to crop.X + x * crop.Width
                // / size.Width with integer division.
                int x = crop.X + i % size.Width * crop.Width / size.Width, y = crop.Y + i / size.Width * crop.Height / size.Height;
                // Pixels that no tile covered have weight 0 and become black. Values are capped at
                // 255 before rounding to a byte.
                pixels[i % size.Width, i / size.Width] = (byte)Math.Round(Math.Min(255, weight[x, y] > 0 ? sum[x, y] / weight[x, y] : 0));
            }

            return pixels;
        }
    }
}
