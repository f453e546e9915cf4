/*
 * View model for a modal page that shows one photo: the constructor stores the path in PhotoFile,
 * which bindings are notified of, and CloseCameraCmd closes the page through the navigation
 * service.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Teltenix.Moss.Models;
using Xamarin.Forms;
using Teltenix.Moss.Services;
using Teltenix.Moss.UI.MeasurePosturo;
using Teltenix.Moss.Helper;


using SkiaSharp;
using SkiaSharp.Views.Forms;
using Newtonsoft.Json;
using Teltenix.Moss.Models.Messages;
using Plugin.Connectivity;
using System.Net.Http;
using System.Net.Http.Headers;
using ZXing.Net.Mobile.Forms;
using ZXing;

namespace Teltenix.Moss.UI.ModalPhotoViewer
{
    public class ModalPhotoViewerViewModel : ViewModelExtended
    {
        public Command CloseCameraCmd { get; set; }

        public ModalPhotoViewerViewModel(string photopath)
        {
            CloseCameraCmd = new Command((arg) => { CloseCamera(arg); });
            PhotoFile = photopath;
        }

        private string _photoFile;
        public string PhotoFile
        {
            get { return _photoFile; }
            set { Set(() => PhotoFile, ref _photoFile, value); }
        }

        private bool _rotateImagePreview;
        /// <summary>
        /// Plain property that raises no change notification, so a binding sees only its value when
        /// first read.
        /// </summary>
        public bool rotateImagePreview
        {
            get { return _rotateImagePreview; }
            set { _rotateImagePreview = value; }
        }

        /// <summary>
        /// The command argument is ignored; closing always pops the modal through
        /// NavigationService.
        /// </summary>
        private void CloseCamera(object obj)
        {
            var navigationService = DependencyService.Get<Services.NavigationService>();
            navigationService.PopModal();
        }
    }
}
