using Rendario.Stitching.Algorithms;
using Rendario.Stitching.Types;
using System.ServiceModel;

namespace Rendario.Stitching.ServiceInterfaces
{
    /// <summary>
    /// Callback methods to provide event notifications and progress updates.
    /// </summary>
    [ServiceContract(Namespace = "http://www.vendor.example/Rendario.Stitching")]
    public interface IStitchingServiceCallback
    {
        /// <summary>
        /// Called when progress increments for operations.
        /// </summary>
        /// <param name="progressPercentage">The percent complete.</param>
        /// <param name="statusMessage">A message notifying clients of progress status.</param>
        [OperationContract(IsOneWay = true)]
        void ProgressChanged(int progressPercentage, string statusMessage);

        /// <summary>
        /// Called when the stitch manager changes state.
        /// </summary>
        /// <param name="state">The manager's new state.</param>
        /// <param name="lastException">An exception message if available.</param>
        /// <param name="statusMessage">Extra message for status.</param>
        [OperationContract(IsOneWay = true)]
        void StateChanged(StitchManagerState state, string lastException, string statusMessage);

        /// <summary>
        /// Called when a set of images have been registered.
        /// </summary>
        /// <param name="results">Tile/image registration output.</param>
        [OperationContract(IsOneWay = true)]
        void RegistrationCompleted(ImageRegistrationResults results);
        
        /// <summary>
        /// Called when the tile positions have been calculated or repaired.
        /// </summary>
        /// <param name="results"></param>
        [OperationContract(IsOneWay = true)]
        void PositionCalculationCompleted(PositioningResults results);

        /// <summary>
        /// Called when a set of images has been optimized.
        /// </summary>
        /// <param name="results">Optimization output.</param>
        [OperationContract(IsOneWay = true)]
        void OptimizationCompleted(OptimizationResults results);

        /// <summary>
        /// Called when a set of images has been stitched into one image.
        /// </summary>
        /// <param name="results">Stitched output image information.</param>
        [OperationContract(IsOneWay = true)]
        void StitchingCompleted(ImageStitchingResults results);
    }
}
