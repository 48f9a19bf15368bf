/*
 * Operation phases reported to the client; Idle, Aborted and Error each end an operation.
 */
namespace Rendario.Stitching.Algorithms
{
    public enum StitchManagerState
    {
        Idle,
        Registering,
        Positioning,
        Optimizing,
        Stitching,
        Aborted,
        Error
    }
}
