using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading;
using System.Xml;
using Rendario.Stitching.Service;
using Rendario.Stitching.ServiceInterfaces;
using Rendario.Stitching.Types;
using Xunit;

namespace Rendario.Stitching.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void PingAnswersAndQuitEndsTheProgram()
        {
            var address = "net.tcp://localhost:18700/Rendario.Stitching";
            var main = new Thread(() => Program.Main(new[] { address }));
            main.Start();
            for (var i = 0; ; i++)
            {
                try
                {
                    using (var client = new ServiceClient(address))
                    {
                        Assert.True(client.Service.Ping());
                        client.Service.Quit();
                    }

                    break;
                }
                catch (SocketException) when (i < 50)
                {
                    Thread.Sleep(100);
                }
            }

            Assert.True(main.Join(TimeSpan.FromSeconds(30)));
        }

        [Fact]
        public void OperationsAreLoggedWhereTheLogLocationSays()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var tileSet = new TileSet { Images = new TileSetImageCover { new TileSetImage() } };
            using (var client = new ServiceClient())
            {
                client.Service.InitLogging(Path.Combine(folder, "a"), "Stitching_{0:yyyyMMdd}.log");
                client.Run<PositioningResults>(s => s.CalculateTilePositions(tileSet, new TileRegistrationCollection(), OptimizationOptions.AllTiles));
                client.Service.SetLogLocation(Path.Combine(folder, "b"));
                client.Run<PositioningResults>(s => s.CalculateTilePositions(tileSet, new TileRegistrationCollection(), OptimizationOptions.AllTiles));
            }

            var name = string.Format("Stitching_{0:yyyyMMdd}.log", DateTime.Now);
            foreach (var log in new[] { "a", "b" })
            {
                var lines = File.ReadAllLines(Path.Combine(folder, log, name));
                Assert.Equal(2, lines.Length);
                Assert.Contains("Positioning started", lines[0]);
                Assert.Contains("Positioning ended: Success", lines[1]);
            }
        }

        [Fact]
        public void DeserializedStitchingOptionsGetTheDefaults()
        {
            var serializer = new DataContractSerializer(typeof(StitchingOptions));
            var xml = "<StitchingOptions xmlns=\"http://schemas.datacontract.org/2004/07/Rendario.Stitching.ServiceInterfaces\"/>";
            var options = (StitchingOptions)serializer.ReadObject(XmlReader.Create(new StringReader(xml)));
            Assert.True(options.EnableBlending);
        }
    }
}
