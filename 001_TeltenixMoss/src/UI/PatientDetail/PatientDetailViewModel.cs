/*
 * Lets the user edit the current patient's weight, shoe size, height and birth date, list and
 * delete that patient's measures, and open or start measures. The patient is always read from
 * App.CurrentContext.CurrentPatient, and each accepted edit is written back to it and sent to
 * PatientService at once. OnAppearing reloads Measures and resets the guard that lets a create
 * command push a measure page only once per appearance. Picking a measure, by command or by
 * selection, pushes a carousel at its index and then clears the selection.
 */
namespace Teltenix.Moss.UI.PatientDetail
{
    using Teltenix.Moss.Models;
    using System;
    using System.Collections.Generic;
    using Teltenix.Moss.Services;
    using Xamarin.Forms;
    using Teltenix.Moss.UI.MeasureCarousel;
    using Teltenix.Moss.UI.MeasureDynamic;
    using Teltenix.Moss.UI.MeasureStatic;
    using Teltenix.Moss.UI.MeasurePosturo;

    public class PatientDetailViewModel : ViewModelExtended
    {
        /// <summary>
        /// Text-backed copies of the patient's fields, bound to entries; they are parsed into
        /// Patient whenever they change.
        /// </summary>
        private DateTime _newPatientBirthDate = DateTime.Now;
        private string _newPatientWeight;
        private string _newPatientShoeSize;
        private string _newPatientSize;
        private List<Measure> _measures;
        private Measure _selectedMeasure;
        /// <summary>
        /// Guard for the create commands: the first one sets it and later taps do nothing until
        /// OnAppearing clears it.
        /// </summary>
        private bool appelnavigation = false;

        public PatientDetailViewModel()
        {
            this.CreateStaticCmd = new Command(this.CreateStatic);
            this.CreateDynamicCmd = new Command(this.CreateDynamic);
            this.CreatePosturoCmd = new Command(this.CreatePosturo);
            this.GoToMeasureCmd = new Command(this.GoToMeasure);
            this.DeleteCmd = new Command(this.Delete);
            this.DeleteMeasureCmd = new Command(this.DeleteMeasure);
            // The backing fields are written directly so no save runs here; a zero value leaves
            // the field null so the entry shows empty.
            if (this.Patient.ShoeSize > 0)
            {
                this._newPatientShoeSize = this.Patient.ShoeSize.ToString();
            }

            if (this.Patient.Size > 0)
            {
                this._newPatientSize = this.Patient.Size.ToString();
            }

            if (this.Patient.Weight > 0)
            {
                this._newPatientWeight = this.Patient.Weight.ToString();
            }

            this._newPatientBirthDate = this.Patient.Birthday;
        }

        public Patient Patient
        {
            get
            {
                // Read on every access, so after Delete sets CurrentPatient to null this returns
                // null.
                return App.CurrentContext.CurrentPatient;
            }
        }

        public string NewPatientWeight
        {
            get { return this._newPatientWeight; }
            set
            {
                if (this.Set(() => this.NewPatientWeight, ref this._newPatientWeight, value))
                {
                    try
                    {
                        // Empty text stores 0, matching the constructor, which shows 0 as empty.
                        if (string.IsNullOrEmpty(this._newPatientWeight))
                        {
                            this.Patient.Weight = 0;
                            this.SaveNewPatientDataAsync();
                        }
                        else
                        {
                            // For example "72" stores 72; "72.5" or "abc" throws, so
                            // Patient.Weight keeps its previous value and the text is cleared
                            // below.
                            this.Patient.Weight = Convert.ToInt32(this._newPatientWeight);
                            this.SaveNewPatientDataAsync();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Resets through Set on the field, not through this setter, so no parse or
                        // save runs for the cleared text.
                        this.Set(() => this.NewPatientWeight, ref this._newPatientWeight, string.Empty);
                    }
                }
            }
        }

        public DateTime NewPatientBirthDate
        {
            get { return this._newPatientBirthDate; }
            set
            {
                if (this.Set(() => this.NewPatientBirthDate, ref this._newPatientBirthDate, value))
                {
                    // Each changed date is saved at once; the call is not awaited, so the setter
                    // returns before the update ends.
                    this.Patient.Birthday = this._newPatientBirthDate;
                    this.SaveNewPatientDataAsync();
                }
            }
        }

        public string NewPatientShoeSize
        {
            get { return this._newPatientShoeSize; }
            set
            {
                if (this.Set(() => this.NewPatientShoeSize, ref this._newPatientShoeSize, value))
                {
                    try
                    {
                        if (string.IsNullOrEmpty(this._newPatientShoeSize))
                        {
                            this.Patient.ShoeSize = 0;
                            this.SaveNewPatientDataAsync();
                        }
                        else
                        {
                            // float.Parse uses the current culture, so whether "42.5" or "42,5"
                            // parses depends on the device settings; failing text is cleared in
                            // the catch.
                            this.Patient.ShoeSize = float.Parse(this._newPatientShoeSize);
                            this.SaveNewPatientDataAsync();
                        }
                    }
                    catch (Exception ex)
                    {
                        this.Set(() => this.NewPatientShoeSize, ref this._newPatientShoeSize, string.Empty);
                    }
                }
            }
        }

        public string NewPatientSize
        {
            get { return this._newPatientSize; }
            set
            {
                if (this.Set(() => this.NewPatientSize, ref this._newPatientSize, value))
                {
                    try
                    {
                        if (string.IsNullOrEmpty(this._newPatientSize))
                        {
                            this.Patient.Size = 0;
                            this.SaveNewPatientDataAsync();
                        }
                        else
                        {
                            // For example "180" stores 180 and "1.80" throws, leaving Patient.Size
                            // unchanged and the entry empty.
                            this.Patient.Size = int.Parse(this._newPatientSize);
                            this.SaveNewPatientDataAsync();
                        }
                    }
                    catch (Exception ex)
                    {
                        this.Set(() => this.NewPatientSize, ref this._newPatientSize, string.Empty);
                    }
                }
            }
        }

        public List<Measure> Measures
        {
            get { return this._measures; }
            set
            {
                if (this.Set(() => this.Measures, ref this._measures, value))
                {
                    // Both flags derive from Measures, so bindings must be told when the list is
                    // replaced.
                    this.RaisePropertyChanged(() => this.HasAlreadyMeasure);
                    this.RaisePropertyChanged(() => this.HasNoMeasure);
                }
            }
        }

        public Measure SelectedMeasure
        {
            get { return this._selectedMeasure; }
            set
            {
                // A null value, such as the reset made in OpenSelectedMeasure, changes the
                // selection without opening anything.
                if (this.Set(() => this.SelectedMeasure, ref this._selectedMeasure, value) && value != null)
                {
                    this.OpenSelectedMeasure();
                }
            }
        }

        public bool HasAlreadyMeasure
        {
            // False while loading even if the list has items; for example 3 measures with IsLoaded
            // true gives true.
            get { return (this.Measures != null) && this.Measures.Count > 0 && this.IsLoaded; }
        }

        public bool HasNoMeasure
        {
            // Both flags are false while IsLoaded is false, so neither the list nor the empty
            // state shows during a reload.
            get { return !this.HasAlreadyMeasure && this.IsLoaded; }
        }

        public Command CreateStaticCmd { get; set; }

        public Command CreateDynamicCmd { get; set; }

        public Command CreatePosturoCmd { get; set; }

        public Command DeleteCmd { get; set; }

        public Command DeleteMeasureCmd { get; set; }

        public Command GoToMeasureCmd { get; set; }

        private void Load()
        {
            // IsLoaded is false while Measures is replaced, so HasAlreadyMeasure and HasNoMeasure
            // both read false until loading ends; they are raised once it has.
            this.IsLoaded = false;
            // With no current patient the list becomes null and HasNoMeasure turns true once
            // loading ends.
            this.Measures = App.CurrentContext.CurrentPatient?.Measures;
            this.IsLoaded = true;
            this.RaisePropertyChanged(() => this.HasAlreadyMeasure);
            this.RaisePropertyChanged(() => this.HasNoMeasure);
        }

        private async void SaveNewPatientDataAsync()
        {
            // Fire-and-forget: callers in the property setters go on without waiting, and each
            // change issues its own update.
            await DependencyService.Get<PatientService>().UpdatePatient(this.Patient);
        }

        private async void Delete(object obj)
        {
            // The message joins the text for the "deldefinpat" key with the patient's first and
            // last names.
            var result = await Application.Current.MainPage.DisplayAlert(Traduction.Traduire("del"), Traduction.Traduire("deldefinpat") + this.Patient.FirstName + " " + this.Patient.LastName + "'", Traduction.Traduire("yes"), Traduction.Traduire("no"));
            if (result)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.IsLoaded = false;
                });
                // Runs before CurrentPatient is cleared, because Patient reads that value and
                // would be null afterwards.
                await DependencyService.Get<PatientService>().DeletePatient(this.Patient);
                App.CurrentContext.CurrentPatient = null;
                // Leaves the page once the patient is gone; IsLoaded is set back afterwards on the
                // main thread.
                await DependencyService.Get<NavigationService>().Pop(true);
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.IsLoaded = true;
                });
            }
        }

        private async void DeleteMeasure(object obj)
        {
            // Ignores a command parameter that is not a Measure.
            if (obj is Measure measure)
            {
                var result = await Application.Current.MainPage.DisplayAlert(Traduction.Traduire("del"), Traduction.Traduire("deldefinmeas") + measure.Date.ToString("dd MMM HH:mm"), Traduction.Traduire("yes"), Traduction.Traduire("no"));
                if (result)
                {
                    this.IsLoaded = false;
                    this.RaisePropertyChanged(() => this.IsLoaded);

                    // The loading and deletion run on a separate task so the dialog callback
                    // returns at once; the reload, which sets IsLoaded back, then runs on the main
                    // thread because it drives bound UI.
                    new System.Threading.Tasks.Task(async () =>
                    {
                        // Fills the measure's Captures from storage, keyed by its Id, so
                        // DeleteMeasure receives the measure with its captures.
                        measure.Captures = await DependencyService.Get<StorageService>().LoadObject<List<Capture>>(measure.Id.ToString(), StorageNameConst.Captures);

                        // The list is rebuilt through Load afterwards rather than by removing the
                        // item locally.
                        await DependencyService.Get<PatientService>().DeleteMeasure(this.Patient.Id, measure);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.Load();
                        });
                    }).Start();
                }
            }
        }

        private async void OpenSelectedMeasure()
        {
            if (this.SelectedMeasure != null)
            {

                // The carousel opens at this index in Measures; a measure not in the list would
                // give -1.
                int index = this.Measures.IndexOf(this.SelectedMeasure);
                var viewModel = new MeasureCarouselViewModel()
                {
                    Position = index,
                    PositionGlob = index
                };

                await DependencyService.Get<NavigationService>().Push(viewModel, NavigationOptions.Default);
                // Cleared only after the push completes; clearing goes through the setter with
                // null, so the same measure can be picked again later.
                this.SelectedMeasure = null;
            }
        }

        private void GoToMeasure(object obj)
        {
            // A non-Measure parameter becomes null, which the SelectedMeasure setter ignores.
            this.SelectedMeasure = obj as Measure;
        }

        private async void CreateStatic(object obj)
        {
            if (appelnavigation == false)

            {
                appelnavigation = true;
                // Only the first of the three create commands runs until the page appears again,
                // so repeated taps push one page.
                await DependencyService.Get<NavigationService>().Push<MeasureStaticViewModel>(NavigationOptions.Default);
            }
        }

        private async void CreateDynamic(object obj)
        {
            if (appelnavigation == false)
            {
                appelnavigation = true;
                await DependencyService.Get<NavigationService>().Push<MeasureDynamicViewModel>(NavigationOptions.Default);
            }
        }

        private async void CreatePosturo(object obj)
        {
            if (appelnavigation == false)
            {
                appelnavigation = true;
                await DependencyService.Get<NavigationService>().Push<MeasurePosturoViewModel>(NavigationOptions.Default);
            }
        }

        public override void OnAppearing()
        {
            // Returning to this page re-enables the create commands and reloads Measures, so a
            // newly recorded measure appears.
            appelnavigation = false;
            this.AsyncRun(() => { this.Load(); }, TaskOptions.None);
            base.OnAppearing();
        }
    }
}
