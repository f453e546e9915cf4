/*
 * Groups the current user, patient, measure and settings in one object; Frame's constructor reads
 * CurrentPlateSettings from App.CurrentContext to size its grid.
 */
namespace Teltenix.Moss.Models
{
    public class Context
    {
        public User CurrentUser { get; set; }
        public Patient CurrentPatient { get; set; }
        public Measure CurrentMeasure { get; set; }
        public SettingMeasure CurrentSettingDynamic { get; set; }
        public SettingMeasure CurrentSettingPosturo { get; set; }
        public PlateSettings CurrentPlateSettings { get; set; }
        public SoftSettings CurrentSoftSettings { get; set; }
    }
}
