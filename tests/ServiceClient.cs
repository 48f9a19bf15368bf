using System;
using System.ServiceModel;
using System.Threading;
using Rendario.Stitching.Algorithms;
using Rendario.Stitching.Service;
using Rendario.Stitching.ServiceInterfaces;
using Rendario.Stitching.Types;
using Xunit;

namespace Rendario.Stitching.Tests
{
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class ServiceClient : IStitchingServiceCallback, IDisposable
    {
        private static int port = 18733;
        private readonly ServiceHost host;
        private readonly DuplexChannelFactory<IStitchingService> factory;
        private readonly ManualResetEvent ended = new ManualResetEvent(false);

        public ServiceClient(string address = null)
        {
            if (address == null)
            {
                address = "net.tcp://localhost:" + Interlocked.Increment(ref port) + "/Rendario.Stitching";
                host = Program.Open(address);
            }

            factory = new DuplexChannelFactory<IStitchingService>(new InstanceContext(this), new NetTcpBinding(SecurityMode.None), address);
            Service = factory.CreateChannel();
        }

        public IStitchingService Service { get; }

        public Action OnProgress { get; set; } = () => { };

        public StitchManagerState State { get; private set; }

        public string LastException { get; private set; }

        public ServiceResults Results { get; private set; }

        public T Run<T>(Action<IStitchingService> operation) where T : ServiceResults
        {
            ended.Reset();
            operation(Service);
            Assert.True(ended.WaitOne(TimeSpan.FromMinutes(1)));
            return (T)Results;
        }

        public void ProgressChanged(int progressPercentage, string statusMessage)
        {
            OnProgress();
        }

        public void StateChanged(StitchManagerState state, string lastException, string statusMessage)
        {
            State = state;
            LastException = lastException;
            if (state == StitchManagerState.Idle || state == StitchManagerState.Aborted || state == StitchManagerState.Error)
            {
                ended.Set();
            }
        }

        public void RegistrationCompleted(ImageRegistrationResults results) => Results = results;

        public void PositionCalculationCompleted(PositioningResults results) => Results = results;

        public void OptimizationCompleted(OptimizationResults results) => Results = results;

        public void StitchingCompleted(ImageStitchingResults results) => Results = results;

        public void Dispose()
        {
            factory.Abort();
            host?.Abort();
        }
    }
}
