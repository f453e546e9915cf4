/*
 * Plate configuration: network names, distributor, grid size, cell dimension and IP address, with
 * defaults set in the constructor and the field initializer.
 */
namespace Teltenix.Moss.Models
{
    public class PlateSettings
    {
        /// <summary>
        /// A new instance gives a 40 by 40 grid, DimCap 1 and empty network names.
        /// </summary>
        public PlateSettings()
        {
            PlateWifiSSID = "";
            PrintSSID = "";
            SynchroSSID = "";
            Distributor = 0;
            NbLigne = 40;
            NbCol = 40;
            DimCap = 1;
        }

        private byte _plateType;
        private string _ipAdresse = "192.168.40.40";

        public string PlateWifiSSID { get; set; }
        
        public byte PlateType
        {
            get { return _plateType; }
            set
            {
                // PlateType 15 sets DimCap to 0.8 and 19 sets it to 1; any other value leaves
                // DimCap as it was.
                _plateType = value; switch (_plateType)
                {
                    case 15: DimCap = 0.8; break;
                    case 19: DimCap = 1; break;
                }
            }
        }

        public int Distributor { get; set; }

        public int NbLigne { get; set; }
        
        public int NbCol { get; set; }
        
        public double DimCap { get; set; }

        public string PrintSSID { get; set; }
        
        public string SynchroSSID { get; set;}

        public string IpAdresse
        {
            get { return _ipAdresse; }
            set { _ipAdresse = value; }
        }
    }
}
