/*
 * Hosts the stitching service over TCP and keeps the process alive until a client calls Quit,
 * which signals the shared QuitRequested event.
 */
using System;
using System.ServiceModel;
using System.Threading;
using Rendario.Stitching.ServiceInterfaces;

namespace Rendario.Stitching.Service
{
    public static class Program
    {
        /// <summary>
        /// Static, so a Quit received by any host in the process releases Main.
        /// </summary>
        public static readonly AutoResetEvent QuitRequested = new AutoResetEvent(false);

        public static void Main(string[] args)
        {
            // The first argument, when given, replaces the default address.
            using (var host = Open(args.Length > 0 ? args[0] : "net.tcp://localhost:8733/Rendario.Stitching"))
            {
                Console.WriteLine("Listening on " + host.Description.Endpoints[0].Address);
                QuitRequested.WaitOne();
            }
        }

        public static ServiceHost Open(string address)
        {
            // Each host creates StitchingService instances for its clients over a single endpoint
            // at the given address.
            var host = new ServiceHost(typeof(StitchingService));
            host.AddServiceEndpoint(typeof(IStitchingService), new NetTcpBinding(SecurityMode.None), address);
            host.Open();
            return host;
        }
    }
}
