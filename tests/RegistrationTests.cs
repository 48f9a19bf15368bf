using System.Linq;
using System.Threading;
using Rendario.Stitching.Algorithms;
using Rendario.Stitching.Algorithms.Alignment;
using Rendario.Stitching.ServiceInterfaces;
using Rendario.Stitching.Types;
using Xunit;

namespace Rendario.Stitching.Tests
{
    public class RegistrationTests
    {
        private static readonly RegistrationOptions Options = new RegistrationOptions { TypeOfImageData = BorderOverlapAligner.TypeOfImageDataType.Fluorescence };

        [Theory]
        [InlineData(BorderOverlapAligner.TypeOfImageDataType.Brightfield)]
        [InlineData(BorderOverlapAligner.TypeOfImageDataType.Fluorescence)]
        public void AllImagesRegisterAtTheirOffsets(BorderOverlapAligner.TypeOfImageDataType type)
        {
            var tileSet = Tiles.Cut(3, 3);
            using (var client = new ServiceClient())
            {
                var results = client.Run<ImageRegistrationResults>(s => s.RegisterAllImages(tileSet, new RegistrationOptions { TypeOfImageData = type }));
                Assert.Equal(12, results.Registrations.Count);
                Assert.All(results.Registrations, r => AssertOffset(tileSet, r));
            }
        }

        [Fact]
        public void SingleImageReplacesThePairsItRegisters()
        {
            var tileSet = Tiles.Cut(3, 3);
            var existing = new TileRegistrationCollection
            {
                new TileRegistration { Column = 1, Row = 0, Neighbor = AdjacentPosition.Bottom, Correlation = -5 },
                new TileRegistration { Column = 0, Row = 1, Neighbor = AdjacentPosition.Right, Correlation = -5 }
            };
            using (var client = new ServiceClient())
            {
                var one = client.Run<ImageRegistrationResults>(s => s.RegisterSingleImage(tileSet, existing, 1, 1, new[] { AdjacentPosition.Top }, Options));
                Assert.Equal(2, one.Registrations.Count);
                Assert.Equal(-5, one.Registrations.Single(r => r.Column == 0).Correlation);
                AssertOffset(tileSet, one.Registrations.Single(r => r.Column == 1 && r.Row == 1 && r.Neighbor == AdjacentPosition.Top));

                var all = client.Run<ImageRegistrationResults>(s => s.RegisterSingleImage(tileSet, existing, 1, 1, null, Options));
                Assert.Equal(4, all.Registrations.Count);
                Assert.All(all.Registrations, r => AssertOffset(tileSet, r));
            }
        }

        [Fact]
        public void MissingImageFailsAndAbortStops()
        {
            var tileSet = Tiles.Cut(3, 3);
            using (var client = new ServiceClient())
            {
                client.OnProgress = () => ThreadPool.QueueUserWorkItem(_ => client.Service.AbortCurrentOperation());
                Assert.Equal(TileSetWorkerResults.Aborted, client.Run<ImageRegistrationResults>(s => s.RegisterAllImages(tileSet, Options)).OperationResults);
                Assert.Equal(StitchManagerState.Aborted, client.State);

                client.OnProgress = () => { };
                tileSet.Images[4].FileName += ".missing";
                Assert.Equal(TileSetWorkerResults.Failed, client.Run<ImageRegistrationResults>(s => s.RegisterAllImages(tileSet, Options)).OperationResults);
                Assert.Equal(StitchManagerState.Error, client.State);
                Assert.Contains(tileSet.Images[4].FileName, client.LastException);
            }
        }

        private static void AssertOffset(TileSet tileSet, TileRegistration registration)
        {
            var tile = tileSet.Images[registration.Column, registration.Row];
            var neighbor = BorderOverlapAligner.GetNeighbor(tileSet.Images, registration);
            Assert.Equal((neighbor.X - tile.X) / tileSet.PixelWidth, registration.OffsetX);
            Assert.Equal((neighbor.Y - tile.Y) / tileSet.PixelHeight, registration.OffsetY);
            Assert.True(registration.Correlation > 0.9);
        }
    }
}
