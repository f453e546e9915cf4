/*
 * Lets the user choose a posture measurement duration and frequency from fixed text options and
 * saves the choice. The constructor fills both option lists and preselects the entries that match
 * the shared settings in App.CurrentContext. Running ValidParamCmd parses the selected texts back
 * into integers and writes them into those shared settings. It then stores the settings through
 * StorageService and closes the modal page. The option texts must keep their " s" and "Hz"
 * suffixes, because parsing depends on stripping them.
 */
using Teltenix.Moss.Models;
using Teltenix.Moss.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Teltenix.Moss.UI.MeasurePosturo
{
    public  class SettingPosturoViewModel: ViewModelExtended
    {
        string _durationSelected;
        List<string> _durations;
        string _frequencySelected;
        List<string> _frequencies;
        public string DurationSelected
        {
            get
            {
                return _durationSelected;
            }
            set
            {
                Set(() => DurationSelected, ref _durationSelected, value);
            }
        }
        public List<string> Durations
        {
            get
            {
                return _durations;
            }
            set
            {
                Set(() => Durations, ref _durations, value);
            }
        }
        public string FrequencySelected
        {
            get
            {
                return _frequencySelected;
            }
            set
            {
                Set(() => FrequencySelected, ref _frequencySelected, value);
            }
        }
        public List<string> Frequencies
        {
            get
            {
                return _frequencies;
            }
            set
            {
                Set(() => Frequencies, ref _frequencies, value);
            }
        }
        public Command ValidParamCmd { get; set; }

        public SettingPosturoViewModel()
        {
            ValidParamCmd = new Command(ValidParam);
            // LoadAsync contains no await, so it runs to completion here, and both lists and
            // selections are set before the constructor returns.
            LoadAsync();
        }

        private async void ValidParam(object obj)
        {
            // Strips the suffix so that "30 s" becomes "30" and then 30. Any other format makes
            // Convert.ToInt32 throw.
            App.CurrentContext.CurrentSettingPosturo.Duration = Convert.ToInt32(DurationSelected.Replace(" s", ""));
            App.CurrentContext.CurrentSettingPosturo.Freq = Convert.ToInt32(FrequencySelected.Replace("Hz", ""));
            // The save is awaited, so the modal page closes only after the settings have been
            // stored.
            await DependencyService.Get<StorageService>().SaveObject(App.CurrentContext.CurrentSettingPosturo, StorageNameConst.SettingPosturo);
            DependencyService.Get<NavigationService>().PopModal();
        }

        private async void LoadAsync()
        {
            Durations = new List<string>() { "5 s", "30 s", "51 s" };
            // The list must be assigned before this switch, which indexes into it. A stored value
            // outside the options, such as 20, falls back to the first entry, "5 s".
            switch(App.CurrentContext.CurrentSettingPosturo.Duration)
            {
                case 5: DurationSelected = Durations[0]; break;
                case 30: DurationSelected = Durations[1]; break;
                case 51: DurationSelected = Durations[2]; break;
                default: DurationSelected = Durations[0]; break;
            }
            Frequencies = new List<string>() { "5Hz", "10Hz", "40Hz" };
            // Works like the duration mapping. An unknown frequency such as 20 selects "5Hz".
            switch (App.CurrentContext.CurrentSettingPosturo.Freq)
            {
                case 5: FrequencySelected = Frequencies[0]; break;
                case 10: FrequencySelected = Frequencies[1]; break;
                case 40: FrequencySelected = Frequencies[2]; break;
                default: FrequencySelected = Frequencies[0]; break;
            }
        }
    }
}
