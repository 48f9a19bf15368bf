/*
 * Runs the service end to end over a local TCP endpoint, with the test class itself acting as the
 * duplex callback. Each test opens a host on a fresh port, starts an operation through Run, and
 * waits until StateChanged reports an end state. The completion callbacks keep the last results
 * for Run to return. Cut builds a 2 × 2 tile set by cutting 160-pixel tiles out of the Scene
 * pattern at known offsets, so registration, positioning and stitching results can be checked with
 * exact numbers.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading;
using System.Xml;
using BitMiracle.LibTiff.Classic;
using Rendario.Stitching.Algorithms;
using Rendario.Stitching.Service;
using Rendario.Stitching.ServiceInterfaces;
using Rendario.Stitching.Types;
using Xunit;

namespace Rendario.Stitching.Tests
{
    /// <summary>
    /// Callbacks run on service threads instead of a captured context, so they arrive while Run
    /// spins on the test thread.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    public class StitchingServiceTests : IStitchingServiceCallback
    {
        /// <summary>
        /// Incremented atomically so that each test instance gets its own port.
        /// </summary>
        private static int port = 18733;
        private readonly IStitchingService service;
        /// <summary>
        /// Volatile because StateChanged writes it on a callback thread while Run polls it.
        /// </summary>
        private volatile string ending;
        private ServiceResults results;

        public StitchingServiceTests()
        {
            var address = $"net.tcp://localhost:{Interlocked.Increment(ref port)}/Rendario.Stitching";
            Program.Open(address);
            service = new DuplexChannelFactory<IStitchingService>(new InstanceContext(this), new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }

        [Fact]
        public void PingAnswersAndQuitEndsTheProgram()
        {
            // Main listens on its own address but waits on the static event, so a Quit sent
            // through the test's host still ends it.
            var main = new Thread(() => Program.Main(new[] { "net.tcp://localhost:18700/Quit" }));
            main.Start();
            Assert.True(service.Ping());
            service.Quit();
            Assert.True(main.Join(30000));
        }

        [Fact]
        public void DeserializedStitchingOptionsGetTheDefaults()
        {
            // DataContractSerializer does not run constructors, so this checks that EnableBlending
            // still comes out true from XML with no members.
            var xml = XmlReader.Create(new StringReader("<StitchingOptions xmlns='http://schemas.datacontract.org/2004/07/Rendario.Stitching.ServiceInterfaces'/>"));
            Assert.True(((StitchingOptions)new DataContractSerializer(typeof(StitchingOptions)).ReadObject(xml)).EnableBlending);
        }

        [Fact]
        public void RegistrationFindsTheOffsetsReplacesPairsAndStops()
        {
            var tileSet = Cut();
            var options = new RegistrationOptions();
            var all = Run<ImageRegistrationResults>(s => s.RegisterAllImages(tileSet, options)).Registrations;
            // Tile 1, 0 lies 119 right and 2 down from tile 0, 0, and each lower tile lies 3 right
            // and 120 down from the one above. So Right registrations find 119, 2, Bottom ones
            // find 3, 120, and exact pixel matches score 1.
            Assert.All(all, r => Assert.Equal(new double[] { r.Neighbor == AdjacentPosition.Right ? 119 : 3, r.Neighbor == AdjacentPosition.Right ? 2 : 120, 1 }, new[] { r.OffsetX, r.OffsetY, Math.Round(r.Correlation, 1) }));
            // Registrations come out in image order, Right before Bottom: 0, 0 Right; 0, 0 Bottom;
            // 1, 0 Bottom; 0, 1 Right. Marking entries 0 and 2 shows which ones survive the merge.
            all[0].Correlation = all[2].Correlation = -5;
            var one = Run<ImageRegistrationResults>(s => s.RegisterSingleImage(tileSet, all, 1, 1, new[] { AdjacentPosition.Top }, options)).Registrations;
            // Registering 1, 1 towards Top joins the same pair as 1, 0 Bottom. That entry is
            // replaced by one with offset -3, -120, while entry 0 keeps its -5.
            Assert.Equal(new double[] { 4, 1, -3, -120 }, new[] { one.Count, one.Count(r => r.Correlation == -5), one.Last().OffsetX, one.Last().OffsetY });
            // With all directions, tile 1, 1 has only Left and Top neighbors.
            Assert.Equal(2, Run<ImageRegistrationResults>(s => s.RegisterSingleImage(tileSet, null, 1, 1, null, options)).Registrations.Count);
            // Aborting right after starting stops the run at the first progress report, giving
            // Aborted results and end state with no error text.
            Run<ImageRegistrationResults>(s => { s.RegisterAllImages(tileSet, options); s.AbortCurrentOperation(); });
            Assert.Equal("Aborted Aborted ", ending);
            // A missing file makes loading throw, and the expected error text is that path.
            tileSet.Images[3].FileName += "x";
            Run<ImageRegistrationResults>(s => s.RegisterAllImages(tileSet, options));
            Assert.Equal("Failed Error " + tileSet.Images[3].FileName, ending);
        }

        [Fact]
        public void PositionsAreCalculatedOptimizedAndLogged()
        {
            var registrations = new TileRegistrationCollection();
            // Two paths from 0, 0 to 1, 1 disagree: Right then Bottom gives 100 pixels across,
            // while Bottom then Right gives 104. Correlations from 4 down to 1 fix the order in
            // which links are followed.
            foreach (var (column, row, neighbor, x, y) in new[] { (0, 0, AdjacentPosition.Right, 100, 0), (0, 0, AdjacentPosition.Bottom, 0, 80), (1, 0, AdjacentPosition.Bottom, 0, 80), (0, 1, AdjacentPosition.Right, 104, 0) })
            {
                registrations.Add(new TileRegistration { Column = column, Row = row, Neighbor = neighbor, OffsetX = x, OffsetY = y, Correlation = 4 - registrations.Count });
            }

            var tileSet = new TileSet { PixelWidth = 0.5, PixelHeight = 0.5, Images = new TileSetImageCover() };
            // Five tiles; the one at column 0, row 2 has no registrations and stays unplaced,
            // hence the count of 4.
            tileSet.Images.AddRange(Enumerable.Range(0, 5).Select(i => new TileSetImage { Column = i % 2, Row = i / 2, X = 7, Y = 7 }));
            var folder = Path.GetTempPath() + Guid.NewGuid();
            service.InitLogging(folder, "{0:yyyyMMdd}.log");
            tileSet = Run<PositioningResults>(s => s.CalculateTilePositions(tileSet, registrations, OptimizationOptions.AllTiles)).TileSet;
            // From the anchor at 7, 7 with pixel size 0.5, 100 pixels right gives X 57 and 80
            // pixels down gives Y 47.
            Assert.Equal(new double[] { 7, 7, 57, 7, 7, 47, 57, 47, 4 }, tileSet.Images.Take(4).SelectMany(i => new[] { i.X, i.Y }).Append(tileSet.Images.Count(i => i.IsPositionValid)));
            service.SetLogLocation(folder + "/b");
            tileSet.Images[1, 0].X = 107;
            // Tile 1, 0 is moved and stays placed, so 0, 0 and 0, 1 are placed again from it: 0, 0
            // gets 107 - 50 = 57.
            tileSet.Images[0, 0].IsPositionValid = tileSet.Images[0, 1].IsPositionValid = false;
            tileSet = Run<PositioningResults>(s => s.CalculateTilePositions(tileSet, registrations, OptimizationOptions.InvalidPositionsOnly)).TileSet;
            Assert.Equal(new double[] { 57, 107, 57, 57 }, tileSet.Images.Take(4).Select(i => i.X));
            var optimized = Run<OptimizationResults>(s => s.OptimizeTileSet(tileSet, registrations, 100));
            // Averaging spreads the 4-pixel conflict, so the Right offsets become 101 and 103 and
            // the Bottom ones -1 and 1, with 0, 0 held at 57.
            Assert.Equal(new[] { 57, 107.5, 56.5, 108, 101, -1, 1, 103 }, optimized.TileSet.Images.Take(4).Select(i => i.X).Concat(optimized.Registrations.Select(r => r.OffsetX)).Select(x => Math.Round(x, 3)));
            // Each operation logs a start line and an end line. One positioning went to the first
            // folder; the second positioning and the optimisation went to the second.
            Assert.Equal(new[] { 2, 4 }, new[] { folder, folder + "/b" }.Select(f => File.ReadAllLines($"{f}/{DateTime.Now:yyyyMMdd}.log").Count(l => l.EndsWith("started") || l.EndsWith("ended: Success "))));
        }

        [Fact]
        public void StitchingGivesTheSceneBackAsTheOptionsSay()
        {
            // Tile 1, 1 is cut at half brightness so blending and normalisation have something to
            // even out.
            var tileSet = Cut(0.5);
            // Without CustomSize the output is PNG, so pixel values come back exact; with it JPEG
            // is used and only the size is checked.
            Func<StitchingOptions, Bitmap> stitch = o => new Bitmap(Run<ImageStitchingResults>(s => s.StitchImages(tileSet, null, o.CustomSize == null ? StitchedFileFormat.Png : StitchedFileFormat.Jpeg, o)).TargetFilename);
            var blended = stitch(new StitchingOptions());
            // Up to 114 on the diagonal, only tile 0, 0 covers the scene, so values come back
            // unchanged.
            Assert.All(Enumerable.Range(5, 110), i => Assert.Equal(Scene(i, i), blended.GetPixel(i, i).R));
            // At 125, 125 all four tiles overlap, so blending lands between the dark tile's value
            // and the full one. Without blending, the last tile wins, and that is the dark one.
            Assert.InRange(blended.GetPixel(125, 125).R, Scene(125, 125) / 2 + 1, Scene(125, 125) - 1);
            Assert.Equal(Scene(125, 125) / 2, stitch(new StitchingOptions { EnableBlending = false }).GetPixel(125, 125).R);
            var even = stitch(new StitchingOptions { EnableBlending = false, NormalizeBrightness = true });
            // Normalisation should bring the region covered only by the dark tile close to the
            // brightness of the region covered only by tile 0, 0.
            Assert.InRange(Enumerable.Range(170, 100).Average(i => even.GetPixel(i, i).R) / Enumerable.Range(10, 100).Average(i => even.GetPixel(i, i).R), 0.9, 1.1);
            var sized = new[] { blended, stitch(new StitchingOptions { EnableCropping = true }), stitch(new StitchingOptions { ImagePixelWidth = 141 }), stitch(new StitchingOptions { CustomSize = new Size(50, 40) }) };
            // Tile 1, 1 ends at 122 + 160 = 282. Cropping to the area all border tiles cover gives
            // 3 to 279 across and 2 to 280 down.
            Assert.Equal(new[] { new Size(282, 282), new Size(276, 278), new Size(141, 141), new Size(50, 40) }, sized.Select(b => b.Size));
            var options = new StitchingOptions { AfterManualIntervention = true, CalculateHistograms = true, EnableScaleBar = true };
            options.Channels = new[] { "DAPI", "FITC" }.Select(name => new StitchingChannel { TileSetImageCover = tileSet.Images, TargetFilename = name, ChannelParameters = new ChannelParameters { Name = name } }).ToList();
            foreach (var file in Run<ImageStitchingResults>(s => s.StitchImages(tileSet, null, StitchedFileFormat.OMETiff, options)).MultiTargetFilenames)
            {
                var xml = Tiff.Open(file, "r").GetField(TiffTag.IMAGEDESCRIPTION)[0].ToString();
                // The channel name is the four characters before ".ome.tif" in the file name.
                Assert.Contains($"PhysicalSizeX='0.5' PhysicalSizeY='0.5'><Channel ID='Channel:0:0' Name='{file.Substring(file.Length - 12, 4)}'", xml);
                // The histogram is 255 counts followed by 200. Scene values never exceed 127, so
                // only the 40 × 5 scale bar pixels reach 255.
                Assert.Matches("<M K='AfterManualIntervention'>true</M><M K='Histogram'>[0-9]+(,[0-9]+){254},200</M>", xml);
            }
        }

        void IStitchingServiceCallback.ProgressChanged(int progressPercentage, string statusMessage)
        {
        }

        void IStitchingServiceCallback.StateChanged(StitchManagerState state, string lastException, string statusMessage)
        {
            // Idle, Aborted and Error end an operation; ending records the results, state and
            // error text for Run to see.
            if (state == StitchManagerState.Idle || state >= StitchManagerState.Aborted)
            {
                ending = $"{results.OperationResults} {state} {lastException}";
            }
        }

        void IStitchingServiceCallback.RegistrationCompleted(ImageRegistrationResults results) => this.results = results;

        void IStitchingServiceCallback.PositionCalculationCompleted(PositioningResults results) => this.results = results;

        void IStitchingServiceCallback.OptimizationCompleted(OptimizationResults results) => this.results = results;

        void IStitchingServiceCallback.StitchingCompleted(ImageStitchingResults results) => this.results = results;

        /// <summary>
        /// Gives a repeatable value from 0 to 127 for any pixel, since the unsigned product is
        /// shifted right by 25 bits.
        /// </summary>
        private static int Scene(int x, int y) => (int)((uint)(x * 73856093 ^ y * 19349663) * 2654435761u >> 25);

        /// <summary>
        /// Tile lefts are column * 120 + 3 * row - column % 2 and tops are row * 120 + 2 * column.
        /// Positions are half of those, matching pixel size 0.5, so stitching places each tile at
        /// exactly those pixels.
        /// </summary>
        private static TileSet Cut(double lastTileGain = 1)
        {
            var tileSet = new TileSet { Columns = 2, Rows = 2, Overlap = 0.25, PixelWidth = 0.5, PixelHeight = 0.5, Images = new TileSetImageCover() };
            var folder = Directory.CreateDirectory(Path.GetTempPath() + Guid.NewGuid()).FullName;
            for (var i = 0; i < 4; i++)
            {
                int column = i % 2, row = i / 2, left = column * 120 + 3 * row - column % 2, top = row * 120 + 2 * column;
                var bitmap = new Bitmap(160, 160);
                for (var p = 0; p < 160 * 160; p++)
                {
                    var value = (int)(Scene(left + p % 160, top + p / 160) * (i == 3 ? lastTileGain : 1));
                    bitmap.SetPixel(p % 160, p / 160, Color.FromArgb(value, value, value));
                }

                bitmap.Save(folder + $"/{i}.png");
                tileSet.Images.Add(new TileSetImage { Column = column, Row = row, FileName = folder + $"/{i}.png", X = left / 2.0, Y = top / 2.0, IsPositionValid = true });
            }

            return tileSet;
        }

        /// <summary>
        /// Clears ending, runs the call, waits up to 60 seconds for an end state, and then returns
        /// the last completion results.
        /// </summary>
        private T Run<T>(Action<IStitchingService> operation)
        {
            ending = null;
            operation(service);
            Assert.True(SpinWait.SpinUntil(() => ending != null, 60000));
            return (T)(object)results;
        }
    }
}
