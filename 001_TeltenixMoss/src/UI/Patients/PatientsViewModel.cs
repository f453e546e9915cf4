/*
 * Drives the patient list page: on appearing it checks storage permission, sends the user to
 * registration or login when nobody is logged in, loads settings and the stored patients, and
 * exposes them for binding. Commands open a patient, open parameters or sync, expand the optional
 * form fields, quit after putting a connected device to sleep, or create a patient from the form.
 * A new patient is checked for a duplicate name, saved through the patient service and made the
 * current patient before the detail page is pushed. Shared state lives on App.CurrentContext
 * (user, current patient, settings), which the pushed pages read.
 */
using Teltenix.Moss.Models;
using Teltenix.Moss.Services;
using Teltenix.Moss.UI.Login;
using Teltenix.Moss.UI.PatientDetail;
using Teltenix.Moss.UI.Parameters;
using Teltenix.Moss.UI.Register;
using Teltenix.Moss.UI.Sync;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Teltenix.Moss.UI.Patients
{
    public class PatientsViewModel : ViewModelExtended
    {
        /// <summary>
        /// Enabled only while a first name is typed; the two name setters call ChangeCanExecute so
        /// the button follows the text.
        /// </summary>
        public Command NewPatientCreateCmd { get; set; }
        /// <summary>
        /// Enabled only when HasPatient is true, so sync needs a loaded, non-empty list.
        /// </summary>
        public Command SyncCmd { get; set; }
        public Command GoToParametersCmd { get; set; }
        public Command MoreInfoCmd { get; set; }
        public Command QuitAppCmd { get; set; }
        public Command<Patient> GoToPatientCmd { get; set; }

        public bool LogInProgress;

        private bool _showMoreInfo;
        public bool ShowMoreInfo
        {
            get { return _showMoreInfo; }
            // The button text is derived from this flag, so its change is raised here too.
            set { if (Set(() => ShowMoreInfo, ref _showMoreInfo, value)) RaisePropertyChanged(() => ShowMoreBtnTxt); }
        }
        private bool _allEnable = true;

        public bool AllEnable
        {
            get { return _allEnable; }
            set { if (Set(() => AllEnable, ref _allEnable, value)) RaisePropertyChanged(() => AllEnable); }
        }

        public string ShowMoreBtnTxt
        {
            get
            {
                // Collapsed shows "+" and expanded shows "-".
                if (!ShowMoreInfo)
                {
                    return "+";
                }
                else
                {
                    return "-";
                }
            }
        }

        private string _newPatientFirstName;
        public string NewPatientFirstName
        {
            get { return _newPatientFirstName; }
            // The null check guards against a call before the constructor has created the command.
            set { if (Set(() => NewPatientFirstName, ref _newPatientFirstName, value))if (NewPatientCreateCmd != null) NewPatientCreateCmd.ChangeCanExecute(); }
        }

        private string _newPatientLastName;
        public string NewPatientLastName
        {
            get { return _newPatientLastName; }
            set { if (Set(() => NewPatientLastName, ref _newPatientLastName, value))if (NewPatientCreateCmd != null) NewPatientCreateCmd.ChangeCanExecute(); }
        }

        private string _newPatientWeight;
        public string NewPatientWeight
        {
            get { return _newPatientWeight; }
            set { Set(() => NewPatientWeight, ref _newPatientWeight, value); }
        }

        private DateTime _newPatientBirthDate;
        public DateTime NewPatientBirthDate
        {
            get { return _newPatientBirthDate; }
            set { Set(() => NewPatientBirthDate, ref _newPatientBirthDate, value); }
        }

        private string _newPatientShoeSize;
        public string NewPatientShoeSize
        {
            get { return _newPatientShoeSize; }
            set { Set(() => NewPatientShoeSize, ref _newPatientShoeSize, value); }
        }

        private string _newPatientSize;
        public string NewPatientSize
        {
            get { return _newPatientSize; }
            set { Set(() => NewPatientSize, ref _newPatientSize, value); }
        }
        /// <summary>
        /// Default and reset value of the birth date field; the form is set back to it after each
        /// creation.
        /// </summary>
        private DateTime datederef = new DateTime(1980, 1, 1);

        private List<Patient> _patients;
        public List<Patient> Patients
        {
            get { return _patients; }
            set
            {
                // Set only raises when the reference changes, so the derived flags and the sync
                // command are refreshed only then.
                if (Set(() => Patients, ref _patients, value))
                {
                    RaisePropertyChanged(() => HasNoPatient);
                    RaisePropertyChanged(() => HasPatient);
                    // SyncCmd has no null check here, so the constructor must build it before
                    // anything assigns Patients.
                    SyncCmd.ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// Both flags stay false until IsLoaded, so neither the empty-list view nor the list shows
        /// during loading; with IsLoaded true and an empty list, HasNoPatient is true and
        /// HasPatient false.
        /// </summary>
        public bool HasNoPatient { get { return (Patients == null || Patients.Count == 0) && IsLoaded; } }
        public bool HasPatient { get { return !HasNoPatient && IsLoaded; } }

        public PatientsViewModel()
        {
            // Commands are created first because the Patients setter and the name setters call
            // ChangeCanExecute on them.
            NewPatientCreateCmd = new Command(NewPatientCreate, CanCreateNewPatient);
            SyncCmd = new Command(Sync, CanSync);
            GoToParametersCmd = new Command(GoToParameters);
            GoToPatientCmd = new Command<Patient>(GoToPatient);
            MoreInfoCmd = new Command(MoreInfo);
            QuitAppCmd = new Command(QuitApplication);
            NewPatientBirthDate = datederef;
        }

        private void MoreInfo(object obj)
        {
            ShowMoreInfo = !ShowMoreInfo;
        }

        private bool CanSync(object arg)
        {
            return HasPatient;
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Runs off the UI thread because the permission result is read with .Result, which
            // blocks until the answer comes.
            Task.Run(() =>
            {
                if (DependencyService.Get<IPermissionService>().StockagePermission().Result)
                {
                    AllEnable = true;
                    // A missing user or one not logged in both lead to LoadRegister; the patient
                    // list still loads in either case.
                    if (App.CurrentContext.CurrentUser == null)
                        AsyncRun(LoadRegister, TaskOptions.None);
                    else
                    {
                        if (!App.CurrentContext.CurrentUser.Logged)
                            AsyncRun(LoadRegister, TaskOptions.None);
                    }
                    AsyncRun(LoadAsync, TaskOptions.None);
                }
                else
                {
                    // Without storage permission the app closes rather than showing the list.
                    DependencyService.Get<IGeneralService>().CloseApp();
                }
            });
        }

        private void Sync(object obj)
        {
            DependencyService.Get<NavigationService>().PushModal<SyncScanViewModel>();
        }

        private async void GoToParameters(object obj)
        {
            await DependencyService.Get<NavigationService>().Push<ParametersViewModel>(NavigationOptions.Default);
        }

        private void QuitApplication(object obj)
        {
            HandleSleepOnExit();
        }
        public async void HandleSleepOnExit()
        {
            // Nothing happens unless the user confirms the dialog.
            if (await App.Current.MainPage.DisplayAlert(Traduction.Traduire("quitappli"), Traduction.Traduire("quitetsleep"), Traduction.Traduire("yes"), Traduction.Traduire("no")))
            {
                try
                {
                    // A false return or an exception from Sleep both show the same message, and
                    // the app still closes afterwards.
                    if (!DependencyService.Get<IConnectivitySocket>().Sleep())
                        await App.Current.MainPage.DisplayAlert(Traduction.Traduire("quitappli"), Traduction.Traduire("enlevebat"), Traduction.Traduire("ok"));
                }
                catch (Exception)
                {
                    await App.Current.MainPage.DisplayAlert(Traduction.Traduire("quitappli"), Traduction.Traduire("enlevebat"), Traduction.Traduire("ok"));

                }
                // Only Android and iOS close the app; on any other platform the page stays open.
                if (Device.RuntimePlatform == Device.Android)
                {
                    DependencyService.Get<IGeneralService>().CloseApp();
                }
                if (Device.RuntimePlatform == Device.iOS)
                {
                    DependencyService.Get<IGeneralService>().CloseApp();
                }
            }
        }

        private async void LoadRegister()
        {
            // Checked again because the state can change between OnAppearing and this call.
            if (App.CurrentContext.CurrentUser == null || !App.CurrentContext.CurrentUser.Logged)
            {
                User user = await DependencyService.Get<StorageService>().LoadObject<User>(StorageNameConst.User, null);
                if (user == null)
                {
                    // With no stored user the list is cleared and marked as loaded, so the
                    // empty-list state shows behind the registration page. Both are bound, so
                    // they change on the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Patients = null;
                        DependencyService.Get<NavigationService>().PushModal<RegisterViewModel>();
                        IsLoaded = true;
                    });
                }
                else
                {
                    // Auto-login marks the stored user as logged without showing a page; otherwise
                    // the login page is shown modally on the main thread.
                    if (user.AutoLogin)
                    {
                        App.CurrentContext.CurrentUser = user;
                        App.CurrentContext.CurrentUser.Logged = true;
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DependencyService.Get<NavigationService>().PushModal<LoginViewModel>();
                        });
                    }
                }
            }
        }

        private async void LoadAsync()
        {
            // Cleared on each load so that GoToPatient, which skips the current patient, can open
            // the same patient again after returning to this page.
            App.CurrentContext.CurrentPatient = null;
            if (App.CurrentContext.CurrentSoftSettings == null)
            {
                // Soft settings are created fresh when absent; plate settings are read from
                // storage first and default only when nothing is stored.
                App.CurrentContext.CurrentSoftSettings = new SoftSettings();
            }
            if (App.CurrentContext.CurrentPlateSettings == null)
            {
                PlateSettings plateSettings = await DependencyService.Get<StorageService>().LoadObject<PlateSettings>(StorageNameConst.PlateSettings, null);
                if (plateSettings != null)
                {
                    App.CurrentContext.CurrentPlateSettings = plateSettings;
                }
                else
                {
                    App.CurrentContext.CurrentPlateSettings = new PlateSettings();
                }
            }
            var patients = await DependencyService.Get<PatientService>().GetPatients();
            Device.BeginInvokeOnMainThread(() =>
            {
                Patients = patients;
                IsLoaded = true;

                // Raised again even though the Patients setter raises them, because that setter is
                // silent when the same reference comes back, while IsLoaded has just changed both
                // derived flags.
                RaisePropertyChanged(() => Patients);
                RaisePropertyChanged(() => HasNoPatient);
                RaisePropertyChanged(() => HasPatient);
                SyncCmd.ChangeCanExecute();
            });
        }

        private async void NewPatientCreate(object obj)
        {
            // The stored list is read again rather than using the bound Patients, and an empty
            // store starts a new list.
            var patients = await DependencyService.Get<PatientService>().GetPatients();
            if (patients == null)
            {
                patients = new List<Patient>();
            }
            // Exact, case-sensitive match on both names: "Ana Roy" blocks another "Ana Roy" but
            // not "ana Roy".
            if (patients.Any(pat => pat.FirstName == NewPatientFirstName && pat.LastName == NewPatientLastName))
            {
                await Application.Current.MainPage.DisplayAlert(Traduction.Traduire("erreur"), Traduction.Traduire("patientexist") + NewPatientFirstName +" "+ NewPatientLastName + "'", Traduction.Traduire("ok"));
            }
            else
            {
                int _weight = -1;
                // TryParse writes 0 when the text is empty or not a whole number, replacing the
                // -1, so Weight becomes 0 in that case.
                Int32.TryParse(NewPatientWeight, out _weight);

                Patient newPatient = new Patient() { Id = Guid.NewGuid(), FirstName = NewPatientFirstName, LastName = NewPatientLastName,Weight = _weight, LastVisit = DateTime.Now };
                // The untouched default of 1980-01-01 passes this check too and is stored as the
                // birthday.
                if (NewPatientBirthDate.Year > 1800)
                {
                    newPatient.Birthday = NewPatientBirthDate;
                }
                float _shoe = -1;
                // Shoe size and size are set only when the text parses; otherwise the Patient
                // keeps its own values for them.
                if (!string.IsNullOrEmpty(NewPatientShoeSize) && float.TryParse(NewPatientShoeSize, out _shoe))
                {
                    newPatient.ShoeSize = _shoe;
                }
                int _size = -1;
                if (!string.IsNullOrEmpty(NewPatientSize) && Int32.TryParse(NewPatientSize, out _size))
                {
                    newPatient.Size = _size;
                }
                patients.Add(newPatient);
                // Set before the push because the detail page works on
                // App.CurrentContext.CurrentPatient.
                App.CurrentContext.CurrentPatient = newPatient;
                await DependencyService.Get<PatientService>().SavePatients(patients);
                await DependencyService.Get<NavigationService>().Push<PatientDetailViewModel>(NavigationOptions.Default);

                // Clearing the names runs ChangeCanExecute, which disables the create button until
                // a first name is typed again.
                NewPatientFirstName = "";
                NewPatientLastName = "";
                NewPatientWeight = "";
                NewPatientShoeSize = "";
                NewPatientSize = "";
                NewPatientBirthDate = datederef;
                ShowMoreInfo = false;
                // Updating the bound list refreshes HasPatient and the sync command when a new
                // reference is assigned.
                Patients = patients;
            }
        }

        private bool CanCreateNewPatient(object arg)
        {
            // Only the first name is required; the last name may be empty.
            if (string.IsNullOrEmpty(NewPatientFirstName))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        private async void GoToPatient(Patient patient)
        {
            // Tapping the patient that is already current does nothing, which also stops a second
            // push from a repeated tap.
            if (patient != App.CurrentContext.CurrentPatient)
            {
                App.CurrentContext.CurrentPatient = patient;
                await DependencyService.Get<NavigationService>().Push<PatientDetailViewModel>(NavigationOptions.Default);
            }
        }
    }
}
