using Teltenix.Moss.Models.Messages;
using Teltenix.Moss.Services;
using System;
using Xamarin.Forms;
using Teltenix.Moss.Models;
using GalaSoft.MvvmLight.Messaging;

namespace Teltenix.Moss.UI.ModalPhoto
{
    public class ModalPhotoViewModel: ViewModelExtended
    {
        private Guid _idMeasure;
        public ModalPhotoViewModel(Guid idMeasure)
        {
            _idMeasure = idMeasure;
            CloseCameraCmd = new Command(CloseCamera);
            TakePhotoCmd = new Command(TakePhoto);
        }

        private bool photoalreadyasked;
        public Command CloseCameraCmd { get; set; } 
        public Command TakePhotoCmd { get; set; }

        private string _photoFilePopup;
        public string PhotoFilePopup
        {
            get
            {
                return _photoFilePopup;
            }
            set
            {
                if (Set(() => PhotoFilePopup, ref _photoFilePopup, value))
                {
                    if (value != null)
                    {
                        PhotoTaken();
                    }
                }


            }
        }

        private string _hauteurCamera;
        public string HauteurCamera
        {
            get
            {
#if !DEBUG
                if (Device.RuntimePlatform == Device.Android)
                {
                    return "";
                }
#endif
                return UsefullHeight.ToString();
            }
            set
            {
                Set(() => HauteurCamera, ref _hauteurCamera, value);
            }
        }

        private void TakePhoto(Object obj)
        {
            try
            {
                if (!photoalreadyasked)
                {
                    Messenger.Default.Send(new TakePhotoMsg());
                    photoalreadyasked = true;
                }
            }
            catch (Exception)
            {
            }
        }


        private void CloseCamera(Object obj)
        {
            var navigationService = DependencyService.Get<NavigationService>();
            navigationService.PopModal();
        }

        private void PhotoTaken()
        {
            Messenger.Default.Send(new SendPhotoMsgFromPopup { Filename = PhotoFilePopup, IdMeasure = _idMeasure });
            var navigationService = DependencyService.Get<NavigationService>();
            navigationService.PopModal();
        }

        public override void OnDisappearing()
        {
            Messenger.Default.Send(new SendPhotoMsgFromPopup { Filename = null,IdMeasure=Guid.Empty });
        }
    }
}
