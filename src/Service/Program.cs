using System;
using System.ServiceModel;
using System.Threading;
using Rendario.Stitching.ServiceInterfaces;

namespace Rendario.Stitching.Service
{
    /// <summary>Hosts the stitching service until a client calls Quit.</summary>
    public static class Program
    {
        /// <summary>Set when a client calls Quit.</summary>
        public static readonly AutoResetEvent QuitRequested = new AutoResetEvent(false);

        /// <summary>Hosts the service at args[0], or at the default address.</summary>
        public static void Main(string[] args)
        {
            var address = args.Length > 0 ? args[0] : "net.tcp://localhost:8733/Rendario.Stitching";
            using (var host = Open(address))
            {
                Console.WriteLine("Listening on " + address);
                QuitRequested.WaitOne();
            }
        }

        /// <summary>Opens a host of the service at the address.</summary>
        public static ServiceHost Open(string address)
        {
            var host = new ServiceHost(typeof(StitchingService));
            host.AddServiceEndpoint(typeof(IStitchingService), new NetTcpBinding(SecurityMode.None), address);
            host.Open();
            return host;
        }
    }
}
