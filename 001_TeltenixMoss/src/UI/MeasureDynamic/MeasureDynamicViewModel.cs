/*
 * Runs a dynamic plate measurement made of two captures, each recorded from the plate and
 * optionally filmed, and saves them together as one Measure. OnAppearing subscribes to
 * BoardDynamicEnded and runs LoadAsync, which gets the phone onto the plate's stored Wi-Fi
 * network, checks that the plate answers and binds a new BoardBytesSource to the socket.
 * StartMeasure starts the plate with the shared dynamic settings. When the end message arrives,
 * BoardDynamicEnded waits for BoardFilename and then plays the frames back on a timer. The first
 * NextMeasure call moves the capture into the _first* fields and prepares a second one,
 * RetryMeasure discards the current capture, and the second NextMeasure call saves both through
 * SaveMeasure.
 */
using Teltenix.Moss.Models;

using Teltenix.Moss.Models.Messages;
using Teltenix.Moss.Services;
using Teltenix.Moss.UI.MeasureCarousel;

using Newtonsoft.Json;
using Plugin.Connectivity;
using SkiaSharp;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Teltenix.Moss.UI.MeasureDynamic
{
    public class MeasureDynamicViewModel : ViewModelExtended
    {
        
        #region variables
        /// <summary>
        /// Set to true when LoadAsync found no plate SSID and opened the Wi-Fi manager; the next
        /// LoadAsync call then takes the SSID the phone has joined as the plate's and resets it to
        /// false.
        /// </summary>
        bool modereglage = false;
        
        /// <summary>
        /// Null while the first capture is under way. Once NextMeasure copies the first capture
        /// here, it marks the second capture: NextMeasure then saves, RetryMeasure restores the
        /// camera differently, and OpenParameters does nothing.
        /// </summary>
        BoardBytesSource _firstBoardSource = null;
        string _firstBoardFileName = null;
        string _firstMediaFilename = null;
        BoardBytesSource _boardSource;
        bool _isCameraVisible;
        bool _isButtonCameraVisible;
        /// <summary>
        /// Camera visibility recorded when a recording ends, so that NextMeasure and RetryMeasure
        /// can give the next capture the same camera setting.
        /// </summary>
        bool IsPremierEnrCameraVisible;
        bool _isRecording;
        string _mediaFilename;
        string _settingsText;
        string _labelText;
        string _boardFilename;
        bool _isRegisteringPhoto;
        double _previewOpacity;
        double _firstFootRegisterButtonOpacity;
        bool _firstFootRegisterButtonVisibility;
        bool _cancelButtonVisibility;
        bool _validButtonVisibility;
        /// <summary>
        /// NextMeasure sets this false on entry and back to true when it finishes, including after
        /// the awaited save.
        /// </summary>
        bool _validButEn = true;
        /// <summary>
        /// Backing field of AskChoiceWifi, and the next one is the backing field of Readytowork,
        /// despite their names.
        /// </summary>
        bool _hasConnectivityIssue;
        bool _hasConnectivitySuccess;
        int _currentPosition;
        bool _runTimer;
        #endregion


        #region properties
        /// <summary>
        /// Read from the shared context on every access, so it follows any change of the current
        /// patient.
        /// </summary>
        public Models.Patient Patient { get { return App.CurrentContext.CurrentPatient; } }

        public BoardBytesSource BoardSource
        {
            get
            {
                return _boardSource;
            }
            set
            {
                Set(() => BoardSource, ref _boardSource, value);
            }
        }

        public Command StartMeasureCmd { get; set; }
        public Command RetryMeasureCmd { get; set; }
        public Command NextMeasureCmd { get; set; }
        public Command OpenCameraCmd { get; set; }
        public Command SaveMeasureCmd { get; set; }
        public Command OpenParametersCmd { get; set; }
        public Command OpenWifiManagerCmd { get; set; }

        public bool IsCameraVisible
        {
            get
            {
                return _isCameraVisible;
            }
            set
            {
                // A true value is only stored if camera permission is granted; otherwise the
                // camera stays hidden.
                if (value == true)
                {
                    var permissionsvc = DependencyService.Get<IPermissionService>();
                    if (permissionsvc.Camerapermission())
                        Set(() => IsCameraVisible, ref _isCameraVisible, value);
                }
                else
                {
                    Set(() => IsCameraVisible, ref _isCameraVisible, value);
                }
                // Runs on every set, including a refused one, so the camera button is always the
                // inverse of the stored visibility.
                IsButtonCameraVisible = !_isCameraVisible;
            }
        }

        public bool IsButtonCameraVisible
        {
            get
            {
                return _isButtonCameraVisible;
            }
            set
            {
                Set(() => IsButtonCameraVisible, ref _isButtonCameraVisible, value);
            }
        }
        public bool IsRecording
        {
            get
            {
                return _isRecording;
            }
            set
            {
                Set(() => IsRecording, ref _isRecording, value);
            }
        }

        public string MediaFilename
        {
            get
            {
                return _mediaFilename;
            }
            set
            {
                Set(() => MediaFilename, ref _mediaFilename, value);
            }
        }

        public string SettingsText
        {
            get
            {
                return _settingsText;
            }
            set
            {
                Set(() => SettingsText, ref _settingsText, value);
            }
        }
        public string LabelText
        {
            get
            {
                return _labelText;
            }
            set
            {
                Set(() => LabelText, ref _labelText, value);
            }
        }

        public string BoardFilename
        {
            get
            {
                return _boardFilename;
            }
            set
            {
                Set(() => BoardFilename, ref _boardFilename, value);
            }
        }
        public bool IsRegisteringPhoto
        {
            get
            {
                return _isRegisteringPhoto;
            }
            set
            {
                Set(() => IsRegisteringPhoto, ref _isRegisteringPhoto, value);
            }
        }

        public bool ValidButEn
        {
            get
            {
                return _validButEn;
            }
            set
            {
                Set(() => ValidButEn, ref _validButEn, value);
            }
        }

        public double PreviewOpacity
        {
            get
            {
                return _previewOpacity;
            }
            set
            {
                Set(() => PreviewOpacity, ref _previewOpacity, value);
            }
        }

        public double FirstFootRegisterButtonOpacity
        {
            get
            {
                return _firstFootRegisterButtonOpacity;
            }
            set
            {
                Set(() => FirstFootRegisterButtonOpacity, ref _firstFootRegisterButtonOpacity, value);
                // Ties the preview to the register button: opacity exactly 1 (ready to record)
                // dims the preview to 0.3, while any other value, such as 0.4 from StartMeasure or
                // from Readytowork false, shows it at 1.
                if(_firstFootRegisterButtonOpacity == 1)
                {
                    PreviewOpacity = 0.3;
                }
                else
                {
                    PreviewOpacity = 1;
                }
            }
        }
        public bool FirstFootRegisterButtonVisibility
        {
            get
            {
                return _firstFootRegisterButtonVisibility;
            }
            set
            {
                Set(() => FirstFootRegisterButtonVisibility, ref _firstFootRegisterButtonVisibility, value);
            }
        }
        public bool CancelButtonVisibility
        {
            get
            {
                return _cancelButtonVisibility;
            }
            set
            {
                Set(() => CancelButtonVisibility, ref _cancelButtonVisibility, value);
            }
        }
        public bool ValidButtonVisibility
        {
            get
            {
                return _validButtonVisibility;
            }
            set
            {
                Set(() => ValidButtonVisibility, ref _validButtonVisibility, value);
            }
        }

        public bool AskChoiceWifi
        {
            get
            {
                return _hasConnectivityIssue;
            }

            set
            {
                Set(() => AskChoiceWifi, ref _hasConnectivityIssue, value);
            }
        }
        public bool Readytowork
        {
            get
            {
                return _hasConnectivitySuccess;
            }

            set
            {
                Set(() => Readytowork, ref _hasConnectivitySuccess, value);
                // Chains into the button opacity and from there into the preview: false gives
                // button 0.4 and preview 1, true gives button 1 and preview 0.3.
                if (_hasConnectivitySuccess == false)
                {
                    FirstFootRegisterButtonOpacity = 0.4;
                }
                else
                {
                    FirstFootRegisterButtonOpacity = 1;
                }
                    
            }
        }


        public int CurrentPosition
        {
            get
            {
                return _currentPosition;
            }
            set
            {
                Set(() => CurrentPosition, ref _currentPosition, value);
            }
        }
        public bool RunTimer
        {
            get
            {
                return _runTimer;
            }
            // Also the continue flag of the preview timer, because UpdatePosition returns it;
            // setting it false stops the timer at its next tick.
            set { Set(ref _runTimer, value); }
        }

        #endregion

        #region constructor
        public MeasureDynamicViewModel()
        {
            StartMeasureCmd = new Command(StartMeasure);
            OpenCameraCmd = new Command(OpenCamera);
            NextMeasureCmd = new Command(NextMeasure);
            RetryMeasureCmd = new Command(RetryMeasure);
            OpenParametersCmd = new Command(OpenParameters);
            OpenWifiManagerCmd = new Command(OpenWifiManager);
            // Setting the opacity to 1 first dims the preview to 0.3; the queued Readytowork false
            // from the next call later brings the button to 0.4 and the preview to 1.
            FirstFootRegisterButtonOpacity = 1;
            FirstFootRegisterButtonVisibility = true;
            PretPourDynamique(false);
            
            LabelText = Traduction.Traduire("piedg");
        }
        #endregion

        #region methods



        void OpenWifiManager(object obj)
        {
            var svrconnectivity = DependencyService.Get<IConnectivityService>();
            svrconnectivity.OpenWifiManager();
        }

        void OpenParameters(object obj)
        {
            // Settings can only be opened before the first capture is stored, so both captures of
            // a measure share the same duration and frequency.
            if (_firstBoardSource == null)
            {
                DependencyService.Get<NavigationService>().PushModal<SettingDynamicViewModel>();
            }
        }

        bool CanSaveMeasure(object arg)
        {
            return !FirstFootRegisterButtonVisibility;
        }

        public override void OnConnectivityChanged()
        {
            base.OnConnectivityChanged();

            // A network change is not acted on at once; Loadavecdelay waits and then retries the
            // plate connection.
            Loadavecdelay();
        }
        async void Loadavecdelay()
        {
            // The three seconds give the new connection time to settle before the SSID is read.
            await Task.Delay(3000);
           // The "&!" is a non-short-circuit AND with a negated operand: LoadAsync is retried only
           // when an SSID is reported and the view is not already ready.
           if (DependencyService.Get<IConnectivityService>().GetSSID(true) != "" &! Readytowork)
                LoadAsync();
        }

        void OpenCamera(object obj)
        {
            IsCameraVisible = !IsCameraVisible;
        }

        async void StartMeasure(object obj)
        {
            // Awaits the storage permission result, because recordings are written to storage.
            var perm = await DependencyService.Get<IPermissionService>().StockagePermission();
            if (perm)
            {
                // Resets playback, and the 0.4 opacity also sets the preview back to full opacity
                // while recording.
                CurrentPosition = 0;
                FirstFootRegisterButtonOpacity = 0.4;
                // The plate receives the shared dynamic settings that GetSettings loaded or
                // created.
                DependencyService.Get<IConnectivitySocket>().StartDynamic(App.CurrentContext.CurrentSettingDynamic);

                if (IsCameraVisible)
                {
                    // A new GUID-based name per recording keeps video files from overwriting each
                    // other; no file name is set and nothing is filmed when the camera is hidden.
                    MediaFilename = "Video" + Guid.NewGuid() + ".mp4";
                    IsRecording = true;
                }
            }
        }

        #region nav methods
        public override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribes before connecting so the end of a recording reaches this instance;
            // OnDisappearing removes the same handler.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<BoardDynamicEnded>(this, BoardDynamicEnded);
            
            AsyncRun(() =>
            {
                // Runs through AsyncRun, so LoadAsync may run off the main thread, which is why it
                // marshals UI changes and alerts.
                LoadAsync();
                
            }, TaskOptions.None);

        }

        public override void OnDisappearing()
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<BoardDynamicEnded>(this, BoardDynamicEnded);
        }

        // AVEC WIFI
        public async void LoadAsync_old()
        {
            if (!string.IsNullOrEmpty(DependencyService.Get<IConnectivityService>().GetSSID(true)) && DependencyService.Get<IConnectivitySocket>().HasSuccessOnPing())
            {
                Readytowork = true;
                AskChoiceWifi = false;
                BoardSource = new BoardBytesSource();
                await Task.Delay(300);
                try
                {
                    DependencyService.Get<IConnectivitySocket>().SetSource(BoardSource);
                }
                catch (Exception)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Traduction.Traduire("erreur"),
                        Traduction.Traduire("platenoconnect"), Traduction.Traduire("ok"));
                    return;
                }
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    AskChoiceWifi = true;
                    Readytowork = false;
                });
            }
            GetSettings();
        }

        /// <summary>
        /// Queues its changes on the main thread because callers may run on a background task. True
        /// clears AskChoiceWifi and marks ready; false only clears Readytowork and leaves
        /// AskChoiceWifi as it was.
        /// </summary>
        private void PretPourDynamique(bool etat)
        {
            if (etat == true)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    AskChoiceWifi = false;
                    Readytowork = true;
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Readytowork = false;
                });
            }
        }

        public async void LoadAsync()
        {
            // When the stored plate SSID is empty, the first call opens the Wi-Fi manager and
            // returns without loading settings; the next call stores whatever network the phone is
            // on as the plate's SSID and saves it.
            if (App.CurrentContext.CurrentPlateSettings.PlateWifiSSID == "")
            {
                if (modereglage ==  false)
                {

                    PretPourDynamique(false);

                    DependencyService.Get<IConnectivityService>().OpenWifiManager();
                    modereglage = true;
                    return;
                }
                else
                {
                    App.CurrentContext.CurrentPlateSettings.PlateWifiSSID = DependencyService.Get<IConnectivityService>().GetSSID(false);
                    await DependencyService.Get<StorageService>().SaveObject<PlateSettings>(App.CurrentContext.CurrentPlateSettings, StorageNameConst.PlateSettings);
                    modereglage = false;
                }
            }

            // The plate is only queried once the phone is on the plate's network;
            // AskSellerTypeAndSize tells whether the plate answers.
            if (DependencyService.Get<IConnectivityService>().GetSSID(false) == App.CurrentContext.CurrentPlateSettings.PlateWifiSSID)
            {
                if (DependencyService.Get<IConnectivitySocket>().AskSellerTypeAndSize())
                {
                    PretPourDynamique(true);
                    // Each successful connection binds a fresh source, so frames from an earlier
                    // session are not mixed in.
                    BoardSource = new BoardBytesSource();
                    DependencyService.Get<IConnectivitySocket>().SetSource(BoardSource);
                }
                else
                {
                    // The exception only carries the translated message for the alert.
                    var ex = new Exception(Traduction.Traduire("platerepondpas"));

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Traduction.Traduire("erreur"), ex.Message, Traduction.Traduire("ok"));
                    });

                }
            }
            else
            {
                PretPourDynamique(false);
                try
                {

                    // Tries to switch to the plate's network. Once the phone is on it LoadAsync is
                    // called again to check the plate; a switch still under way is checked by the
                    // connectivity change (Loadavecdelay). The nested call also runs GetSettings,
                    // so that path runs it twice.
                    if (!DependencyService.Get<IConnectivityService>().ForceChoiceSSID(App.CurrentContext.CurrentPlateSettings.PlateWifiSSID, false))
                    {
                        PretPourDynamique(false);
                    }
                    else if (DependencyService.Get<IConnectivityService>().GetSSID(false) == App.CurrentContext.CurrentPlateSettings.PlateWifiSSID) { LoadAsync(); }

                }
                catch (Exception ex)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Erreur", ex.Message, "OK");
                    });

                }
            }

            // Reached on every path except the early return that opens the Wi-Fi manager.
            GetSettings();
        }
        #endregion

        private async void GetSettings()
        {
            // The settings are loaded from storage only while the shared context holds none.
            if (App.CurrentContext.CurrentSettingDynamic == null)
                App.CurrentContext.CurrentSettingDynamic = await DependencyService.Get<StorageService>().LoadObject<Models.SettingMeasure>(StorageNameConst.SettingDynamic);

                // Despite the indentation, this check and the SettingsText line run on every call.
                // When nothing was stored, defaults of 1 second at 100 Hz are created and saved,
                // giving the text " 1 sec _ 100 Hz".
                if (App.CurrentContext.CurrentSettingDynamic == null)
                {
                    App.CurrentContext.CurrentSettingDynamic = new Models.SettingMeasure() { Duration = 1, Freq = 100 };
                    await DependencyService.Get<StorageService>().SaveObject<Models.SettingMeasure>(App.CurrentContext.CurrentSettingDynamic, StorageNameConst.SettingDynamic);
                }
                SettingsText = $" {App.CurrentContext.CurrentSettingDynamic.Duration} sec _ {App.CurrentContext.CurrentSettingDynamic.Freq} Hz";
            
        }

        async void BoardDynamicEnded(BoardDynamicEnded obj)
        {
            // Switches the screen from recording to review: hides the register button and shows
            // the cancel and confirm buttons.
            IsRecording = false;
            FirstFootRegisterButtonVisibility = false;

            CancelButtonVisibility = true;
            ValidButtonVisibility = true;
            // Records whether this capture was filmed, so the next capture or a retry uses the
            // same camera setting.
            IsPremierEnrCameraVisible = IsCameraVisible;
            IsRegisteringPhoto = true;
            await Task.Delay(50);
            CurrentPosition = 0;
            // Polls every 200 ms for as long as BoardFilename stays empty, holding the position at
            // -1. The first timer tick then moves it to 0.
            while (string.IsNullOrEmpty(BoardFilename))
            {
                await Task.Delay(200);
                CurrentPosition = -1;
            }
            StartPreview();
        }

        async void RetryMeasure(object obj)
        {
            // Stops the socket before binding a new source, so the discarded capture gets no more
            // frames.
            DependencyService.Get<IConnectivitySocket>().Stop();
            BoardSource = new BoardBytesSource();
            // Cleared so that the next BoardDynamicEnded waits for the file name of the new
            // recording.
            BoardFilename = null;
            DependencyService.Get<IConnectivitySocket>().SetSource(BoardSource);
            FirstFootRegisterButtonVisibility = true;
            FirstFootRegisterButtonOpacity = 1;
            CancelButtonVisibility = false;
            ValidButtonVisibility = false;
            // Stops the preview timer at its next tick.
            RunTimer = false;
            if (_firstBoardSource == null)
            {
                IsCameraVisible = false;

            }
            else
            {
                // On the second capture, the camera is turned off and back on after 300 ms when
                // the first capture was filmed. Otherwise both the camera and its button stay
                // hidden, so the retried capture is also recorded without video.
                if (IsPremierEnrCameraVisible)
                {
                    IsCameraVisible = false;
                    await Task.Delay(300);
                    IsCameraVisible = true;
                }
                else
                {
                    IsCameraVisible = false;
                    // Needed because setting IsCameraVisible to false has just made the button
                    // visible again.
                    IsButtonCameraVisible = false;
                }
            }

        }

        async void NextMeasure(object obj)
        {
            ValidButEn = false;
            // First call: keeps the finished capture in the _first* fields and prepares the
            // second. Any later call, once _firstBoardSource is set, saves the measure.
            if (_firstBoardSource == null)
            {
                RunTimer = false;
                _firstBoardSource = BoardSource;
                _firstBoardFileName = BoardFilename;
                BoardFilename = null;
                if (IsCameraVisible)
                {
                    // Without the camera, the first media file name stays null.
                    _firstMediaFilename = MediaFilename;

                }
                // A name is prepared in advance; StartMeasure replaces it with a new one when the
                // camera is visible.
                MediaFilename = "Video" + Guid.NewGuid() + ".mp4";

                BoardSource = new BoardBytesSource();
                DependencyService.Get<IConnectivitySocket>().SetSource(BoardSource);
                FirstFootRegisterButtonVisibility = true;
                FirstFootRegisterButtonOpacity = 1;
                CancelButtonVisibility = false;
                ValidButtonVisibility = false;
                LabelText = Traduction.Traduire("piedd");
                IsCameraVisible = false;
                IsButtonCameraVisible = false;
                // The 300 ms pause between hiding and showing lets the camera close before it is
                // shown again with the first capture's setting.
                await Task.Delay(300);
                IsCameraVisible = IsPremierEnrCameraVisible;
                if (!IsPremierEnrCameraVisible)
                {
                    IsButtonCameraVisible = false;
                }

            }
            else
            {
                RunTimer = false;
                // IsLoaded is cleared while the measure is saved and set back afterwards.
                IsLoaded = false;
                await SaveMeasure();
                IsLoaded = true;
                
            }
            ValidButEn = true;
        }

        void StartPreview()
        {
            RunTimer = true;
            // The timer ticks every 160 ms for as long as UpdatePosition returns true, that is
            // until RunTimer is cleared.
            Device.StartTimer(TimeSpan.FromMilliseconds(160), UpdatePosition);
        }

        /// <summary>
        /// Advances the preview by one frame per tick and wraps to 1 rather than 0. With 5 frames
        /// the positions run 0,1,2,3,4,1,2,… after the -1 set by BoardDynamicEnded. When there is
        /// no source or no frames, the position stays unchanged but the timer keeps running.
        /// </summary>
        bool UpdatePosition()
        {
            if (RunTimer)
            {
                if (BoardSource?.Frames != null)
                {
                    int max = BoardSource.Frames.Count;
                    
                    if (CurrentPosition < max -1)
                    {

                        CurrentPosition++;
                    }
                    else
                    {
                        CurrentPosition = 1;
                    }
                }
            }
            return RunTimer;
        }

        /// <summary>
        /// Expects _firstBoardSource to hold the first capture, which the first NextMeasure call
        /// sets; the current source provides the second capture.
        /// </summary>
        public async Task SaveMeasure()
        {
            var measure = new Measure
            {

                Id = Guid.NewGuid(),
                Type = MeasureType.Dynamic,
                Freq = App.CurrentContext.CurrentSettingDynamic.Freq,
                Duration = App.CurrentContext.CurrentSettingDynamic.Duration,
                Num = await DependencyService.Get<PatientService>().GetNumLock(Patient.Id, App.CurrentContext.CurrentPlateSettings.Distributor),
            };

            if (!IsCameraVisible)
            {
                // Without the camera, the second capture is saved with no media file name, like
                // the first.
                MediaFilename = null;
            }

            // The capture order is fixed: first capture, then the current one.
            measure.Captures = new System.Collections.Generic.List<Capture>()
            {
                new Capture
                {
                    Frames = _firstBoardSource.Frames,
                    MediaFilename = _firstMediaFilename,
                    BoardFilename = _firstBoardFileName
                },
                new Capture
                {
                    Frames = BoardSource.Frames,
                    MediaFilename = MediaFilename,
                    BoardFilename = BoardFilename
                }
            };
            
            measure.Date = DateTime.Now;
            
            await DependencyService.Get<PatientService>().AddMeasure(Patient.Id, measure);

            // The carousel opens at the first capture, and the navigation option removes this
            // screen from the back stack.
            var vm = new MeasureCarouselViewModel
            {
                Position = 0
            };
            
            // Suppression ecran DYN
            await DependencyService.Get<NavigationService>().Push(vm, NavigationOptions.RemoveCurrentFromNavigationStack);
        }

#endregion


    }
}
