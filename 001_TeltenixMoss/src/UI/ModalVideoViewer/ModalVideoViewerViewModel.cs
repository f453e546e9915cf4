/*
 * Backs a modal video viewer that exposes VideoFile and IsPlaying as change-notifying properties
 * for binding. The constructor wires the close command and starts playback after a delay. Closing
 * pops the modal through the navigation service.
 */
using Teltenix.Moss.Models;
using Teltenix.Moss.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Teltenix.Moss.UI.ModalVideoViewer
{
    public class ModalVideoViewerViewModel : ViewModelExtended
    {
        public ModalVideoViewerViewModel()
        {
            CloseCameraCmd = new Command(CloseCamera);
            // This call is not awaited, so the constructor returns at once and IsPlaying turns
            // true about one second later.
            LaunchPlay();

        }

        public Command CloseCameraCmd { get; set; }

        private async void LaunchPlay()
        {
            await Task.Delay(1000);
            IsPlaying=true;
        }

        private string _videoFile;
        public string VideoFile
        {
            get
            {
                return _videoFile;
            }
            set
            {
                Set(() => VideoFile, ref _videoFile, value);
            }
        }

        private bool _isPlaying;
        public bool IsPlaying
        {
            get
            {
                return _isPlaying;
            }
            set
            {
                // Set raises a change notification only when the new value differs from the stored
                // one.
                Set(() => IsPlaying, ref _isPlaying, value);
            }
        }

        private void CloseCamera(object obj)
        {
            var navigationService = DependencyService.Get<NavigationService>();
            navigationService.PopModal();
        }

    }
}
