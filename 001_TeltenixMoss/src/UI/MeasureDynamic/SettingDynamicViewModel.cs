/*
 * Backs the dynamic-measurement settings dialog. It offers fixed duration and frequency choices,
 * preselects them from App.CurrentContext.CurrentSettingDynamic, and on validation turns the
 * chosen strings back into integers, stores the settings through StorageService and closes the
 * modal.
 */
using Teltenix.Moss.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Teltenix.Moss.Services;

namespace Teltenix.Moss.UI.MeasureDynamic
{
    public class SettingDynamicViewModel : ViewModelExtended
    {
        private string _durationSelected;
        private List<string> _durations;
        private string _frequencySelected;
        private List<string> _frequencies;

        public string DurationSelected
        {
            get { return _durationSelected; }
            set { Set(() => DurationSelected, ref _durationSelected, value); }
        }

        public List<string> Durations
        {
            get { return _durations; }
            set { Set(() => Durations, ref _durations, value); }
        }
        public string FrequencySelected
        {
            get { return _frequencySelected; }
            set { Set(() => FrequencySelected, ref _frequencySelected, value); }
        }

        public List<string> Frequencies
        {
            get { return _frequencies; }
            set { Set(() => Frequencies, ref _frequencies, value); }
        }

        public Command ValidParamCmd { get; set; }
        public SettingDynamicViewModel()
        {
            ValidParamCmd = new Command(ValidParam);
            LoadAsync();
        }

        /// <summary>
        /// Any duration other than "1 s" is stored as 2. The frequency is parsed after removing
        /// "Hz", so "200Hz" becomes 200.
        /// </summary>
        private async void ValidParam(object obj)
        {
            if (DurationSelected=="1 s")
                App.CurrentContext.CurrentSettingDynamic.Duration = 1;
            else
                App.CurrentContext.CurrentSettingDynamic.Duration = 2;

            App.CurrentContext.CurrentSettingDynamic.Freq = Convert.ToInt32(FrequencySelected.Replace("Hz", ""));
            await DependencyService.Get<StorageService>().SaveObject<SettingMeasure>(App.CurrentContext.CurrentSettingDynamic, StorageNameConst.SettingDynamic);
            // The modal is popped without awaiting, after the save has completed.
            DependencyService.Get<NavigationService>().PopModal();
        }

        /// <summary>
        /// Contains no await, so it runs to the end inside the constructor. Stored values that
        /// match no option fall back to the first entry, "1 s" or "80Hz".
        /// </summary>
        private async void LoadAsync()
        {
            // duration
            List<string> durations = new List<string>();
            durations.Add("1 s");
            durations.Add("2 s");
            Durations = durations;
            // Durations must be assigned before this switch because the cases index into it.
            switch(App.CurrentContext.CurrentSettingDynamic.Duration)
            {
                case 1:DurationSelected = Durations[0];          break;
                case 2:DurationSelected = Durations[1];          break;
                default:DurationSelected = Durations[0];            break;  // choix 0
            }

            // frequency
            List<string> frequencies = new List<string>();
            frequencies.Add("80Hz");
            frequencies.Add("100Hz");
            frequencies.Add("200Hz");
            frequencies.Add("300Hz");
            Frequencies = frequencies;
            switch (App.CurrentContext.CurrentSettingDynamic.Freq)
            {
                case 80: FrequencySelected = Frequencies[0]; break;
                case 100: FrequencySelected = Frequencies[1]; break;
                case 200: FrequencySelected = Frequencies[2]; break;
                case 300: FrequencySelected = Frequencies[3]; break;
                default: FrequencySelected = Frequencies[0]; break;  // choix 0
            }
        }
    }
}
