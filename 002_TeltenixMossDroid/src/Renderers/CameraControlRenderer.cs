// Stand-in for the device camera (no camera here): the renderer of CameraControl. While the control's State is
// Started it answers TakePhotoMsg as the camera would: it writes a JPEG (a plain picture painted with SkiaSharp)
// into the illustrations folder and sets the control's File to its path.
using System;
using System.IO;
using Android.Content;
using GalaSoft.MvvmLight.Messaging;
using SkiaSharp;
using Teltenix.Moss.Controls;
using Teltenix.Moss.Models.Messages;
using Teltenix.Moss.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CameraControl), typeof(Teltenix.Moss.Droid.Renderers.CameraControlRenderer))]
namespace Teltenix.Moss.Droid.Renderers
{
    public class CameraControlRenderer : ViewRenderer<CameraControl, Android.Views.View>
    {
        public CameraControlRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<CameraControl> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
                Messenger.Default.Unregister<TakePhotoMsg>(this);
            if (e.NewElement == null)
                return;
            if (Control == null)
                SetNativeControl(new Android.Views.View(Context));
            Messenger.Default.Register<TakePhotoMsg>(this, TakePhoto);
        }

        async void TakePhoto(TakePhotoMsg msg)
        {
            var element = Element;
            if (element == null || element.State != CameraState.Started)
                return;
            var folder = await DependencyService.Get<IFileService>().GetIllustrationsFolderPath();
            var path = Path.Combine(folder, "Photo" + Guid.NewGuid() + ".jpg");
            using (var surface = SKSurface.Create(new SKImageInfo(480, 640)))
            using (var paint = new SKPaint { Color = new SKColor(90, 70, 60), IsAntialias = true })
            {
                surface.Canvas.Clear(new SKColor(200, 215, 230));
                surface.Canvas.DrawOval(240, 360, 110, 230, paint);
                using (var data = surface.Snapshot().Encode(SKEncodedImageFormat.Jpeg, 90))
                using (var file = File.Create(path))
                    data.SaveTo(file);
            }
            Device.BeginInvokeOnMainThread(() => element.File = path);
        }
    }
}
