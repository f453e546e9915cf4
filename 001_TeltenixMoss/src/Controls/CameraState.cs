/*
 * Tracks whether a camera is stopped or started; zero means Stopped.
 */
namespace Teltenix.Moss.Controls
{
    public enum CameraState
    {
        Stopped = 0,
        Started = 1
    }
}
