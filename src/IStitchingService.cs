using System.ServiceModel;

using Rendario.Stitching.Types;

// ReSharper disable InconsistentNaming

namespace Rendario.Stitching.ServiceInterfaces
{
    /// <summary>
    /// Exposes services related to image stitching.
    /// </summary>
    [ServiceContract(Namespace="http://www.vendor.example/Rendario.Stitching", CallbackContract = typeof(IStitchingServiceCallback))]
    public interface IStitchingService
    {
        /// <summary>
        /// Registers each image to the surrounding images.
        /// </summary>
        /// <param name="tileSet">The images to register.</param>
        /// <param name="option">Registration options.</param>
        [OperationContract]
        void RegisterAllImages(TileSet tileSet, RegistrationOptions option);

        /// <summary>
        /// Registers a single image to the surrounding images.
        /// </summary>
        /// <param name="tileSet">The images to register.</param>
        /// <param name="existingRegistrations">Other existing registrations.</param>
        /// <param name="column">The column of the tile to register.</param>
        /// <param name="row">The row of the tile to register.</param>
        /// <param name="neighborsToRegister">The neighbor images to make registrations to. Null or empty array will calculate all relationships.</param>
        /// <param name="option">Registration options.</param>
        [OperationContract]
        void RegisterSingleImage(TileSet tileSet, TileRegistrationCollection existingRegistrations, int column, int row, AdjacentPosition[] neighborsToRegister, RegistrationOptions option);

        /// <summary>
        /// Calculates the stage positions of each image in real units.
        /// </summary>
        /// <param name="tileSet">The images to calculate.</param>    
        /// <param name="registrations">Registration information.</param>
        /// <param name="options">Option to position all images or just the invalid ones.</param>
        [OperationContract]
        void CalculateTilePositions(TileSet tileSet, TileRegistrationCollection registrations, OptimizationOptions options);

        /// <summary>
        /// Optimizes the registration information into more accurate data.
        /// </summary>
        /// <param name="tileSet">The images to optimize.</param>     
        /// <param name="registrations">Registration information.</param> 
        /// <param name="numberOfPasses">The number of passes to optimize.</param>
        [OperationContract]
        void OptimizeTileSet(TileSet tileSet, TileRegistrationCollection registrations, int numberOfPasses);

        /// <summary>
        /// Stitches the images into a single image.
        /// </summary>
        /// <param name="tileSet">Input TileSet.</param>
        /// <param name="registrations">Registration information for the images.</param>        
        /// <param name="targetFormat">Stitched output format.</param>
        /// <param name="options">Stitching options.</param>
        [OperationContract]
        void StitchImages(TileSet tileSet, TileRegistrationCollection registrations, StitchedFileFormat targetFormat, StitchingOptions options);

        /// <summary>
        /// Aborts the current operation.
        /// </summary>
        [OperationContract]
        void AbortCurrentOperation();

        /// <summary>
        /// Determines whether the service is accessible.
        /// </summary>
        [OperationContract]
        bool Ping();

        /// <summary>
        /// Sets the logging properties of service and starts up logging for the session.
        /// </summary>
        /// <param name="logPath"></param>
        /// <param name="logNameSpec">Log file naming convention.</param>
        [OperationContract]
        void InitLogging(string logPath, string logNameSpec);

        /// <summary>
        /// Sets the log path for this round of logging.
        /// </summary>
        /// <param name="logPath"></param>
        [OperationContract]
        void SetLogLocation(string logPath);


        /// <summary>
        /// Signals that the service is quiting
        /// </summary>
        [OperationContract]
        void Quit();
    }
}
