using Xamarin.Forms;

namespace Teltenix.Moss.Controls
{
    /// <summary>
    /// Camera preview. The platform renderer shows the camera while State is Started and sets
    /// File to the name of the photo it takes.
    /// </summary>
    public class CameraControl : View
    {
        public static readonly BindableProperty StateProperty = BindableProperty.Create(nameof(State),
            typeof(CameraState), typeof(CameraControl), CameraState.Stopped);

        public static readonly BindableProperty FileProperty = BindableProperty.Create(nameof(File),
            typeof(string), typeof(CameraControl), null, BindingMode.TwoWay);

        public CameraState State
        {
            get { return (CameraState)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        public string File
        {
            get { return (string)GetValue(FileProperty); }
            set { SetValue(FileProperty, value); }
        }
    }
}
