/*
 * Exposes registration, positioning, optimisation and stitching to one client session. Each
 * operation runs on a background thread and reports through the session's duplex callback, so
 * every call returns at once. Run announces the state, passes a progress delegate into the
 * algorithm, hands the results to the matching completion callback, and then announces the end
 * state. AbortCurrentOperation only sets a flag, which the next progress report turns into a
 * cancellation.
 */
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
    /// <summary>
    /// One instance per session, and calls may overlap, so an abort can arrive while a worker
    /// thread runs.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class StitchingService : IStitchingService
    {
        /// <summary>
        /// Captured when the session's instance is created, so every report goes back to the client
        /// that opened the session.
        /// </summary>
        private readonly IStitchingServiceCallback callback = OperationContext.Current.GetCallbackChannel<IStitchingServiceCallback>();
        /// <summary>
        /// Volatile because service calls set it while the worker thread reads it.
        /// </summary>
        private volatile bool abortRequested;
        private string logPath;
        private string logNameSpec;

        /// <summary>
        /// Uses Right and Bottom only, so each adjacent pair is registered once.
        /// </summary>
        public void RegisterAllImages(TileSet tileSet, RegistrationOptions option) => Register(tileSet, null, tileSet.Images.ToArray(), new[] { AdjacentPosition.Right, AdjacentPosition.Bottom }, option);

        /// <summary>
        /// A null or empty neighbor list means all four directions.
        /// </summary>
        public void RegisterSingleImage(TileSet tileSet, TileRegistrationCollection existingRegistrations, int column, int row, AdjacentPosition[] neighborsToRegister, RegistrationOptions option)
            => Register(tileSet, existingRegistrations, new[] { tileSet.Images[column, row] }, neighborsToRegister?.Length > 0 ? neighborsToRegister : (AdjacentPosition[])Enum.GetValues(typeof(AdjacentPosition)), option);

        public void CalculateTilePositions(TileSet tileSet, TileRegistrationCollection registrations, OptimizationOptions options) => Run(StitchManagerState.Positioning, progress => new PositioningResults { TileSet = TilePositioner.CalculateTilePositions(tileSet, registrations, options, progress) }, callback.PositionCalculationCompleted);

        public void OptimizeTileSet(TileSet tileSet, TileRegistrationCollection registrations, int numberOfPasses) => Run(StitchManagerState.Optimizing, progress => new OptimizationResults { Registrations = TilePositioner.OptimizeTileSet(tileSet, registrations, numberOfPasses, progress), TileSet = tileSet }, callback.OptimizationCompleted);

        public void StitchImages(TileSet tileSet, TileRegistrationCollection registrations, StitchedFileFormat targetFormat, StitchingOptions options) => Run(StitchManagerState.Stitching, progress => ImageStitcher.StitchImages(tileSet, registrations, targetFormat, options, progress), callback.StitchingCompleted);

        public void AbortCurrentOperation() => abortRequested = true;

        public bool Ping() => true;

        public void InitLogging(string logPath, string logNameSpec)
        {
            this.logNameSpec = logNameSpec;
            SetLogLocation(logPath);
        }

        /// <summary>
        /// Creates the folder if needed; later log lines go to the new folder.
        /// </summary>
        public void SetLogLocation(string logPath)
        {
            Directory.CreateDirectory(logPath);
            this.logPath = logPath;
        }

        public void Quit() => Program.QuitRequested.Set();

        private void Register(TileSet tileSet, TileRegistrationCollection existing, TileSetImage[] images, AdjacentPosition[] neighbors, RegistrationOptions option) => Run(StitchManagerState.Registering, progress => new ImageRegistrationResults
        {
            TileSet = tileSet,
            Registrations = new BorderOverlapAligner(option.TypeOfImageData).Register(tileSet, existing, images, neighbors, progress)
        }, callback.RegistrationCompleted);

        /// <summary>
        /// Starting a new operation clears any earlier abort request.
        /// </summary>
        private void Run<T>(StitchManagerState state, Func<Action<int, string>, T> work, Action<T> completed) where T : ServiceResults, new()
        {
            abortRequested = false;
            new Thread(() =>
            {
                try
                {
                    Log(state + " started");
                    callback.StateChanged(state, null, state.ToString());
                    string error = null;
                    // Preset to Aborted so that a failing work call still leaves a results object
                    // to report.
                    var results = new T { OperationResults = TileSetWorkerResults.Aborted };
                    try
                    {
                        // The progress delegate throws OperationCanceledException once an abort is
                        // requested, so cancellation happens at the algorithm's next progress
                        // call.
                        results = work((percent, message) => callback.ProgressChanged(percent, abortRequested ? throw new OperationCanceledException() : message));
                    }
                    catch (Exception e)
                    {
                        // Cancellation reports Aborted with no error text; any other exception
                        // reports Failed with its message.
                        error = e is OperationCanceledException ? null : e.Message;
                        results.OperationResults = error == null ? TileSetWorkerResults.Aborted : TileSetWorkerResults.Failed;
                    }

                    Log(state + " ended: " + results.OperationResults + " " + error);
                    // Completion goes out before the end state, so a client that sees the end
                    // state can already read the results.
                    completed(results);
                    // Success, Failed and Aborted map by enum position to Idle, Error and Aborted.
                    callback.StateChanged(new[] { StitchManagerState.Idle, StitchManagerState.Error, StitchManagerState.Aborted }[(int)results.OperationResults], error, state.ToString());
                }
                catch (Exception e)
                {
                    // A client that went away must not take the service down.
                    Console.WriteLine(e.Message);
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The lock serializes appends from overlapping operations, and nothing is written until
        /// InitLogging sets a name pattern. The file name is logNameSpec formatted with the current
        /// time, so "{0:yyyyMMdd}.log" gives one file per day. Each line starts with a sortable
        /// time stamp.
        /// </summary>
        private void Log(string line)
        {
            lock (this)
            {
                if (logNameSpec != null)
                {
                    File.AppendAllText(Path.Combine(logPath, string.Format(logNameSpec, DateTime.Now)), $"{DateTime.Now:s} {line}{Environment.NewLine}");
                }
            }
        }
    }
}
