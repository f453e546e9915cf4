/*
 * Backs a settings page whose bound commands do one of two things: change fields of the shared
 * App.CurrentContext settings and user, sometimes saving them through StorageService, or forward
 * control calls to the IConnectivitySocket service. Text frames that arrive as BoardMsg through
 * the MvvmLight messenger are copied into Trame for display. The messenger subscription is made
 * once in the constructor and removed in OnDisappearing, which also stops the socket and clears
 * BoardSource.
 */
using GalaSoft.MvvmLight.Messaging;

using Teltenix.Moss.Models;
using Teltenix.Moss.Services;

using System;

using Xamarin.Forms;

namespace Teltenix.Moss.UI.Parameters
{
    public class ParametersViewModel : ViewModelExtended
    {
        #region Properties

        /// <summary>
        /// Commande pour la deconnexion
        /// </summary>
        public Xamarin.Forms.Command LogoutCmd { get; set; }

        public Xamarin.Forms.Command StartCmd { get; set; }

        public Xamarin.Forms.Command StopCmd { get; set; }

        public Xamarin.Forms.Command SleepCmd { get; set; }

        public Xamarin.Forms.Command initplateCmd { get; set; }

        public Xamarin.Forms.Command initprintCmd { get; set; }

        public Xamarin.Forms.Command UnlockplateCmd { get; set; }

        public Xamarin.Forms.Command initsyncCmd { get; set; }

        public Xamarin.Forms.Command interp0Cmd { get; set; }

        public Xamarin.Forms.Command interp1Cmd { get; set; }

        public Xamarin.Forms.Command interp2Cmd { get; set; }

        public Xamarin.Forms.Command interp3Cmd { get; set; }

        public Xamarin.Forms.Command ip1Cmd { get; set; }

        public Xamarin.Forms.Command ip40Cmd { get; set; }


        private string _trame;

        public string Trame
        {
            get { return _trame; }
            set
            {
                Set(() => Trame, ref _trame, value);
            }
        }

        private BoardBytesSource _boardSource;
        public BoardBytesSource BoardSource
        {
            get { return _boardSource; }
            set { Set(() => BoardSource, ref _boardSource, value); }
        }

        public string Username
        {
            // Read from the shared context on every access rather than cached, so it throws once
            // Logout has set CurrentUser to null.
            get { return App.CurrentContext.CurrentUser.UserName; }
        }

        #endregion

        #region Constructor

        public ParametersViewModel()
        {
            StartCmd = new Xamarin.Forms.Command(Start);
            StopCmd = new Xamarin.Forms.Command(Stop);
            LogoutCmd = new Xamarin.Forms.Command(Logout);
            SleepCmd = new Xamarin.Forms.Command(Sleep);
            initplateCmd = new Xamarin.Forms.Command(InitPlate);
            initprintCmd = new Xamarin.Forms.Command(InitPrint);
            UnlockplateCmd = new Xamarin.Forms.Command(Unlockplate);
            initsyncCmd = new Xamarin.Forms.Command(InitSync);
            interp0Cmd = new Xamarin.Forms.Command(Interp0);
            interp1Cmd = new Xamarin.Forms.Command(Interp1);
            interp2Cmd = new Xamarin.Forms.Command(Interp2);
            interp3Cmd = new Xamarin.Forms.Command(Interp3);
            ip1Cmd = new Xamarin.Forms.Command(Ip1);
            ip40Cmd = new Xamarin.Forms.Command(Ip40);
            // The trailing false is keepTargetAlive, so the messenger holds only a weak reference
            // to this handler's target and does not by itself keep the view model alive.
            Messenger.Default.Register<BoardMsg>(this, ReceiveMessageFromSocket, false);
        }

        private async void Ip1()
        {
            // Writes a fixed address into the shared plate settings and saves them under the
            // PlateSettings key. ReinitIP is called only after the save has completed.
            App.CurrentContext.CurrentPlateSettings.IpAdresse = "192.168.0.1";
            await DependencyService.Get<StorageService>().SaveObject(App.CurrentContext.CurrentPlateSettings, StorageNameConst.PlateSettings);
            DependencyService.Get<IConnectivitySocket>().ReinitIP();
            Application.Current.MainPage.DisplayAlert(Traduction.Traduire("infos"), "", Traduction.Traduire("ok"));
        }

        private async void Ip40()
        {
            // Same sequence as Ip1, with a different fixed address.
            App.CurrentContext.CurrentPlateSettings.IpAdresse = "192.168.40.40";
            await DependencyService.Get<StorageService>().SaveObject(App.CurrentContext.CurrentPlateSettings, StorageNameConst.PlateSettings);
            DependencyService.Get<IConnectivitySocket>().ReinitIP();
            Application.Current.MainPage.DisplayAlert(Traduction.Traduire("infos"), "", Traduction.Traduire("ok"));
        }

        /// <summary>
        /// Each assigns a value from 0 to 3 to NbPassInterpollationsTreel in the shared soft
        /// settings; the value is not saved here, unlike the Ip commands.
        /// </summary>
        private async void Interp0() { App.CurrentContext.CurrentSoftSettings.NbPassInterpollationsTreel = 0; }
        private async void Interp1() { App.CurrentContext.CurrentSoftSettings.NbPassInterpollationsTreel = 1; }
        private async void Interp2() { App.CurrentContext.CurrentSoftSettings.NbPassInterpollationsTreel = 2; }
        private async void Interp3() { App.CurrentContext.CurrentSoftSettings.NbPassInterpollationsTreel = 3; }

        private async void InitSync()
        {
            // Clears SynchroSSID in memory only, with no save and no alert, unlike InitPrint and
            // InitPlate.
            App.CurrentContext.CurrentPlateSettings.SynchroSSID = "";
        }

        private async void Unlockplate()
        {
            DependencyService.Get<IConnectivitySocket>().UnlockPlate();
        }

        private async void InitPrint()
        {
            App.CurrentContext.CurrentPlateSettings.PrintSSID = "";
            Application.Current.MainPage.DisplayAlert(Traduction.Traduire("infos"), "", Traduction.Traduire("ok"));
        }

        private async void InitPlate()
        {
            // Clears PlateWifiSSID in memory and shows a confirmation alert; the plate settings
            // are not saved here.
            App.CurrentContext.CurrentPlateSettings.PlateWifiSSID = "";
            Application.Current.MainPage.DisplayAlert(Traduction.Traduire("infos"), "", Traduction.Traduire("ok"));
        }

        private async void Sleep()
        {
            DependencyService.Get<IConnectivitySocket>().Sleep();
        }

        private async void Logout(object obj)
        {
            // AutoLogin is cleared and the user saved before CurrentUser is nulled, because
            // SaveObject needs the non-null user; the stored record keeps the user but with
            // AutoLogin off.
            App.CurrentContext.CurrentUser.AutoLogin = false;
            await DependencyService.Get<StorageService>().SaveObject(App.CurrentContext.CurrentUser, StorageNameConst.User);
            App.CurrentContext.CurrentUser = null;
            // Returns to the root page once the user is cleared.
            await DependencyService.Get<NavigationService>().PopToRoot();
        }
        #endregion

        #region Service Methods

        private void ReceiveMessageFromSocket(BoardMsg message)
        {
            // Replaces rather than appends, so Trame holds only the latest frame's text.
            Trame = message.Text;
        }

        private void Stop(object obj)
        {
            DependencyService.Get<IConnectivitySocket>().Stop();
        }

        private void Start(object obj)
        {
            DependencyService.Get<IConnectivitySocket>().Start();
        }

        #endregion

        #region Overrides
        public override void OnAppearing()
        {
            base.OnAppearing();
            LoadAsync();
        }

        private void LoadAsync()
        {

        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            // Registration happens only in the constructor, so after this call the instance
            // receives no further frames, even if the page appears again.
            Messenger.Default.Unregister<BoardMsg>(this, ReceiveMessageFromSocket);
            // Stops the socket whenever the page leaves, whether or not StartCmd was used.
            DependencyService.Get<IConnectivitySocket>().Stop();
            BoardSource = null;
        }
        #endregion
    }
}
