// Stand-in for the device video player (no media player here): the renderer of VideoPlayer. It "plays" File while
// IsPlaying is set: it marks itself playing or stopped and prints one line each time ("[video] playing <file>").
using System.ComponentModel;
using Android.App;
using Android.Content;
using Teltenix.Moss.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(VideoPlayer), typeof(Teltenix.Moss.Droid.Renderers.VideoPlayerRenderer))]
namespace Teltenix.Moss.Droid.Renderers
{
    public class VideoPlayerRenderer : ViewRenderer<VideoPlayer, Android.Views.View>
    {
        public VideoPlayerRenderer(Context context) : base(context) { }

        /// <summary>The file being played, null while stopped.</summary>
        public string Playing { get; private set; }

        protected override void OnElementChanged(ElementChangedEventArgs<VideoPlayer> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
            {
                Update(null);
                return;
            }
            if (Control == null)
                SetNativeControl(new Android.Views.View(Context));
            Update(Element);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VideoPlayer.FileProperty.PropertyName || e.PropertyName == VideoPlayer.IsPlayingProperty.PropertyName)
                Update(Element);
        }

        void Update(VideoPlayer element)
        {
            var file = element != null && element.IsPlaying && !string.IsNullOrEmpty(element.File) ? element.File : null;
            if (file == Playing)
                return;
            Playing = file;
            AndroidHost.Print(file != null ? "[video] playing " + file : "[video] stopped");
        }
    }
}
