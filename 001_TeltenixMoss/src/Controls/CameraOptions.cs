/*
 * Selects which camera to use; Rear is zero, so it is the default value.
 */
namespace Teltenix.Moss.Controls
{
    public enum CameraOptions
    {
        Rear = 0,
        Front = 1,
    }
}
