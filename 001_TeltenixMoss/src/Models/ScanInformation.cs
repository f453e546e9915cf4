/*
 * Holds text values for network name, IP, port, PC name, software version and a key, all strings.
 */
namespace Teltenix.Moss.Models
{
    public class ScanInformation
    {
        public string SSID { get; set; }
        public string IP { get; set; }
        public string Port { get; set; }
        public string PCName { get; set; }
        public string SoftwareVersion { get; set; }
        public string SecretKey { get; set; }
    }
}
