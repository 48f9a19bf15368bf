using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Rendario.Stitching.Types;

namespace Rendario.Stitching.Tests
{
    public static class Tiles
    {
        public const int Size = 160;

        public static readonly byte[,] Scene = new byte[Size * 4, Size * 4];

        static Tiles()
        {
            var random = new Random(1);
            for (var x = 0; x < Size * 4; x++)
            {
                for (var y = 0; y < Size * 4; y++)
                {
                    Scene[x, y] = (byte)random.Next(200);
                }
            }
        }

        public static Point Position(int column, int row) => new Point(column * 120 + 3 * row - column % 2, row * 120 + 2 * column);

        // Cuts the scene into overlapping PNG tiles a few pixels off the nominal overlap, at their true positions.
        public static TileSet Cut(int columns, int rows, double lastTileGain = 1)
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            var tileSet = new TileSet { Columns = columns, Rows = rows, Overlap = 0.25, PixelWidth = 0.5, PixelHeight = 0.5, Images = new TileSetImageCover() };
            for (var row = 0; row < rows; row++)
            {
                for (var column = 0; column < columns; column++)
                {
                    var position = Position(column, row);
                    var gain = column == columns - 1 && row == rows - 1 ? lastTileGain : 1;
                    var file = Path.Combine(folder, $"{column}_{row}.png");
                    using (var bitmap = new Bitmap(Size, Size))
                    {
                        for (var x = 0; x < Size; x++)
                        {
                            for (var y = 0; y < Size; y++)
                            {
                                var value = (int)(Scene[position.X + x, position.Y + y] * gain);
                                bitmap.SetPixel(x, y, Color.FromArgb(value, value, value));
                            }
                        }

                        bitmap.Save(file, ImageFormat.Png);
                    }

                    tileSet.Images.Add(new TileSetImage { Column = column, Row = row, FileName = file, X = position.X * 0.5, Y = position.Y * 0.5, IsPositionValid = true });
                }
            }

            return tileSet;
        }
    }
}
