/*
 * Holds the file name and the playing flag as bindable properties for a platform renderer to read;
 * the control stores them and draws nothing itself.
 */
using Xamarin.Forms;

namespace Teltenix.Moss.Controls
{
    /// <summary>
    /// Video view. The platform renderer plays File while IsPlaying is set.
    /// </summary>
    public class VideoPlayer : View
    {
        /// <summary>
        /// The property binds two-way by default, so a value set on the control flows back to a
        /// bound source.
        /// </summary>
        public static readonly BindableProperty FileProperty = BindableProperty.Create(nameof(File),
            typeof(string), typeof(VideoPlayer), null, BindingMode.TwoWay);

        public static readonly BindableProperty IsPlayingProperty = BindableProperty.Create(nameof(IsPlaying),
            typeof(bool), typeof(VideoPlayer), false);

        public string File
        {
            get { return (string)GetValue(FileProperty); }
            set { SetValue(FileProperty, value); }
        }

        public bool IsPlaying
        {
            get { return (bool)GetValue(IsPlayingProperty); }
            set { SetValue(IsPlayingProperty, value); }
        }
    }
}
