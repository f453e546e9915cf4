/*
 * Shows the current patient's measures as a carousel of analysis pages and handles printing, PDF
 * export and deletion of the visible measure. LoadAsync first builds a single page for the measure
 * at Position so something shows quickly. It then starts ChargerToutesMesures in the background,
 * which builds a page for every measure and swaps the whole list in on the main thread. Position
 * keeps App.CurrentContext.CurrentMeasure in step with the visible page, and print and delete act
 * on that measure by sending Messenger messages. On Android, printing first checks that the phone
 * is on the saved print Wi-Fi network and otherwise asks the user to pick one.
 */
using System;
using Xamarin;
using Teltenix.Moss.UI.MeasurePosturo;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Teltenix.Moss.Models;
using Teltenix.Moss.Models.Messages;
using Teltenix.Moss.Services;
using PCLStorage;
using Teltenix.Moss.UI.MeasureDynamic;
using Teltenix.Moss.UI.MeasureStatic;
using Teltenix.Moss.UI.PatientDetail;
using Xamarin.Forms;

namespace Teltenix.Moss.UI.MeasureCarousel
{
    public class MeasureCarouselViewModel : ViewModelExtended
    {
        /// <summary>
        /// Holds one page view model per measure (static, dynamic or posturo analysis), in the same
        /// order as Patient.Measures, so an index here matches an index there.
        /// </summary>
        private List<object> _measures;
        private bool _isCameraVisible;
        /// <summary>
        /// True from the quick one-page load until ChargerToutesMesures finishes; while set,
        /// LoadAsync returns early instead of starting another load.
        /// </summary>
        private bool PreChargement;
        private string _titreImpression;
        private bool _isLoadedAndHasNoConnectivityIssue;
        private bool _hasConnectivityIssueAndPrintIsRequested;
        private bool _printHasBeenRequested;
        private bool _hasConnectivityIssue;
        /// <summary>
        /// Index given back to Position once the full list of pages is in place; Delete resets it
        /// to 0.
        /// </summary>
        public int PositionGlob;
        private bool _delEnable = true;

        public Command PrintCmd { get;  set; }

        public Command DeleteCmd { get; set; }

        public Command OpenWifiManagerCmd { get; set; }

        public Command SavePDFCmd { get; set; }

        public List<object> Measures
        {
            get { return _measures; }
            set { Set(() => Measures, ref _measures, value); }
        }

        public bool IsCameraVisible
        {
            get { return _isCameraVisible; }
            set { Set(() => IsCameraVisible, ref _isCameraVisible, value); }
        }
        public bool DelPrintEnable
        {
            get { return _delEnable; }
            set { Set(() => DelPrintEnable, ref _delEnable, value); }
        }
        /// <summary>
        /// Built on each read from the translated label and the saved print SSID, e.g. a saved SSID
        /// of "PDF" gives the label followed by "(PDF)".
        /// </summary>
        public string TitreImpression { get {return 
                    Traduction.Traduire("impresswifi")+"("+App.CurrentContext.CurrentPlateSettings.PrintSSID+
                    ")"; }
				set { Set(() => TitreImpression, ref _titreImpression, value); }
        }

        public bool IsLoadedAndHasNoConnectivityIssue
        {
			get { return _isLoadedAndHasNoConnectivityIssue; }
			set { Set(() => IsLoadedAndHasNoConnectivityIssue, ref _isLoadedAndHasNoConnectivityIssue, value); }
        }

        /// <summary>
        /// True when the Wi-Fi selection screen and button should show.
        /// </summary>
        public bool EcranBoutonWifi
        {
			get { return _hasConnectivityIssueAndPrintIsRequested; }
			set { Set(() => EcranBoutonWifi, ref _hasConnectivityIssueAndPrintIsRequested, value); }
        }

		/// <summary>
		/// Set by CheckConnection when an SSID is present and the ping succeeds, and set directly
		/// by Print when a network has to be chosen.
		/// </summary>
		public bool AskChoiceWifi
		{
			get { return _hasConnectivityIssue; }
			set { Set(() => AskChoiceWifi, ref _hasConnectivityIssue, value); }
		}

        private int _position;
        private bool modereglage;

        /// <summary>
        /// Clamps to the patient's last measure, publishes it as the current measure and wakes only
        /// the page at the new index.
        /// </summary>
        public int Position
        {
            get { return _position; }
            set{
                // Set returns false when the value is unchanged, so nothing below runs again for
                // the same index.
                if (!Set(() => Position, ref _position, value)) {
                    return;
			    }

                if (Measures?.Any() == true)
                {
                    // Written to the field so the setter isn't re-entered; with 3 measures a value
                    // of 5 becomes 2.
                    if (Position >= Patient?.Measures.Count && Patient.Measures.Count>0)
                    {
                        _position = Patient.Measures.Count - 1;
                    }
                    App.CurrentContext.CurrentMeasure = Patient?.Measures[Position];
                    StopAnimation();
                }
            }
        }

        public Patient Patient
        {
            get { return App.CurrentContext.CurrentPatient; }
        }


        /// <summary>
        /// CanPrint and CanDelete depend on IsLoaded, so ChargerToutesMesures calls
        /// ChangeCanExecute on both commands once loading ends.
        /// </summary>
        public MeasureCarouselViewModel()
        {
            PrintCmd = new Command(Print, CanPrint);
            DeleteCmd = new Command(Delete,CanDelete);
            OpenWifiManagerCmd = new Command(OpenWifiManager);
            SavePDFCmd = new Command(Print2PDF);
        }

        private bool CanDelete(object arg)
        {
            return IsLoaded;
        }

        private bool CanPrint(object arg)
        {
            return IsLoaded;
        }

        /// <summary>
        /// Saves "PDF" as the print SSID and leaves Wi-Fi selection mode, so on Android Print takes
        /// its PDF branch with no network check.
        /// </summary>
        private async void Print2PDF()
        {
            App.CurrentContext.CurrentPlateSettings.PrintSSID = "PDF";
            await DependencyService.Get<StorageService>().SaveObject(App.CurrentContext.CurrentPlateSettings, StorageNameConst.PlateSettings);
			modereglage = false;
			EcranBoutonWifi = false;
            Print(null);

        }
        /// <summary>
        /// On Android the first call with no saved SSID opens Wi-Fi selection; the next call saves
        /// the phone's current SSID, leaves that mode and, since the SSIDs now match, prints
        /// straight away.
        /// </summary>
        private async void Print(object obj)
        {
            if (Device.RuntimePlatform == Device.Android)
            {

                // modereglage means the user was asked to pick a Wi-Fi network; an empty SSID
                // leaves the mode on so the choice is asked again.
                if (modereglage)
                {
                    string newSsid = DependencyService.Get<IConnectivityService>().GetSSID();
                    if (newSsid != "")
                    {
                        App.CurrentContext.CurrentPlateSettings.PrintSSID = newSsid;
                        await DependencyService.Get<StorageService>().SaveObject(App.CurrentContext.CurrentPlateSettings, StorageNameConst.PlateSettings);
                        AskChoiceWifi = false;
                        EcranBoutonWifi = false;
                        modereglage = false;
                    }
                }
                // Printing sets the visible measure as current and sends PrintMeasure; a saved
                // SSID that doesn't match first asks ForceChoiceSSID to join it, and the Wi-Fi
                // screen shows only if that fails.
                if (!modereglage)
                {
                    if (App.CurrentContext.CurrentPlateSettings.PrintSSID=="")
                    {
                        AskChoiceWifi = true;
                        EcranBoutonWifi = true;
                        modereglage = true;
                    }
                    else if (App.CurrentContext.CurrentPlateSettings.PrintSSID.Equals("PDF")||
                        DependencyService.Get<IConnectivityService>().GetSSID() == App.CurrentContext.CurrentPlateSettings.PrintSSID)
                    {
                        App.CurrentContext.CurrentMeasure = Patient?.Measures[Position];
                        Messenger.Default.Send(GenericMsg.PrintMeasure);
                    }
                    else
                    {
                        if (DependencyService.Get<IConnectivityService>().ForceChoiceSSID(App.CurrentContext.CurrentPlateSettings.PrintSSID))
                        {
                            App.CurrentContext.CurrentMeasure = Patient?.Measures[Position];
                            Messenger.Default.Send(GenericMsg.PrintMeasure);
                        }
                        else
                        {
                            EcranBoutonWifi = true;
                            AskChoiceWifi = true;
                        }
                    }
                }

            }
            else
            {
                // Outside Android, printing goes ahead only when the phone is not on the plate's
                // own Wi-Fi network.
                if (!DependencyService.Get<IConnectivityService>().GetSSID().Equals(App.CurrentContext.CurrentPlateSettings.PlateWifiSSID))
                {
                    App.CurrentContext.CurrentMeasure = Patient?.Measures[Position];
                    Messenger.Default.Send(GenericMsg.PrintMeasure);
                }
            }

        }

        /// <summary>
        /// Works out AskChoiceWifi from the current SSID and a ping, then refreshes the derived
        /// flags; other platforms never show the Wi-Fi screen.
        /// </summary>
        private void CheckConnection()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                if (!string.IsNullOrEmpty(
                    DependencyService.Get<IConnectivityService>().GetSSID()) &&
                    DependencyService.Get<IConnectivitySocket>().HasSuccessOnPing())
                {
                    AskChoiceWifi = true;
                }
                else
                {
                    AskChoiceWifi = false;
                }
				UpdateIsLoadedAndHasConnectivityIssue();
            }
            else
            {
                IsLoadedAndHasNoConnectivityIssue = true;
                EcranBoutonWifi = false;
            }
        }

        private void UpdateIsLoadedAndHasConnectivityIssue()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                // With IsLoaded true, a pending print and AskChoiceWifi true, this gives false and
                // the Wi-Fi button shows; clearing either the pending print or AskChoiceWifi gives
                // true and hides it.
                IsLoadedAndHasNoConnectivityIssue = IsLoaded && (!_printHasBeenRequested || !AskChoiceWifi);
                EcranBoutonWifi = AskChoiceWifi && _printHasBeenRequested;
            }
            else
            {
                IsLoadedAndHasNoConnectivityIssue = true;
                EcranBoutonWifi = false;
            }
        }

        /// <summary>
        /// Deletion happens wherever DeleteMeasure is handled; here the visible measure is only
        /// marked as current.
        /// </summary>
        private void Delete(object obj)
        {
            App.CurrentContext.CurrentMeasure = Patient?.Measures[Position];
            // After the reload that follows a deletion, the carousel reopens on the first measure.
            PositionGlob = 0;
            Messenger.Default.Send(GenericMsg.DeleteMeasure);
        }

        /// <summary>
        /// Each page's PrintAsked is cleared so that OnDisappearing can tell which pages asked to
        /// print during this visit.
        /// </summary>
        public override void OnAppearing()
        {
            AsyncRun(() => { this.LoadAsync(); });
            // Any MeasureChanged message triggers a reload through MeasureChanged; OnDisappearing
            // removes this subscription.
            MessagingCenter.Subscribe<ViewModelExtended>(this, GenericMsg.MeasureChanged, this.MeasureChanged);
            if (Measures != null) {
				foreach(object page in Measures) {
				    if(page.GetType()==typeof(AnalyseStaticViewModel)) {
					    ((AnalyseStaticViewModel)page).PrintAsked = false;
				    } else if(page.GetType()==typeof(AnalyseDynamicViewModel)) {
					    ((AnalyseDynamicViewModel)page).PrintAsked = false;
				    } else if(page.GetType()==typeof(AnalysePosturoViewModel)) {
					    ((AnalysePosturoViewModel)page).PrintAsked = false;
				    }
				}
			}
		}

		private void MeasureChanged(ViewModelExtended obj)
		{
			AsyncRun(() => this.LoadAsync());
		}

        /// <summary>
        /// Pages with a pending print keep their message receiver switched on, so they can still
        /// answer the print after this page is gone; every other page stops listening.
        /// </summary>
        public override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<ViewModelExtended>(this, GenericMsg.MeasureChanged);
            foreach (object page in Measures) { 
                if (page.GetType()==typeof(AnalyseStaticViewModel)) { 
                    if (!((AnalyseStaticViewModel)page).PrintAsked) { 
                        ((AnalyseStaticViewModel)page).ActiverMessagereceiver(false); 
                    } 
                } else if (page.GetType()==typeof(AnalyseDynamicViewModel)) { 
                    if (!((AnalyseDynamicViewModel)page).PrintAsked) { 
                        ((AnalyseDynamicViewModel)page).ActiverMessagereceiver(false); 
                    } 
                } else if (page.GetType()==typeof(AnalysePosturoViewModel)) { 
                    if (!((AnalysePosturoViewModel)page).PrintAsked) { 
                        ((AnalysePosturoViewModel)page).ActiverMessagereceiver(false); 
                    }
                } 
            } 

			base.OnDisappearing();
		}

        /// <summary>
        /// Called on each appearance and each MeasureChanged message; it rebuilds pages only when
        /// the page count differs from the patient's measure count and no preload is running.
        /// </summary>
        private async void LoadAsync()
        {
            // Reads as (list exists and counts match) or (list exists and preload running); in
            // either case only a pending print is dealt with.
            if (_measures != null && _measures.Count == Patient?.Measures.Count || (_measures != null && PreChargement))
            {
                // The print is retried on the main thread only once CheckConnection leaves
                // AskChoiceWifi false.
                if (_printHasBeenRequested)
                {
                    CheckConnection();
                    if (!AskChoiceWifi)
                    {
                        _printHasBeenRequested = false;
                        Device.BeginInvokeOnMainThread(() => { CheckConnection(); Print(null); });
                    }
                }
                return;
            }
            // Marks the view as loading and refreshes the Wi-Fi flags before the page list is
            // replaced.
            IsLoaded = false;
            UpdateIsLoadedAndHasConnectivityIssue();

            _measures = new List<object>();
            // A patient with no measures is sent to the patient detail page instead.
            if (Patient?.Measures.Count==0) {
                PatientDetailViewModel patientDetailViewModel = new PatientDetailViewModel(); 
                await DependencyService.Get<NavigationService>().Push(patientDetailViewModel, NavigationOptions.Default); 
            } else { 
			    // Position can point past the end after a deletion, so it is clamped to the last
			    // measure before indexing.
			    if (Position >= Patient?.Measures.Count) { 
                    Position = Patient.Measures.Count - 1; 
                } 
                var m = Patient?.Measures[Position]; 
			    // Captures are stored apart from the measure, keyed by the measure Id, and must be
			    // attached before the page view model is built.
			    m.Captures = await DependencyService.Get<StorageService>(). 
						LoadObject<List<Capture>>(m.Id.ToString(), StorageNameConst.Captures); 
			    if (m.Type==MeasureType.Static) { 
					Measures.Add(new AnalyseStaticViewModel(m,false,false));
			    } else if (m.Type==MeasureType.Dynamic) { 
					    Measures.Add(new AnalyseDynamicViewModel(m,false)); 
			    } else if (m.Type==MeasureType.Posturo) { 
					Measures.Add(new AnalysePosturoViewModel(m,false,false)); 
			    } 

                StopAnimation(); 
                // The one-page list is shown with delete and print disabled; IsLoaded is true only
                // while the flags are refreshed and is then set back to false until the full load
                // ends.
                Device.BeginInvokeOnMainThread(() =>
                {
                    DelPrintEnable= false;
                    RaisePropertyChanged(() => Measures);
                    IsLoaded = true;
                    UpdateIsLoadedAndHasConnectivityIssue(); 
                    if (Measures == null || Measures.Count == 0) { 
                        DependencyService.Get<NavigationService>().Pop(true); 
                    } 
                    IsLoaded = false; 
                });
                // Set before the full load starts, so a LoadAsync call meanwhile returns early
                // instead of rebuilding.
                PreChargement = true; 
                Task loadAllTask = new Task(() => ChargerToutesMesures());  
                loadAllTask.Start(); 
            } 
        }
        /// <summary>
        /// Loads captures for each measure one after another and builds every page with its two
        /// flags set to true, unlike the quick one-page load.
        /// </summary>
        private async void ChargerToutesMesures()
        {
            var pages = new List<object>();
            for (int i = 0; i < Patient?.Measures.Count; i++)
            {
                var m2 = Patient?.Measures[i];
                m2.Captures = await DependencyService.Get<StorageService>().
                         LoadObject<List<Capture>>(m2.Id.ToString(), StorageNameConst.Captures);
                if (m2.Type == MeasureType.Static)
                {
                    pages.Add(new AnalyseStaticViewModel(m2, true, true));

                }
                else if (m2.Type == MeasureType.Dynamic)
                {
                    pages.Add(new AnalyseDynamicViewModel(m2, true));
                }
                else if (m2.Type == MeasureType.Posturo)
                {
                    pages.Add(new AnalysePosturoViewModel(m2, true, true));
                }
            }
            // The page from the quick load is about to be replaced, so its message receiver is
            // switched off.
            if (Measures[0].GetType()==typeof(AnalyseStaticViewModel))
            {
                ((AnalyseStaticViewModel)_measures[0]).ActiverMessagereceiver(false);
            }
            else if (Measures[0].GetType() == typeof(AnalyseDynamicViewModel))
            {
                ((AnalyseDynamicViewModel)_measures[0]).ActiverMessagereceiver(false);
            }
            else if (Measures[0].GetType() == typeof(AnalysePosturoViewModel))
            {
                ((AnalysePosturoViewModel)_measures[0]).ActiverMessagereceiver(false);
            }
            // The full list replaces the preloaded one on the main thread, Position is restored
            // from PositionGlob, and delete and print become usable again.
            Device.BeginInvokeOnMainThread(() =>
            {
                Measures = pages;
                Position = PositionGlob;
                RaisePropertyChanged(() => Measures);
                IsLoaded = true;
                UpdateIsLoadedAndHasConnectivityIssue();
                // Re-runs CanPrint and CanDelete now that IsLoaded is true.
                PrintCmd.ChangeCanExecute();
                DeleteCmd.ChangeCanExecute();
                if (Measures == null || Measures.Count == 0)
                {
                    DependencyService.Get<NavigationService>().Pop(true);
                }
                DelPrintEnable = true;
            });
            PreChargement = false; 
        }
        /// <summary>
        /// Hides the Wi-Fi screen and opens the device's Wi-Fi settings, where the user can join
        /// the print network.
        /// </summary>
        private void OpenWifiManager(object obj)
        {
            EcranBoutonWifi = false;
            DependencyService.Get<IConnectivityService>().OpenWifiManager();
        }

        /// <summary>
        /// Calls OnAppearing on the page at Position and OnDisappearing on every other page, so
        /// only the visible page runs its animation.
        /// </summary>
        private void StopAnimation()
        {
            for (int i = 0; i < Measures.Count; i++)
            {
                if (i != Position && Measures[i] is ViewModelExtended)
                {
                    ((ViewModelExtended)Measures[i]).OnDisappearing();
                }
                else
                    ((ViewModelExtended)Measures[i]).OnAppearing();
            }
        }
    }
}
