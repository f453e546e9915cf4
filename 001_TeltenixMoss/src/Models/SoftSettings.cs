/*
 * Two interpolation pass counts, defaulting to 2 and 3.
 */
namespace Teltenix.Moss.Models
{
    public class SoftSettings
    {
        public int NbPassInterpollationsTreel = 2;
        public int NbPassInterpollationsRecStatic = 3;
    }
}
