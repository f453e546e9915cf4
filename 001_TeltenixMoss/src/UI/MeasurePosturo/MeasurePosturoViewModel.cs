/*
 * Runs one posturology measurement for the current patient. When the page appears, LoadAsync
 * records the plate's Wi-Fi SSID the first time, joins that network and checks that the plate
 * answers. It then starts streaming into a new BoardBytesSource through the socket service.
 * StartMeasure resets that stream, starts a one-second countdown from the configured duration and
 * starts the posturo acquisition. A BoardDynamicEnded message leads to SaveMeasure, which stores
 * the captured frames for the patient and replaces this page with the carousel. All settings are
 * read from App.CurrentContext, and GetSettings loads them or creates defaults.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Teltenix.Moss.Models;
using Teltenix.Moss.Models.Messages;
using Teltenix.Moss.Services;
using Xamarin.Forms;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.Generic;
using Teltenix.Moss.UI.MeasureCarousel;

namespace Teltenix.Moss.UI.MeasurePosturo
{
    /// <summary>
    /// View model pour les mesure posturologie
    /// </summary>
    public class MeasurePosturoViewModel : ViewModelExtended
    {

        /// <summary>
        /// Seconds left in the countdown: StartMeasure sets it to the configured duration and
        /// UpdateTextTimer lowers it by one on each tick.
        /// </summary>
        private int _counter;

        //Minutage avant mesure
        private string _textTimer;
        public string TextTimer
        {
            get { return _textTimer; }
            set
            {
                Set(() => TextTimer, ref _textTimer, value);
                // The width is 30 per character of the timer text, so "5" gives 30 (which the
                // getter raises to 60) and "10" gives 60.
                LargeurMess = _textTimer.Length * 30;
            }
        }


        private int _largeurMess = 60;

        public int LargeurMess
        {
            get
            {
                // The getter never returns less than 60, whatever width was stored, so a short
                // timer text still gets a usable width.
                if (_largeurMess < 60)
                    return 60;
                return _largeurMess;
            }
            set
            {
                Set(() => LargeurMess, ref _largeurMess, value);
            }
        }


        private BoardBytesSource _boardSource;
        /// <summary>
        /// Source de la carte a utiliser
        /// </summary>
        public BoardBytesSource BoardSource
        {
            get { return _boardSource; }
            set { Set(() => BoardSource, ref _boardSource, value); }
        }

        public Patient Patient
        {
            // Read from the app-wide context on each access, so it always follows the current
            // patient; SaveMeasure uses its Id.
            get { return App.CurrentContext.CurrentPatient; }
        }

      

        /// <summary>
        /// Commande pour lancer la mesure
        /// </summary>
        public Command StartMeasureCmd { get; set; }

        /// <summary>
        /// Commande pour afficher ou masquer la camera
        /// </summary>
        public Command OpenCameraCmd { get; set; }

        /// <summary>
        /// Commande pour enregister la mesure
        /// </summary>
        public Command SaveMeasureCmd { get; set; }

        /// <summary>
        /// Commande pour ouvrir les parametres
        /// </summary>
        public Command OpenParametersCmd { get; set; }

        public Command OpenWifiManagerCmd { get; set; }


        /// <summary>
        /// Two-step flag for LoadAsync when no plate SSID is stored: the first call opens the Wi-Fi
        /// manager and sets it, and the next call saves the current SSID as the plate's and clears
        /// it.
        /// </summary>
        bool modereglage = false;






        private bool _isCameraVisible;
        public bool IsCameraVisible
        {
            get { return _isCameraVisible; }
            set
            {
                // Showing the camera takes effect only when the permission service grants camera
                // access; hiding is always applied.
                if (value)
                {
                    var perm = DependencyService.Get<IPermissionService>().Camerapermission();
                    if (perm)
                        Set(() => IsCameraVisible, ref _isCameraVisible, value);
                }
                else
                    Set(() => IsCameraVisible, ref _isCameraVisible, value);




            }
        }

        private string _mediaFilename;
        public string MediaFilename
        {
            get { return _mediaFilename; }
            set { Set(() => MediaFilename, ref _mediaFilename, value); }
        }

        private string _boardFilename;
        public string BoardFilename
        {
            get { return _boardFilename; }
            set { Set(() => BoardFilename, ref _boardFilename, value); }
        }


        private bool _isRegisteringPhoto;

        public bool IsRegisteringPhoto
        {
            get { return _isRegisteringPhoto; }
            set { Set(() => IsRegisteringPhoto, ref _isRegisteringPhoto, value); }
        }

        private bool _isRegistering;

        public bool IsRegistering
        {
            get { return _isRegistering; }
            set { Set(() => IsRegistering, ref _isRegistering, value); }
        }

        /// <summary>
        /// Affiche les parametres de la mesure a venir
        /// </summary>
        private string _settingsText;

        public string SettingsText
        {
            get { return _settingsText; }
            set { Set(() => SettingsText, ref _settingsText, value); }
        }

        private bool _hasConnectivityIssue;

        public bool AskChoiceWifi
        {
            get { return _hasConnectivityIssue; }
            set { Set(() => AskChoiceWifi, ref _hasConnectivityIssue, value); }
        }


        private bool _hasConnectivitySuccess;

        /// <summary>
        /// Set to true by DebuttempsReel once streaming starts and to false when the plate network
        /// cannot be forced; Loadavecdelay checks it so that an already running stream is not
        /// reloaded.
        /// </summary>
        public bool Readytowork
        {
            get { return _hasConnectivitySuccess; }
            set { Set(() => Readytowork, ref _hasConnectivitySuccess, value); }
        }

        public override void OnConnectivityChanged()
        {
            base.OnConnectivityChanged();
            // LoadAsync is not awaited here; Loadavecdelay retries it in the background after the
            // network change.
            Loadavecdelay();
        }

        private async void Loadavecdelay()
        {
            // Waits 3 s for the new connection to settle, then reloads only if an SSID is reported
            // and the page is not already streaming.
            await Task.Delay(3000);
            if (DependencyService.Get<IConnectivityService>().GetSSID(true) != "" && !Readytowork)
                LoadAsync();
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        public MeasurePosturoViewModel()
        {
            StartMeasureCmd = new Command(StartMeasure);
            OpenCameraCmd = new Command(OpenCamera);
            SaveMeasureCmd = new Command(SaveMeasure);
            OpenParametersCmd = new Command(OpenParameters);
            OpenWifiManagerCmd = new Command(OpenWifiManager);
        }



        private void OpenWifiManager(object obj)
        {
            DependencyService.Get<IConnectivityService>().OpenWifiManager();
        }

        private void OpenParameters(object obj)
        {
            DependencyService.Get<NavigationService>().PushModal<SettingPosturoViewModel>();
        }

        private void OpenCamera(object obj)
        {
            // Toggle; opening goes through the permission check in the setter, so a refused
            // permission leaves the camera hidden.
            IsCameraVisible = !IsCameraVisible;
        }

        private async void StartMeasure(object obj)
        {

            IsRegistering = true;


            // Duration comes from the current posturo settings, which GetSettings fills during
            // LoadAsync.
            _counter = App.CurrentContext.CurrentSettingPosturo.Duration;

            // The device timer calls UpdateTextTimer every second until it returns false.
            Device.StartTimer(TimeSpan.FromSeconds(1), UpdateTextTimer);

            // Stopping the socket and waiting 300 ms before attaching a fresh BoardBytesSource
            // means the saved frames hold only this measurement.
            DependencyService.Get<IConnectivitySocket>().Stop();//On reinitialise la trame 
            await Task.Delay(300);
            BoardSource = new BoardBytesSource();
            DependencyService.Get<IConnectivitySocket>().SetSource(BoardSource);



            // The handler registered in OnAppearing reacts to the BoardDynamicEnded message that
            // follows this acquisition.
            DependencyService.Get<IConnectivitySocket>().StartPosturo(App.CurrentContext.CurrentSettingPosturo);


        }



        /// <summary>
        /// Shows the count, then decrements it; at zero it shows "-" and returns false to stop the
        /// timer. With Duration 5 the ticks show 5, 4, 3, 2, 1, and the sixth tick shows "-".
        /// </summary>
        private bool UpdateTextTimer()
        {
            TextTimer = _counter.ToString();

            if (_counter == 0)
            {
                TextTimer = "-";
                return false;
            }
            _counter--;
            return true;
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // Paired with the Unregister in OnDisappearing, so each appearance keeps a single
            // subscription; false means messages of derived types are not received.
            Messenger.Default.Register<BoardDynamicEnded>(this, BoardDynamicEnded, false);
            AsyncRun(() => LoadAsync());

        }

        public override void OnDisappearing()
        {
            // Leaving the page stops the socket stream, so no frames keep arriving into
            // BoardSource.
            DependencyService.Get<IConnectivitySocket>().Stop();//On reinitialise la trame 
            Messenger.Default.Unregister<BoardDynamicEnded>(this, BoardDynamicEnded);
        }


        private async void BoardDynamicEnded(BoardDynamicEnded obj)
        {
            IsRegisteringPhoto = true;
            await Task.Delay(50);

            BoardSource = BoardSource;

            // Polls every 200 ms until BoardFilename is non-empty; nothing in this class assigns
            // it, so the value has to arrive through the public setter before saving can go on.
            while (string.IsNullOrEmpty(BoardFilename))
                await Task.Delay(200);



            TextTimer = Traduction.Traduire("saving");
            SaveMeasure();
        }


        public async void SaveMeasure()
        {
            // Builds one Measure with a new Guid, the current duration and frequency, and a single
            // Capture that holds the frames collected in BoardSource and both file names. Num
            // comes from the patient service for this patient and the plate's distributor.
            var measure = new Measure()
            {
                Id = Guid.NewGuid(),
                Type = MeasureType.Posturo,
                Freq = App.CurrentContext.CurrentSettingPosturo.Freq,
                Duration = App.CurrentContext.CurrentSettingPosturo.Duration,
                Num = await DependencyService.Get<PatientService>().GetNumLock(Patient.Id, App.CurrentContext.CurrentPlateSettings.Distributor),
                Captures = new List<Capture>()
                {
                    new Capture()
                    {
                        Frames = BoardSource.Frames,
                        MediaFilename = MediaFilename,
                        BoardFilename = BoardFilename
                    }
                },
                Date = DateTime.Now
            };

            // Navigation happens only after the measure has been stored.
            await DependencyService.Get<PatientService>().AddMeasure(Patient.Id, measure);

            //On revient sur le carousel           
            Device.BeginInvokeOnMainThread(() =>
            {
                // The carousel opens at position 0, and this page is removed from the stack, so
                // going back does not return to the finished measurement.
                var vm = new MeasureCarouselViewModel() { Position = 0 };
                DependencyService.Get<NavigationService>()
                .Push(vm, NavigationOptions.RemoveCurrentFromNavigationStack);
            });


        }


        public async void LoadAsync_old()
        {
            if (!string.IsNullOrEmpty(DependencyService.Get<IConnectivityService>().GetSSID(true))
                && DependencyService.Get<IConnectivitySocket>().HasSuccessOnPing())
            {
                Readytowork = true;
                AskChoiceWifi = false;

                BoardSource = new BoardBytesSource();
                await Task.Delay(300);

                try
                {
                    DependencyService.Get<IConnectivitySocket>().SetSource(BoardSource);
                    //Polling automatique au demarrage 
                    DependencyService.Get<IConnectivitySocket>().Start();
                }
                catch (Exception)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Erreur", "Le device ne semble pas connecté.", "OK");
                    return;
                }

            }
            else
            {
                Device.BeginInvokeOnMainThread(() => {
                    AskChoiceWifi = true;
                    Readytowork = false;
                });
            }

            GetSettings();
            return;
        }



        /// <summary>
        /// Starts real-time streaming: it marks the page ready, attaches a new source, waits 300 ms
        /// and starts socket polling; a failure is reported on the main thread through
        /// DisplayAlertAndReloadSocket.
        /// </summary>
        private async void DebuttempsReel()
        {
            Readytowork = true;
            AskChoiceWifi = false;
            BoardSource = new BoardBytesSource();
            await Task.Delay(300);

            try
            {
                DependencyService.Get<IConnectivitySocket>().SetSource(BoardSource);
                //Polling automatique au demarrage 
                DependencyService.Get<IConnectivitySocket>().Start();
            }
            catch (Exception ex)
            {

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAndReloadSocket(ex);
                });
            }
        }


        /// <summary>
        /// Shows the exception message. For DeviceNotConnectedException it also waits 1 s, opens
        /// the Wi-Fi service and waits 2 s more before returning.
        /// </summary>
        private async Task DisplayAlertAndReloadSocket(Exception ex)
        {
            Device.BeginInvokeOnMainThread(() =>
                Application.Current.MainPage.DisplayAlert(Traduction.Traduire("erreur"), ex.Message, Traduction.Traduire("ok")));
            if (ex is Exceptions.DeviceNotConnectedException)
            {
                await Task.Delay(1000);
                await DependencyService.Get<IWifiService>().Open();
                await Task.Delay(2000);
            }
        }

        public async void LoadAsync()
        {

            // An empty stored SSID means the plate network has not been recorded. The first pass
            // opens the Wi-Fi manager and returns so the user can join the plate network. A later
            // pass, such as one from Loadavecdelay, saves the SSID in use at that point as the
            // plate's.
            if (App.CurrentContext.CurrentPlateSettings.PlateWifiSSID == "")
            {
                if (modereglage)
                {
                    App.CurrentContext.CurrentPlateSettings.PlateWifiSSID = DependencyService.Get<IConnectivityService>().GetSSID(false);
                    await DependencyService.Get<StorageService>().SaveObject<PlateSettings>(App.CurrentContext.CurrentPlateSettings, StorageNameConst.PlateSettings);
                    modereglage = false;
                }
                else
                {
                    DependencyService.Get<IConnectivityService>().OpenWifiManager();
                    modereglage = true;
                    return;
                }
            }


            //Test si nous avons le perimetre Wifi de la plate donc nous pouvons utilise les fonctionnalités TCP/IP
            if (DependencyService.Get<IConnectivityService>().GetSSID(false) == App.CurrentContext.CurrentPlateSettings.PlateWifiSSID)
            {
                // Streaming starts only if the plate answers AskSellerTypeAndSize; otherwise a
                // "Plate do not respond" alert is shown and the page is not marked ready.
                if (DependencyService.Get<IConnectivitySocket>().AskSellerTypeAndSize())
                {
                    DebuttempsReel();
                }
                else
                {
                    var ex = new Exception("Plate do not respond");
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Application.Current.MainPage.DisplayAlert("Erreur", ex.Message, "OK");
                    });
                }
            }
            else
            {
                try
                {
                    // When the phone is not on the plate's network, the method tries to switch to
                    // that network. Once the phone is on it, it calls itself again to go through
                    // the same-SSID branch; a switch still under way is checked by the
                    // connectivity change (Loadavecdelay).
                    bool wifiOk = DependencyService.Get<IConnectivityService>().ForceChoiceSSID(App.CurrentContext.CurrentPlateSettings.PlateWifiSSID, false);
                    // If the network cannot be forced, the page is marked not ready on the main
                    // thread; a switch that succeeds but has not finished is left to the
                    // connectivity callback.
                    if (wifiOk == false)
                    {
                        Device.BeginInvokeOnMainThread(() => { Readytowork = false; });
                    }
                    else if (DependencyService.Get<IConnectivityService>().GetSSID(false) == App.CurrentContext.CurrentPlateSettings.PlateWifiSSID)
                    {
                        LoadAsync();
                    }
                }
                catch (Exception ex)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlertAndReloadSocket(ex);
                    });
                }
            }

            // GetSettings runs after every pass except the early return that opens the Wi-Fi
            // manager, so a pass that calls itself runs it twice.
            GetSettings();
        }

        private async void GetSettings()
        {
            // Looks first in memory, then in storage, and finally creates defaults of 5 s at 5 Hz,
            // which it saves so later loads find them.
            if (App.CurrentContext.CurrentSettingPosturo == null)
                App.CurrentContext.CurrentSettingPosturo = await DependencyService.Get<StorageService>().LoadObject<SettingMeasure>(StorageNameConst.SettingPosturo);
            if (App.CurrentContext.CurrentSettingPosturo == null)
            {
                App.CurrentContext.CurrentSettingPosturo = new SettingMeasure()
                {
                    Duration = 5,
                    Freq = 5
                };
                await DependencyService.Get<StorageService>().SaveObject<SettingMeasure>(App.CurrentContext.CurrentSettingPosturo, StorageNameConst.SettingPosturo);
            }
            // With the defaults this reads "5 sec _ 5 Hz".
            SettingsText = String.Format("{0} sec _ {1} Hz", App.CurrentContext.CurrentSettingPosturo.Duration, App.CurrentContext.CurrentSettingPosturo.Freq);
        }

    }
}
