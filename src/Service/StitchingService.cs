using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Rendario.Stitching.Algorithms;
using Rendario.Stitching.Algorithms.Alignment;
using Rendario.Stitching.ServiceInterfaces;
using Rendario.Stitching.Types;

namespace Rendario.Stitching.Service
{
    /// <summary>Runs the stitching operations of one client session on a background thread.</summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class StitchingService : IStitchingService
    {
        private volatile bool abortRequested;
        private string logPath;
        private string logNameSpec;

        /// <inheritdoc />
        public void RegisterAllImages(TileSet tileSet, RegistrationOptions option)
        {
            var aligner = new BorderOverlapAligner(option.TypeOfImageData);
            Run(StitchManagerState.Registering, progress => new ImageRegistrationResults
            {
                TileSet = tileSet,
                Registrations = aligner.Register(tileSet, tileSet.Images.SelectMany(i => new[] { AdjacentPosition.Right, AdjacentPosition.Bottom }
                    .Select(n => new TileRegistration { Column = i.Column, Row = i.Row, Neighbor = n })), progress)
            }, (callback, results) => callback.RegistrationCompleted(results));
        }

        /// <inheritdoc />
        public void RegisterSingleImage(TileSet tileSet, TileRegistrationCollection existingRegistrations, int column, int row, AdjacentPosition[] neighborsToRegister, RegistrationOptions option)
        {
            var aligner = new BorderOverlapAligner(option.TypeOfImageData);
            Run(StitchManagerState.Registering, progress =>
            {
                var neighbors = neighborsToRegister == null || neighborsToRegister.Length == 0 ? (AdjacentPosition[])Enum.GetValues(typeof(AdjacentPosition)) : neighborsToRegister;
                var registered = aligner.Register(tileSet, neighbors.Select(n => new TileRegistration { Column = column, Row = row, Neighbor = n }), progress);
                Func<TileRegistration, TileSetImage[]> pair = r => new[] { tileSet.Images[r.Column, r.Row], BorderOverlapAligner.GetNeighbor(tileSet.Images, r) };
                var registrations = new TileRegistrationCollection();
                registrations.AddRange((existingRegistrations ?? new TileRegistrationCollection()).Where(e => !registered.Any(r => !pair(r).Except(pair(e)).Any())));
                registrations.AddRange(registered);
                return new ImageRegistrationResults { TileSet = tileSet, Registrations = registrations };
            }, (callback, results) => callback.RegistrationCompleted(results));
        }

        /// <inheritdoc />
        public void CalculateTilePositions(TileSet tileSet, TileRegistrationCollection registrations, OptimizationOptions options)
        {
            Run(StitchManagerState.Positioning, progress => new PositioningResults(), (callback, results) => callback.PositionCalculationCompleted(results));
        }

        /// <inheritdoc />
        public void OptimizeTileSet(TileSet tileSet, TileRegistrationCollection registrations, int numberOfPasses)
        {
            Run(StitchManagerState.Optimizing, progress => new OptimizationResults(), (callback, results) => callback.OptimizationCompleted(results));
        }

        /// <inheritdoc />
        public void StitchImages(TileSet tileSet, TileRegistrationCollection registrations, StitchedFileFormat targetFormat, StitchingOptions options)
        {
            Run(StitchManagerState.Stitching, progress => new ImageStitchingResults(), (callback, results) => callback.StitchingCompleted(results));
        }

        /// <inheritdoc />
        public void AbortCurrentOperation()
        {
            abortRequested = true;
        }

        /// <inheritdoc />
        public bool Ping()
        {
            return true;
        }

        /// <inheritdoc />
        public void InitLogging(string logPath, string logNameSpec)
        {
            this.logNameSpec = logNameSpec;
            SetLogLocation(logPath);
        }

        /// <inheritdoc />
        public void SetLogLocation(string logPath)
        {
            Directory.CreateDirectory(logPath);
            this.logPath = logPath;
        }

        /// <inheritdoc />
        public void Quit()
        {
            Program.QuitRequested.Set();
        }

        /// <summary>Runs the work on a background thread and reports its state, progress and results to the caller. The work reports progress through the action it is given, which ends it when an abort was requested.</summary>
        private void Run<T>(StitchManagerState state, Func<Action<int, string>, T> work, Action<IStitchingServiceCallback, T> completed) where T : ServiceResults, new()
        {
            var callback = OperationContext.Current.GetCallbackChannel<IStitchingServiceCallback>();
            abortRequested = false;
            new Thread(() =>
            {
                Log(state + " started");
                callback.StateChanged(state, null, state.ToString());
                string error = null;
                T results;
                try
                {
                    results = work((percent, message) =>
                    {
                        if (abortRequested)
                        {
                            throw new OperationCanceledException();
                        }

                        callback.ProgressChanged(percent, message);
                    });
                }
                catch (OperationCanceledException)
                {
                    results = new T { OperationResults = TileSetWorkerResults.Aborted };
                }
                catch (Exception e)
                {
                    error = e.Message;
                    results = new T { OperationResults = TileSetWorkerResults.Failed };
                }

                Log(state + " ended: " + results.OperationResults + " " + error);
                completed(callback, results);
                var end = results.OperationResults == TileSetWorkerResults.Success ? StitchManagerState.Idle
                    : results.OperationResults == TileSetWorkerResults.Aborted ? StitchManagerState.Aborted : StitchManagerState.Error;
                callback.StateChanged(end, error, state.ToString());
            }) { IsBackground = true }.Start();
        }

        /// <summary>Appends a time-stamped line to the session's log file, once logging is initialized.</summary>
        private void Log(string line)
        {
            lock (this)
            {
                if (logNameSpec != null)
                {
                    File.AppendAllText(Path.Combine(logPath, string.Format(logNameSpec, DateTime.Now)), DateTime.Now.ToString("s") + " " + line + Environment.NewLine);
                }
            }
        }
    }
}
