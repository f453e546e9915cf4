/*
 * Frequency and duration pair for a measurement mode.
 */
namespace Teltenix.Moss.Models
{
    public class SettingMeasure
    {
        public int Freq { get; set; }
        public int Duration { get; set; }
    }
}
