/*
 * Runs the static-measure screen: it joins the plate's Wi-Fi network, streams board frames from
 * IConnectivitySocket into a BoardBytesSource, and on save stores the frames with an optional
 * photo as a new Measure for the current patient. OnAppearing starts LoadAsync. On Android and
 * iOS, LoadAsync either opens the Wi-Fi manager and sets modereglage, or checks the current SSID
 * against the stored plate SSID and calls DebuttempsReel to start streaming. After the user
 * changes networks, OnConnectivityChanged waits and runs LoadAsync again, which finishes the pass
 * that modereglage left open. SaveMeasure turns its own command off while it runs, using
 * canDoCommandSave. OnDisappearing always stops the socket.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using Xamarin.Forms;

using Teltenix.Moss.Models;
using Teltenix.Moss.Models.Messages;
using Teltenix.Moss.Services;
using Newtonsoft.Json;
using Teltenix.Moss.Exceptions;

namespace Teltenix.Moss.UI.MeasureStatic
{
    public class MeasureStaticViewModel : Models.ViewModelExtended
    {
        public MeasureStaticViewModel()
        {

            // The can-execute lambda reads this.SaveMeasureCmd only when it is evaluated, which
            // happens after the assignment here, so the identity check in ReadInitiateNewCommand
            // finds the finished command.
            SaveMeasureCmd = new Command(async () => await SaveMeasure(), () => ReadInitiateNewCommand(this.SaveMeasureCmd));
            OpenCameraCmd = new Command(OpenCamera);
            TakePhotoCmd = new Command(TakePhoto);
            OpenWifiManagerCmd = new Command(OpenWifiManager);
        }

        public Patient Patient
        {
            // Read from the shared app context on every access, so it always gives the patient
            // that is current at that moment.
            get { return App.CurrentContext.CurrentPatient; }
        }

        private BoardBytesSource _boardSource;
        public BoardBytesSource BoardSource
        {
            get { return _boardSource; }
            set { Set(() => BoardSource, ref _boardSource, value); }
        }


        
        public Command SaveMeasureCmd { get; set; }
        public Command OpenCameraCmd { get; set; }
        public Command TakePhotoCmd { get; set; }
        public Command OpenWifiManagerCmd { get; set; }

        private void OpenWifiManager(object obj)
        {

            DependencyService.Get<IConnectivityService>().OpenWifiManager();
        }

        /// <summary>
        /// Set to true once the Wi-Fi manager has been opened because no plate SSID is stored. The
        /// next LoadAsync pass (or saveparaios on iOS) reads the chosen SSID, saves it and clears
        /// the flag.
        /// </summary>
        private bool modereglage=false;

        private bool _isCameraVisible;
        public bool IsCameraVisible
        {
            get { return _isCameraVisible; }
            set {
                // Turning the camera on takes effect only when the permission check returns true;
                // otherwise the field stays false and no change is raised. Turning it off always
                // applies.
                if (value == true)
                {
                    var service = DependencyService.Get<IPermissionService>();
                    if (service.Camerapermission())
                    {
                        Set(() => IsCameraVisible, ref _isCameraVisible, value);
                    }
                }
                else
                {
                    Set(() => IsCameraVisible, ref _isCameraVisible, value);
                }
                
               }
        }

        private bool _hasConnectivityIssue;
        public bool AskChoiceWifi
        {
            get { return _hasConnectivityIssue; }
            set { Set(() => AskChoiceWifi, ref _hasConnectivityIssue, value); }
        }
        private bool _hasConnectivitySuccess;
        public bool Readytowork
        {
            get { return _hasConnectivitySuccess; }
            set { Set(() => Readytowork, ref _hasConnectivitySuccess, value); }
        }

        private string _mediaFilename;
        public string MediaFilename
        {
            get { return _mediaFilename; }
            set { Set(() => MediaFilename, ref _mediaFilename, value); }
        }

        private string _choixWifi;
        public string ChoixWifi
        {
            get
            {
                // The getter ignores _choixWifi and picks one of two translated texts, depending
                // on whether a plate SSID has been stored. The setter only stores the value and
                // raises a change.
                if (App.CurrentContext.CurrentPlateSettings.PlateWifiSSID == "" )
                {
                    return Traduction.Traduire("choixplate");
                }
                return Traduction.Traduire("choixresplate");
            }
            set { Set(() => ChoixWifi, ref _choixWifi, value); }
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

        private bool canDoCommandSave = true;
        /// <summary>
        /// Only SaveMeasureCmd is gated, by canDoCommandSave; any other command passed in reports
        /// that it can run.
        /// </summary>
        private bool ReadInitiateNewCommand(Command lacommand)
        {
            
                bool yes = true;

                if (lacommand.Equals(this.SaveMeasureCmd))
                {
                    yes = canDoCommandSave;
                }
                return yes;
        }
        private void WriteInitiateNewCommand(bool value, Command lacommand)
        {
                if (lacommand.Equals(this.SaveMeasureCmd))
                {
                    canDoCommandSave = value;
                }

                // ChangeCanExecute makes bound controls ask ReadInitiateNewCommand again, so they
                // pick up the new flag.
                lacommand.ChangeCanExecute();
        }
        private async Task SaveMeasure()
        {

            // Turned off before the first await, so taps made while the save is waiting cannot
            // start a second save.
            WriteInitiateNewCommand(false, SaveMeasureCmd);
            IsRegisteringPhoto = true;

            // A photo is requested only when the camera is shown and none has been taken yet. The
            // loop then polls every 100 ms until MediaFilename is filled in from outside this
            // method.
            if (IsCameraVisible & String.IsNullOrEmpty(MediaFilename))
            {
                // Prendre une photo
                Messenger.Default.Send(new TakePhotoMsg());
                while (String.IsNullOrEmpty(MediaFilename))
                {
                    await Task.Delay(100);
                }
            }

            // On attend d'avoir la planche
            while (String.IsNullOrEmpty(BoardFilename))
            {
                await Task.Delay(100);
            }

            // Si on a annulé, sortir...
            if (BoardFilename == "Annuler")
            {
                // BoardFilename goes back to null so the next save waits for a fresh board name
                // instead of seeing the cancel value again.
                IsRegisteringPhoto = false;
                BoardFilename = null;
                WriteInitiateNewCommand(true, SaveMeasureCmd);
                return;
            }

            
            // Créer la mesure
            DependencyService.Get<IConnectivitySocket>().Stop();
            try
            {
                // Each saved measure gets a new Guid and exactly one capture, which the next lines
                // fill in.
                var measure = new Measure()
                {
                    Id = Guid.NewGuid(),
                    Type = MeasureType.Static,
                    Captures = new System.Collections.Generic.List<Capture>() { new Capture() },
                };

                measure.Captures[0].Frames = BoardSource.Frames.ToList();
                measure.Captures[0].MediaFilename = MediaFilename;
                measure.Captures[0].BoardFilename = BoardFilename;
                measure.Date = DateTime.Now;

                // The measure number comes from the patient service, using the patient id and the
                // plate's distributor, before the measure is added.
                measure.Num = await DependencyService.Get<PatientService>().GetNumLock(Patient.Id,App.CurrentContext.CurrentPlateSettings.Distributor);

                await DependencyService.Get<PatientService>().AddMeasure(Patient.Id, measure);

                var measurePage = new MeasureCarousel.MeasureCarouselViewModel
                {         
                    Position = 0
                };

                // The carousel opens at position 0 and this page is taken off the navigation
                // stack.
                await DependencyService.Get<NavigationService>().Push(measurePage, NavigationOptions.RemoveCurrentFromNavigationStack);
            }
            catch (Exception ex)
            {
                // A save that fails is shown, and the user can save again as after a cancel.
                IsRegisteringPhoto = false;
                BoardFilename = null;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Traduction.Traduire("erreur"), ex.Message, Traduction.Traduire("ok"));
            }

            // The command is re-enabled on every path.
            WriteInitiateNewCommand(true, SaveMeasureCmd);
        }

        override public void OnAppearing()
        {
            base.OnAppearing();
            // The load is started through AsyncRun and is not awaited here.
            AsyncRun(() => LoadAsync() , TaskOptions.None);
        }

        override public void OnDisappearing()
        {
            //IOS SAVE WIFI CONTINUE EDITING
            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS, an SSID chosen in the Wi-Fi settings is saved when the page is left.
                saveparaios();
            }
            DependencyService.Get<IConnectivitySocket>().Stop();
        }

        public async void saveparaios()
        {
            // Does nothing unless settings mode is on. Otherwise it reads the SSID with
            // GetSSID(true), saves the plate settings and leaves settings mode.
            if (modereglage)
            {
               App.CurrentContext.CurrentPlateSettings.PlateWifiSSID = DependencyService.Get<IConnectivityService>().GetSSID(true);

                await DependencyService.Get<StorageService>().SaveObject(
                                       App.CurrentContext.CurrentPlateSettings, StorageNameConst.PlateSettings, null); modereglage = false;
            }
        }
        private void OpenCamera(object obj)
        {
            // The toggle goes through the IsCameraVisible setter, so showing the camera still
            // needs the permission check to pass.
            IsCameraVisible = !IsCameraVisible;
        }

        private void TakePhoto(object obj)
        {
            try
            {
                // Any exception from sending the message is caught and ignored.
                Messenger.Default.Send(new TakePhotoMsg());
            }
            catch (Exception ){ }
        }
        private async void DebuttempsReel()
        {
            // Readytowork is set on the main thread. A new BoardBytesSource then replaces the old
            // one, and after 300 ms the socket is pointed at it and started.
            Device.BeginInvokeOnMainThread(() =>
            Readytowork = true);
            BoardSource = new BoardBytesSource();
            await Task.Delay(300);
            try
            {
                DependencyService.Get<IConnectivitySocket>().SetSource(BoardSource);
                DependencyService.Get<IConnectivitySocket>().Start();
            }
            catch (Exception ex)
            {
                // Not streaming after all: a connectivity change may load again.
                Device.BeginInvokeOnMainThread(() => Readytowork = false);
                // Affiche l'alerte
                Device.BeginInvokeOnMainThread(async () => await DisplayAlertAndReloadSocket(ex));
            }
        }


        /// <summary>
        /// Counts forced network switches. It is only ever increased, so ForceChoiceSSID is tried
        /// at most once for the life of this view model.
        /// </summary>
        private int NbforceReco = 0;
        /// <summary>
        /// The Android and iOS branches follow the same steps: open the Wi-Fi manager if no SSID is
        /// stored, store the chosen SSID on the next pass, then start streaming only when the
        /// current network matches and the plate answers AskSellerTypeAndSize.
        /// </summary>
        public async void LoadAsync()
         {
            //verif iOS / Android choix wifi ou choix ok resfesher page apres settingsvm

            if (Device.RuntimePlatform == Device.Android)
            {
                //verif que je doit changé de réseau wifi
                if (App.CurrentContext.CurrentPlateSettings.PlateWifiSSID == "" )
                {
                    // First pass: the Wi-Fi manager opens and the method returns. The connectivity
                    // change that follows brings LoadAsync back here with modereglage set.
                    if (!modereglage)
                    {
                        //ouvrir la fenetre
                        DependencyService.Get<IConnectivityService>().OpenWifiManager();
                        modereglage = true;
                        return;

                    }
                    else
                    {
                       var ssid = DependencyService.Get<IConnectivityService>().GetSSID(false);
                        //pour etre sur que SSID est bien saississable dans original
                        if (ssid.Split(new string[] { "_SVR_" }, StringSplitOptions.None).Count() == 2)
                        {

                           App.CurrentContext.CurrentPlateSettings.PlateWifiSSID = ssid;
                            await DependencyService.Get<StorageService>().SaveObject(
                            App.CurrentContext.CurrentPlateSettings, StorageNameConst.PlateSettings,null);
                            modereglage = false;
                        }
                        else
                        {
                            return;
                        }
                    }
                }
                                      
                //verif si on est pas encore icic sur le bon réseau
                if (!modereglage)
                {
                    // Android compares GetSSID(false) with the stored plate SSID; the iOS branch
                    // uses GetSSID(true).
                    if (DependencyService.Get<IConnectivityService>().GetSSID(false) == App.CurrentContext.CurrentPlateSettings.PlateWifiSSID)
                    {
                        //tout est bon on connecte et lancer

                        if (DependencyService.Get<IConnectivitySocket>().AskSellerTypeAndSize())
                        {
                            DebuttempsReel();
                        }
                        else
                        {
                            //l'utilisateur n'a pas selectioné le bon reseau ou un pb de PLATE
                            // erreur de connection a la prothèse
                            Exception ex = new Exception(Traduction.Traduire("platerepondpas"));
                            // Only an alert is shown here; Readytowork is left as it was.
                            Device.BeginInvokeOnMainThread(() => Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Traduction.Traduire("erreur"), ex.Message, Traduction.Traduire("ok")));
                        }
                    }
                    else
                    {
                        //on est pas connecté au bon reseau -> on chosit le bon reseau
                        try
                        {
                            //en cas d'absence de wifi
                            if (NbforceReco == 0)
                            {
                                NbforceReco++;
                                if (!DependencyService.Get<IConnectivityService>().ForceChoiceSSID(App.CurrentContext.CurrentPlateSettings.PlateWifiSSID, false))
                                {
                                    Device.BeginInvokeOnMainThread(() => Readytowork = false);
                                    return;
                                }
                                else
                                {
                                    LoadAsync();
                                }
                            }
                            //fin en cas d'absence de wifi
                        }
                        catch (Exception ex)
                        {
                            // Affiche l'alerte
                            Device.BeginInvokeOnMainThread(async () => await DisplayAlertAndReloadSocket(ex));
                        }
                    }
                }
            }
            else
            {
                // Gestion séparé de l'iOs car l'ios en cas de défaut e pop un écran
                //verif que je doit changé de réseau wifi
                if (App.CurrentContext.CurrentPlateSettings.PlateWifiSSID == "" )
                {
                    // On iOS the Wi-Fi manager is opened from the main thread. modereglage is set
                    // and the method returns before that posted action runs.
                    if (!modereglage)
                    {
                        //ouvrir la fenetre
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            Readytowork = false;
                            DependencyService.Get<IConnectivityService>().OpenWifiManager();
                        });
                        
                            modereglage = true;
                            return;

                    }
                    else
                    {
                        // saveparaios is not awaited, and this pass does not connect. Streaming
                        // starts on a later LoadAsync, once the SSID is stored and matches.
                        saveparaios();
                        
                    }
                }
                else if (DependencyService.Get<IConnectivityService>().GetSSID(true).Equals( App.CurrentContext.CurrentPlateSettings.PlateWifiSSID ))
                {
                    //tout est bon on connecte et lancer

                    if (DependencyService.Get<IConnectivitySocket>().AskSellerTypeAndSize())
                    {
                        DebuttempsReel();
                    }
                    else
                    {
                        //l'utilisateur n'a pas selectioné le bon reseau ou un pb de PLATE
                        // erreur de connection a la prothèse
                        Exception ex = new Exception(Traduction.Traduire("platerepondpas"));
                        Device.BeginInvokeOnMainThread(() => Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Traduction.Traduire("erreur"), ex.Message, Traduction.Traduire("ok")));
                    }

                }
                else
                {
                    // On iOS a wrong network opens the Wi-Fi manager again and marks the screen as
                    // not ready.
                    Device.BeginInvokeOnMainThread(() => {
                        DependencyService.Get<IConnectivityService>().OpenWifiManager();
                        Readytowork = false; });
                
                    
                }

              
                
            }
            
        }

        public override void OnConnectivityChanged()
        {
            base.OnConnectivityChanged();
            // Each connectivity change triggers a delayed reload.
            Loadavecdelay();
        }

        private async void Loadavecdelay()
        {
           // Waits 3 s so the network can settle. It reloads only when some SSID is present and
           // streaming is not running; the non-short-circuit & evaluates both sides.
           await Task.Delay(3000);

            if (DependencyService.Get<IConnectivityService>().GetSSID(true)!="" & !Readytowork)
            {
                LoadAsync();
            }
        }

        private async Task DisplayAlertAndReloadSocket(Exception ex)
        {
            // Shows the error. For DeviceNotConnectedException it also opens the Wi-Fi settings
            // and then waits 10 s. It does not restart the socket itself; that comes from the next
            // connectivity change.
            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Erreur", ex.Message, "OK");

            // Si l'exception indique que le wifi de la plaque n'est pas connecté alors rouvrir les paramètres wifi
            if (ex is DeviceNotConnectedException)
            {
                await DependencyService.Get<IWifiService>().Open();
                await Task.Delay(10000);
            }
        }
    }
}
