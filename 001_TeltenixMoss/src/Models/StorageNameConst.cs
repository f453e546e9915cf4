/*
 * Six string constants, each equal to its own member name, so callers share one spelling of each.
 */
namespace Teltenix.Moss.Models
{
    public class StorageNameConst
    {
        public const string User = "User";
        public const string SettingDynamic = "SettingDynamic";
        public const string Captures = "Captures";
        public const string Patients = "Patients";
        public const string PlateSettings = "PlateSettings";
        public const string SettingPosturo = "SettingPosturo";
    }
}
